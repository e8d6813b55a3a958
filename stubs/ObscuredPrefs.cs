// Stand-in for the anti-cheat prefs store (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs). It hides nothing: values are
// kept as they are, and Save writes them to prefs.json beside the program, which is read back at the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		public static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "prefs.json");
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values => values ??= File.Exists(FilePath)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
			: new Dictionary<string, string>();

		public static string GetString(string key) => Values.TryGetValue(key, out string value) ? value : "";
		public static void SetString(string key, string value) => Values[key] = value;
		public static bool GetBool(string key) => GetString(key) == bool.TrueString;
		public static void SetBool(string key, bool value) => SetString(key, value.ToString());
		public static void DeleteAll() => Values.Clear();
		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
	}
}
