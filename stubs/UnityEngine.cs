// Stand-in for the Unity engine (UnityEngine). Not the engine: only the members the game's scripts call, a scene
// of GameObjects held in memory, and the frame loop (Engine.Frame) that the host program runs in the engine's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; }

		static bool IsNull(Object o) => o is null || o.destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>A new copy of a prefab in the scene, built again from the prefab's definition.</summary>
		public static Object Instantiate(Object original)
		{
			GameObject copy = Prefab.Build(((GameObject)original).source, true);
			copy.name += "(Clone)";
			Engine.AwakeAll();
			return copy;
		}

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void Destroy(Object o)
		{
			if (o) Engine.toDestroy.Add(o);
		}
	}

	public sealed class GameObject : Object
	{
		internal JsonElement source;
		internal readonly List<Component> components = new List<Component>();
		bool active = true;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			Engine.roots.Add(this);
			transform = (Transform)AddComponent(typeof(Transform));
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent is null ? Engine.roots.Contains(this) : transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			active = value;
			if (value) Engine.AwakeAll();
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		/// <summary>Calls the named method, private ones too, on this object's MonoBehaviours.</summary>
		public void SendMessage(string methodName)
		{
			foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToArray())
				m.Call(methodName);
		}

		public static GameObject Find(string name) => Engine.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.All().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		public void StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
		public static void print(object message) => Debug.Log(message);

		/// <summary>Calls the named method without arguments, private ones too, where this behaviour has it.</summary>
		internal void Call(string methodName) =>
			GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		/// <summary>Setting it moves the object under that parent; null makes it a root of the scene.</summary>
		public Transform parent
		{
			get => parentTransform;
			set
			{
				if (parentTransform is null) Engine.roots.Remove(gameObject); else parentTransform.children.Remove(this);
				parentTransform = value;
				if (value is null) Engine.roots.Add(gameObject); else value.children.Add(this);
			}
		}

		public Transform FindChild(string name) => children.FirstOrDefault(c => c.name == name);
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Time
	{
		public static float deltaTime => Engine.Step;
	}

	public static class Screen
	{
		public static int width = 640;
		public static int height = 1136;
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
		public static float value => (float)random.NextDouble();
	}

	public static class Mathf
	{
		public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
	}

	public class BoxCollider : Behaviour { }

	public class Renderer : Component
	{
		public int sortingOrder;
	}

	/// <summary>A named blank placeholder: the game's sounds are not here.</summary>
	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1;
		public bool isPlaying;
		public AudioClip lastPlayed;
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void PlayOneShot(AudioClip clip) => lastPlayed = clip;
	}

	public static class Resources
	{
		/// <summary>Reads the prefab Resources/NAME.json beside the program (src/Resources in the sources).</summary>
		public static Object Load(string path) =>
			Prefab.Build(JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json"))).RootElement, false);

		public static void UnloadUnusedAssets() { }
	}

	/// <summary>
	/// Builds a GameObject tree from a prefab definition: {"name", "tag", "components": {"TypeName": {"field": value}},
	/// "children": [...]}. A field of a Component or GameObject type names an object of the same prefab.
	/// </summary>
	static class Prefab
	{
		internal static GameObject Build(JsonElement definition, bool inScene)
		{
			var named = new Dictionary<string, GameObject>();
			var fields = new List<(Component, JsonElement)>();
			GameObject root = Make(definition, null, named, fields);
			if (!inScene) Engine.roots.Remove(root);
			root.source = definition;
			foreach ((Component component, JsonElement values) in fields)
				foreach (JsonProperty value in values.EnumerateObject())
				{
					FieldInfo field = component.GetType().GetField(value.Name);
					Type type = field.FieldType;
					field.SetValue(component, type == typeof(GameObject) ? named[value.Value.GetString()]
						: typeof(Component).IsAssignableFrom(type) ? named[value.Value.GetString()].GetComponent(type)
						: value.Value.Deserialize(type));
				}
			return root;
		}

		static GameObject Make(JsonElement d, Transform parent, Dictionary<string, GameObject> named, List<(Component, JsonElement)> fields)
		{
			var g = new GameObject(d.GetProperty("name").GetString());
			if (parent is not null) g.transform.parent = parent;
			if (d.TryGetProperty("tag", out JsonElement tag)) g.tag = tag.GetString();
			named[g.name] = g;
			if (d.TryGetProperty("components", out JsonElement components))
				foreach (JsonProperty c in components.EnumerateObject())
					fields.Add((g.AddComponent(typeof(Object).Assembly.GetType(c.Name) ?? typeof(Object).Assembly.GetType("UnityEngine." + c.Name, true)), c.Value));
			if (d.TryGetProperty("children", out JsonElement children))
				foreach (JsonElement child in children.EnumerateArray()) Make(child, g.transform, named, fields);
			return g;
		}
	}

	/// <summary>A real HTTP GET. HttpClient honours the standard http_proxy setting, which points the game's host names elsewhere.</summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		internal readonly Task<(string text, string error)> request;
		/// <summary>The frame the request was made in; an answer reaches its coroutine no sooner than the next frame.</summary>
		internal readonly int frame = Engine.frames;

		public WWW(string url) { request = Get(url); }

		static async Task<(string, string)> Get(string url)
		{
			try
			{
				HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);
				string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return response.IsSuccessStatusCode ? (body, null) : ("", (int)response.StatusCode + " " + response.ReasonPhrase);
			}
			catch (Exception e)
			{
				return ("", e.Message);
			}
		}

		public bool isDone => request.IsCompleted;
		public string text => request.Result.text;
		public string error => request.Result.error;
		public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>What builds each scene, registered by the host.</summary>
		public static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		public static string loadedLevelName { get; internal set; }

		/// <summary>Takes effect at the end of the frame: the scene is destroyed and the named one built.</summary>
		public static void LoadLevel(string name) => Engine.levelToLoad = name;
	}

	/// <summary>The engine's frame loop, run by the host: the clock, coroutines, Destroy and scene loads.</summary>
	public static class Engine
	{
		public const float Step = 1f / 30;
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Object> toDestroy = new List<Object>();
		internal static string levelToLoad;
		static readonly List<Routine> routines = new List<Routine>();
		static double time;
		/// <summary>The number of the frame now running, or of the next one between frames, when the host's commands run.</summary>
		internal static int frames;

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public double until;
		}

		/// <summary>True while a coroutine, a Destroy or a scene load is still to run.</summary>
		public static bool Busy => routines.Count > 0 || toDestroy.Count > 0 || levelToLoad != null;

		/// <summary>Every object in the scene, parents before their children.</summary>
		public static List<GameObject> All()
		{
			var all = new List<GameObject>();
			void Add(Transform t) { all.Add(t.gameObject); foreach (Transform c in t.children) Add(c); }
			foreach (GameObject root in roots.ToArray()) Add(root.transform);
			return all;
		}

		/// <summary>Runs Awake once on each MonoBehaviour whose object is active in the scene.</summary>
		internal static void AwakeAll()
		{
			foreach (GameObject g in All().Where(g => g.activeInHierarchy))
				foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().Where(m => !m.awoken).ToArray())
				{
					m.awoken = true;
					m.Call("Awake");
				}
		}

		internal static void Start(MonoBehaviour owner, IEnumerator body)
		{
			var r = new Routine { owner = owner, body = body };
			if (Advance(r)) routines.Add(r);
		}

		static bool Advance(Routine r)
		{
			try
			{
				if (!r.body.MoveNext()) return false;
			}
			catch (Exception e)
			{
				Debug.Log(e);
				return false;
			}
			if (r.body.Current is WaitForSeconds wait) r.until = time + wait.seconds;
			return true;
		}

		static bool Ready(Routine r) => r.body.Current switch
		{
			WaitForSeconds => time >= r.until - 1e-6,
			WWW www => frames > www.frame && www.request.Wait(TimeSpan.FromSeconds(15)),
			_ => true,
		};

		/// <summary>One frame: the clock moves on by Step, waiting coroutines resume, then Destroys and a scene load apply.</summary>
		public static void Frame()
		{
			time += Step;
			foreach (Routine r in routines.ToArray())
				if (r.owner == null || Ready(r) && !Advance(r)) routines.Remove(r);
			foreach (Object o in toDestroy.ToArray()) Kill(o);
			toDestroy.Clear();
			if (levelToLoad != null)
			{
				foreach (GameObject root in roots.ToArray()) Kill(root);
				routines.Clear();
				Application.loadedLevelName = levelToLoad;
				Action build = Application.levels[levelToLoad];
				levelToLoad = null;
				build();
				AwakeAll();
			}
			frames++;
		}

		static void Kill(Object o)
		{
			if (o.destroyed) return;
			o.destroyed = true;
			if (o is Component c)
				c.gameObject.components.Remove(c);
			else if (o is GameObject g)
			{
				foreach (Transform child in g.transform) Kill(child.gameObject);
				foreach (Component part in g.components) part.destroyed = true;
				if (g.transform.parent is null) roots.Remove(g); else g.transform.parent.children.Remove(g.transform);
			}
		}
	}
}
