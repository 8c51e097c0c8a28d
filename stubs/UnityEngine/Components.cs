// Stand-in of the Unity engine: cameras, renderers, animators, audio, physics and particles keep their values
// and draw, play or move nothing (an Animator's state reaches normalizedTime 1 after its clip time, or at once);
// cameras project orthographically and rays hit the colliders' shapes; WWW does real HTTP; asset bundles hold
// blank assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get { return (Camera)Object.FindObjectsOfType(typeof(Camera)).FirstOrDefault(c => ((Camera)c).enabled && ((Camera)c).CompareTag("MainCamera")); }
		}
		public float depth { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public int cullingMask { get; set; } = -1;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		/// <summary>An orthographic projection around the camera, sized by orthographicSize.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			// Only an orthographic projection over the whole screen, whatever orthographic and
			// rect hold, unlike Unity, where a perspective camera spreads points out with their z
			// distance.
			float unit = orthographicSize * 2 / Screen.height;
			Vector3 local = new Vector3((p.x - Screen.width / 2f) * unit, (p.y - Screen.height / 2f) * unit, p.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			float unit = orthographicSize * 2 / Screen.height;
			Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			return new Vector3(l.x / unit + Screen.width / 2f, l.y / unit + Screen.height / 2f, l.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), transform.rotation * Vector3.forward); }
	}

	public class Renderer : Component
	{
		Material[] materials_ = { new Material() };
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Reading gives the shared first element, unlike Unity, where reading material makes a
		/// copy for this renderer alone.
		/// </summary>
		public Material material { get { return materials_.Length > 0 ? materials_[0] : null; } set { materials_ = new[] { value }; } }
		public Material[] materials { get { return materials_; } set { materials_ = value; } }
		public int sortingOrder { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; } = new Font();
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
	}

	/// <summary>A placeholder controller holds one clip named as itself, of no length (a motion done at once).</summary>
	public class RuntimeAnimatorController : Object
	{
		AnimationClip[] clips;
		public AnimationClip[] animationClips { get { return clips ?? (clips = new[] { new AnimationClip { name = name } }); } set { clips = value; } }
	}
	public class AnimationClip : Object { public float length { get; set; } }
	public struct AnimatorStateInfo
	{
		internal string state;
		internal float normalized;
		internal float clipLength;
		public bool IsName(string name) { return state == name || (state != null && state.EndsWith("." + name)) || (name != null && name.EndsWith("." + state)); }
		public float normalizedTime { get { return normalized; } }
		public int fullPathHash { get { return Animator.StringToHash(state ?? ""); } }
		public int nameHash { get { return Animator.StringToHash(state ?? ""); } }
		public float length { get { return clipLength; } }
		/// <summary>
		/// Always false, unlike Unity, where it follows the state's clip.
		/// </summary>
		public bool loop { get { return false; } }
	}
	/// <summary>Plays nothing: a state's normalizedTime runs from 0 to 1 over its clip's length (at once when it has none).</summary>
	public class Animator : Behaviour
	{
		string state;
		float started;
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1;
		public bool applyRootMotion { get; set; }
		/// <summary>
		/// A hash of this stub's own, so numbers worked out by Unity will not match it.
		/// </summary>
		public static int StringToHash(string name) { unchecked { int h = 17; foreach (char c in name) h = h * 31 + c; return h; } }
		public void Play(string stateName) { Play(stateName, -1, 0); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0); }
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; started = Time.time - normalizedTime * ClipLength(); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 0); }
		/// <summary>
		/// The state is named by the hash's digits, unlike Unity, which finds the state that has
		/// that hash; IsName with the state's real name then gives false.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) { Play(stateNameHash.ToString(), layer, normalizedTime); }
		/// <summary>
		/// The transition time is ignored and the state starts at once.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName); }
		float ClipLength()
		{
			if (runtimeAnimatorController == null) return 0;
			AnimationClip c = runtimeAnimatorController.animationClips.FirstOrDefault(x => x != null && x.name == state);
			return c == null ? 0 : c.length;
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			float len = ClipLength();
			// With speed 0 this reads 0 wherever the state had got to, unlike Unity, where the
			// time stays where it stopped.
			float t = len <= 0 || speed == 0 && len > 0 ? (len <= 0 ? 1 : 0) : (Time.time - started) * speed / len;
			return new AnimatorStateInfo { state = state, normalized = t, clipLength = len };
		}
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) ? (int)v : 0; }
		/// <summary>
		/// Does nothing, unlike Unity, where this moves the animator on by deltaTime.
		/// </summary>
		public void Update(float deltaTime) { }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float time { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Playing stays true until Stop, unlike Unity, where a clip that does not loop ends by
		/// itself.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		/// <summary>The distance along the ray to where it enters the collider, or -1 (a ray starting inside hits nothing, as in Unity).</summary>
		internal virtual float Hit(Ray ray) { return -1; }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override float Hit(Ray ray)
		{
			// The ray in the box's own (scaled) frame, where distances along it stay those of the world.
			Vector3 s = transform.lossyScale, o = transform.InverseTransformPoint(ray.origin) - center, d = Quaternion.Inverse(transform.rotation) * ray.direction;
			d = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
			float near = 0, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float a = (-size[i] / 2 - o[i]) / d[i], b = (size[i] / 2 - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(a, b));
				far = Mathf.Min(far, Mathf.Max(a, b));
			}
			return near > 0 && near <= far ? near : -1;
		}
	}
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2;
		internal override float Hit(Ray ray)
		{
			// Along the object's y between two end spheres, radius scaled by the larger of x and z, height by y.
			Vector3 s = transform.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
			Vector3 ba = transform.up * Mathf.Max(height * Mathf.Abs(s.y) - 2 * r, 0), oa = ray.origin - transform.TransformPoint(center) + ba / 2, rd = ray.direction;
			float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, rd), baoa = Vector3.Dot(ba, oa);
			float a = baba - bard * bard, b = baba * Vector3.Dot(rd, oa) - baoa * bard, h = b * b - a * (baba * oa.sqrMagnitude - baoa * baoa - r * r * baba);
			if (h < 0) return -1;
			float t = (-b - Mathf.Sqrt(h)) / a, y = baoa + t * bard;
			if (y > 0 && y < baba) return t > 0 ? t : -1;
			Vector3 oc = y <= 0 ? oa : oa - ba;
			b = Vector3.Dot(rd, oc);
			h = b * b - oc.sqrMagnitude + r * r;
			t = -b - Mathf.Sqrt(h);
			return h >= 0 && t > 0 ? t : -1;
		}
	}
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}
	public class Rigidbody : Component
	{
		public float mass { get; set; } = 1;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 velocity { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
	}
	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}
	/// <summary>Rays against the colliders' shapes; nothing moves.</summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hit = hits.FirstOrDefault();
			return hits.Length > 0;
		}
		/// <summary>The active, enabled colliders on the ray within maxDistance whose layer is in the mask, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				float d = c.enabled && (1 << c.gameObject.layer & layerMask) != 0 ? c.Hit(ray) : -1;
				if (d >= 0 && d <= maxDistance) hits.Add(new RaycastHit { collider = c, point = ray.origin + ray.direction * d, distance = d });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}
	public struct LayerMask
	{
		/// <summary>The built-in layers 0..7; every other name gets the next number from 8 on, at its first ask.</summary>
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
		public int value;
		public static int NameToLayer(string name)
		{
			// A name not yet known is added, unlike Unity, which gives -1 for a layer that is not
			// defined.
			if (!names.Contains(name)) names.Add(name);
			return names.IndexOf(name);
		}
		public static string LayerToName(int layer) { return layer < names.Count ? names[layer] ?? "" : ""; }
		public static int GetMask(params string[] layerNames) { int m = 0; foreach (string n in layerNames) m |= 1 << NameToLayer(n); return m; }
		public static implicit operator int(LayerMask m) { return m.value; }
	}
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public class ParticleSystem : Component
	{
		public struct EmissionModule { internal ParticleSystem ps; public bool enabled { get { return ps.emitting; } set { ps.emitting = value; } } }
		public struct CollisionModule { public void SetPlane(int index, Transform transform) { } public bool enabled { get; set; } }
		internal bool emitting = true;
		public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
		/// <summary>
		/// A new module on each read that keeps nothing, so enabled set on it is lost, unlike
		/// Unity, whose module properties write through to the system.
		/// </summary>
		public CollisionModule collision { get { return new CollisionModule(); } }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Stop(bool withChildren) { isPlaying = false; }
		public void Clear() { }
	}

	/// <summary>Real HTTP (GET, or POST with a body); the frame loop waits for it before the next frame.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		byte[] bytes_ = new byte[0];
		string error_;
		public string url { get; private set; }
		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, byte[] postData)
		{
			this.url = url;
			task = Run(postData == null ? new HttpRequestMessage(HttpMethod.Get, url) : new HttpRequestMessage(HttpMethod.Post, url) { Content = Body(postData) });
			Engine.Track(task);
		}
		public WWW(string url, WWWForm form) : this(url, form.data) { }
		static ByteArrayContent Body(byte[] data)
		{
			ByteArrayContent c = new ByteArrayContent(data);
			c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
			return c;
		}
		async Task Run(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage r = await client.SendAsync(request).ConfigureAwait(false))
				{
					bytes_ = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!r.IsSuccessStatusCode) error_ = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e) { error_ = e.InnerException != null ? e.InnerException.Message : e.Message; }
		}
		public bool isDone { get { return task.IsCompleted; } }
		public float progress { get { return isDone ? 1 : 0; } }
		public string error { get { return isDone ? error_ : null; } }
		public byte[] bytes { get { return bytes_; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes_); } }
		public Texture2D texture { get { Texture2D t = new Texture2D(); t.LoadImage(bytes_); return t; } }
		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace("+", " ")); }
	}
	public class WWWForm
	{
		readonly List<string> fields = new List<string>();
		public void AddField(string name, string value) { fields.Add(WWW.EscapeURL(name) + "=" + WWW.EscapeURL(value)); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
		public byte[] data { get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}

	/// <summary>An asset bundle read from a file that exists; its assets are blank objects of the type asked for, or, for a
	/// load that names none, of the Unity type the file lists for the asset (lines of name, tab, type; else a GameObject).</summary>
	public class AssetBundle : Object
	{
		Dictionary<string, string> types;
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) return null;
			return new AssetBundle { name = Path.GetFileName(path), types = File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]) };
		}
		public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; }
		public Object LoadAsset(string name)
		{
			string type;
			return LoadAsset(name, types.TryGetValue(name, out type) ? typeof(Object).Assembly.GetType("UnityEngine." + type, true) : typeof(GameObject));
		}
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
		public Object LoadAsset(string name, Type type)
		{
			Object o = type == typeof(GameObject) ? Resources.Load(name, typeof(GameObject)) : Engine.Blank(type, name, null);
			o.name = name;
			return o;
		}
		public AssetBundleRequest LoadAssetAsync(string name) { return new AssetBundleRequest { asset = LoadAsset(name) }; }
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return new AssetBundleRequest { asset = LoadAsset(name, typeof(T)) }; }
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { asset = LoadAsset(name, type) }; }
		/// <summary>
		/// Ignores the argument and unloads nothing, unlike Unity, where loaded assets are
		/// destroyed when it is true.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { }
	}
	public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }
	public class AssetBundleRequest : AsyncOperation { public Object asset { get; internal set; } }
}
