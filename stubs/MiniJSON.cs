// Stand-in for MiniJSON: Json.Deserialize hands on to System.Text.Json and gives MiniJSON's shapes: objects as
// Dictionary<string, object>, arrays as List<object>, strings, numbers (long or double), bools and null.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>Null for text that is not JSON.</summary>
		public static object Deserialize(string json)
		{
			try
			{
				using JsonDocument document = JsonDocument.Parse(json);
				return Value(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Value(JsonElement e) => e.ValueKind switch
		{
			JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value)),
			JsonValueKind.Array => e.EnumerateArray().Select(Value).ToList(),
			JsonValueKind.String => e.GetString(),
			JsonValueKind.Number => e.TryGetInt64(out long l) ? (object)l : e.GetDouble(),
			JsonValueKind.True => true,
			JsonValueKind.False => false,
			_ => null,
		};
	}
}
