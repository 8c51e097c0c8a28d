// Stand-in of the Unity engine: time, logging, the application and its folders, Resources, assets, screen,
// input, JsonUtility and the Android device (plain answers: an id kept in the run folder, the SDK level from
// a setting, a clipboard).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// Returns the same value as time, which moves only through Advance; Unity's
		/// realtimeSinceStartup is real elapsed time.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get { return Engine.FrameCount; } }
		internal static void Advance(float dt) { deltaTime = dt; time += dt; }
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message); }
		public static void Log(object message, Object context) { Write(message); }
		public static void LogWarning(object message) { Write(message); }
		public static void LogWarning(object message, Object context) { Write(message); }
		public static void LogError(object message) { Write(message); }
		public static void LogError(object message, Object context) { Write(message); }
		public static void LogException(Exception e) { Write(e); }
		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args)); }
		/// <summary>
		/// Does nothing here; Unity logs an assertion failure when condition is false.
		/// </summary>
		public static void Assert(bool condition) { }
		static void Write(object message)
		{
			string s = message == null ? "Null" : message.ToString();
			lock (Engine.Log) Engine.Log.Add(s);
			if (Quiet == false) Console.WriteLine(s);
		}
		/// <summary>Set by tests to keep the log off standard output.</summary>
		public static bool Quiet { get; set; }
	}

	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		/// <summary>The run folder holds the device's files; the setting VELTERO_RUN_DIR moves it, so runs and tests do not share files.</summary>
		public static string runPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("VELTERO_RUN_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "run");
				Directory.CreateDirectory(dir);
				return dir.Replace('\\', '/');
			}
		}
		static string Folder(string name) { string p = runPath + "/" + name; Directory.CreateDirectory(p); return p; }
		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string version { get { return "1.0.0"; } }
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void Quit() { Engine.QuitRequested = true; }
		public static void LoadLevel(string name) { Engine.LoadScene(name, false); }
		public static void LoadLevelAdditive(string name) { Engine.LoadScene(name, true); }
		public static bool UnloadLevel(string name)
		{
			// Roots whose name matches the scene name are destroyed, and true is always returned;
			// Unity unloads the objects that the scene loaded.
			foreach (GameObject root in Engine.Roots()) if (root.name == name) Object.Destroy(root);
			return true;
		}
	}

	public static class Resources
	{
		/// <summary>The file under src/Resources (copied beside the build) when one is there, else a blank object of the type asked for.</summary>
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			string name = path.Replace('\\', '/');
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(name) ?? "");
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(name) && !f.EndsWith(".meta")) : null;
			if (file != null && (type == typeof(Object) || type == typeof(TextAsset)))
				return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(name) };
			// A path with no file gives a blank placeholder prefab, kept out of the scene, where
			// Unity's Resources.Load returns null; other types asked for come back blank in the
			// same way.
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				GameObject prefab = new GameObject(Path.GetFileName(name), true);
				prefab.asset = prefab.keep = true;
				Engine.Placed(prefab, name);
				return prefab;
			}
			if (type == typeof(TextAsset)) return null;
			return Engine.Blank(type, Path.GetFileName(name), null);
		}
		public static void UnloadAsset(Object asset) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this(new byte[0]) { }
		public TextAsset(byte[] data) { this.data = data; }
		public byte[] bytes { get { return data; } }
		public string text { get { return Encoding.UTF8.GetString(data); } }
	}

	public static class Screen
	{
		/// <summary>
		/// Settable here with fixed defaults; Unity's Screen.width and Screen.height are read-only
		/// and report the display.
		/// </summary>
		public static int width { get; set; } = 750;
		public static int height { get; set; } = 1334;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Screen input, set by the player one frame at a time.</summary>
	public static class Input
	{
		static readonly Queue<Touch?> planned = new Queue<Touch?>();
		static Touch? current;
		public static Vector3 mousePosition { get; private set; }
		public static int touchCount { get { return current.HasValue ? 1 : 0; } }
		public static Touch[] touches { get { return current.HasValue ? new[] { current.Value } : new Touch[0]; } }
		/// <summary>
		/// index is ignored because at most one touch exists; with no touch, current.Value throws
		/// InvalidOperationException.
		/// </summary>
		public static Touch GetTouch(int index) { return current.Value; }
		public static bool GetMouseButton(int button) { return button == 0 && current.HasValue && current.Value.phase != TouchPhase.Ended; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && current.HasValue && current.Value.phase == TouchPhase.Began; }
		public static float GetAxis(string axis) { return 0; }

		/// <summary>Plans a finger's path: down at the first point, moving through the rest, up at the last.</summary>
		public static void Plan(params Vector2[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
				planned.Enqueue(new Touch { fingerId = 0, position = points[i], phase = phase });
			}
			Vector2 last = points[points.Length - 1];
			planned.Enqueue(new Touch { fingerId = 0, position = last, phase = TouchPhase.Ended });
			planned.Enqueue(null);
		}
		public static bool Busy { get { return planned.Count > 0; } }
		internal static void BeginFrame()
		{
			current = planned.Count > 0 ? planned.Dequeue() : null;
			if (current.HasValue) mousePosition = current.Value.position;
		}
		internal static void Clear() { planned.Clear(); current = null; }
	}

	/// <summary>Real JSON of the public and [SerializeField] fields, as Unity's JsonUtility writes it.</summary>
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions
		{
			IncludeFields = true,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
		};
		static void FieldsOnly(JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object) return;
			for (int i = info.Properties.Count - 1; i >= 0; i--)
				if (!(info.Properties[i].AttributeProvider is System.Reflection.FieldInfo)) info.Properties.RemoveAt(i);
		}
		public static string ToJson(object obj) { return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options); }
		/// <summary>
		/// prettyPrint is ignored, so the output is never indented as Unity's is.
		/// </summary>
		public static string ToJson(object obj, bool prettyPrint) { return ToJson(obj); }
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type) { return JsonSerializer.Deserialize(json, type, options); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Android Device"; } }
		public static string deviceUniqueIdentifier { get { return AndroidJavaObject.AndroidId(); } }
	}

	/// <summary>The Android device: the calls the code makes are answered plainly; any other call answers its default.</summary>
	public class AndroidJavaObject : IDisposable
	{
		internal readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public void Dispose() { }

		internal static string AndroidId()
		{
			string file = Application.runPath + "/android_id";
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
			return File.ReadAllText(file).Trim();
		}
		internal static int SdkLevel()
		{
			int v;
			return int.TryParse(Environment.GetEnvironmentVariable("VELTERO_SDK_INT"), out v) ? v : 26;
		}
		static string clipboard = "";

		string text;
		object Answer(string member, object[] args, Type type)
		{
			if (member == "SDK_INT") return SdkLevel();
			if (member == "getString" && args.Length > 1 && "android_id".Equals(args[args.Length - 1])) return AndroidId();
			if (member == "runOnUiThread") { foreach (object a in args) (a as AndroidJavaRunnable)?.Invoke(); return null; }
			if (member == "newPlainText") return new AndroidJavaObject(member) { text = Convert.ToString(args.LastOrDefault()) };
			if (member == "setPrimaryClip") { clipboard = (args.FirstOrDefault() as AndroidJavaObject)?.text ?? ""; return null; }
			if (member == "getPrimaryClip" || member == "getItemAt") return new AndroidJavaObject(member) { text = clipboard };
			if (member == "getText") return text ?? "";
			if (type == typeof(AndroidJavaObject)) return new AndroidJavaObject(member);
			if (type == typeof(string)) return "";
			return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
		}
		T As<T>(object v) { return v is T ? (T)v : default(T); }
		public T Call<T>(string method, params object[] args) { return As<T>(Answer(method, args, typeof(T))); }
		public void Call(string method, params object[] args) { Answer(method, args, typeof(void)); }
		public T CallStatic<T>(string method, params object[] args) { return As<T>(Answer(method, args, typeof(T))); }
		public void CallStatic(string method, params object[] args) { Answer(method, args, typeof(void)); }
		public T Get<T>(string field) { return As<T>(Answer(field, new object[0], typeof(T))); }
		public T GetStatic<T>(string field) { return As<T>(Answer(field, new object[0], typeof(T))); }
		public void SetStatic<T>(string field, T value) { }
	}
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
	public delegate void AndroidJavaRunnable();
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; } = 2;
		public virtual int height { get; set; } = 2;
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	/// <summary>A blank texture: it keeps its size and pixels; encoding gives a real (blank) PNG.</summary>
	public class Texture2D : Texture
	{
		Color32[] pixels;
		public Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) { Resize(width, height); }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public void Compress(bool highQuality) { }
		/// <summary>
		/// Does nothing here; Unity copies the screen region into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public bool LoadImage(byte[] data)
		{
			// Only the size is read, from the width and height at the start of the PNG's IHDR
			// data; pixels stay blank and JPEG data is refused, though Unity decodes the pixels of
			// both PNG and JPEG.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
			return true;
		}
		public byte[] EncodeToPNG() { return Png.Encode(width, height, pixels); }
	}
	static class Png
	{
		internal static byte[] Encode(int w, int h, Color32[] px)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = h - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++) { Color32 c = px[y * w + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
			}
			MemoryStream z = new MemoryStream();
			using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zs);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", Be(w).Concat(Be(h)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static byte[] Be(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] t = Encoding.ASCII.GetBytes(type);
			s.Write(Be(data.Length), 0, 4); s.Write(t, 0, 4); s.Write(data, 0, data.Length);
			uint crc = 0xffffffff;
			foreach (byte b in t.Concat(data))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			s.Write(Be((int)~crc), 0, 4);
		}
	}
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; } = new Texture2D();
		public Rect rect { get; private set; } = new Rect(0, 0, 2, 2);
		public Vector2 pivot { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, pivot = pivot }; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
	}
	public class Shader : Object { public static Shader Find(string name) { return new Shader { name = name }; } }
	public class Material : Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		/// <summary>
		/// Only shader, main texture and color are copied, not values set through SetColor or
		/// SetTexture; Unity copies every property.
		/// </summary>
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; }
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public Vector2 mainTextureOffset { get; set; }
		public Color color { get; set; } = Color.white;
		public int renderQueue { get; set; } = 2000;
		public void SetColor(string name, Color value) { values[name] = value; if (name == "_Color") color = value; }
		public Color GetColor(string name) { object v; return values.TryGetValue(name, out v) ? (Color)v : color; }
		public void SetTexture(string name, Texture value) { values[name] = value; if (name == "_MainTex") mainTexture = value; }
	}
	public class Font : Object
	{
		public Material material { get; set; } = new Material();
		public bool dynamic { get { return true; } }
		public int fontSize { get; set; } = 14;
	}
	public class AudioClip : Object
	{
		public float length { get { return 1; } }
	}
}

namespace UnityEngine.Rendering
{
	/// <summary>No splash screen is drawn: it has finished from the start.</summary>
	public static class SplashScreen
	{
		public static bool isFinished { get { return true; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string name) { Engine.LoadScene(name, false); }
	}
}
