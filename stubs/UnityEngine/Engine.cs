// Stand-in of the Unity engine: the frame loop (Awake/OnEnable/Start/Update/coroutines/LateUpdate/OnPostRender,
// destroy at the end of the frame), simulated time, scene loading and the blank placeholders for scene and prefab content.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>The engine's loop, driven by the player (stubs/Player) one frame at a time.</summary>
	public static class Engine
	{
		public const float FrameTime = 1f / 30f;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<Task> requests = new List<Task>();
		static readonly List<Action> later = new List<Action>();
		static string pendingScene;
		static bool pendingAdditive;
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Every log line and every exception a script threw, for the player and tests to read.</summary>
		public static readonly List<string> Log = new List<string>();
		public static readonly List<Exception> Errors = new List<Exception>();
		public static int FrameCount { get; private set; }
		public static bool QuitRequested { get; internal set; }

		/// <summary>Drops every object and restarts time, for a new run in the same process.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) go.destroyed = true;
			objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); requests.Clear(); later.Clear();
			Log.Clear(); Errors.Clear();
			pendingScene = null; FrameCount = 0; Time.time = 0; QuitRequested = false;
			Input.Clear();
		}

		internal static void Register(GameObject go) { objects.Add(go); }
		public static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed && !o.transform.root.gameObject.asset).ToArray(); }
		public static List<GameObject> Roots() { return objects.Where(o => !o.destroyed && !o.asset && o.transform.parent == null).ToList(); }
		internal static void Track(Task t) { lock (requests) requests.Add(t); }
		/// <summary>Runs an action at the start of the next frame (what a platform service answers).</summary>
		public static void Later(Action a) { later.Add(a); }

		public static void Report(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Errors.Add(e);
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static MethodInfo Message(Type t, string name)
		{
			Dictionary<string, MethodInfo> map;
			if (!messages.TryGetValue(t, out map)) messages[t] = map = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (!map.TryGetValue(name, out m))
			{
				for (Type x = t; x != null && m == null; x = x.BaseType)
					m = x.GetMethod(name, Any | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				map[name] = m;
			}
			return m;
		}
		/// <summary>Calls a message method (Awake, Update, …) when the script has one; exceptions are logged, as Unity does.</summary>
		public static bool Send(Component c, string name)
		{
			MethodInfo m = Message(c.GetType(), name);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(c, null);
				if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
			}
			catch (Exception e) { Report(e); }
			return true;
		}

		internal static void Added(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) return;
			behaviours.Add(b);
			if (b.gameObject.activeInHierarchy) Wake(b);
		}
		static void Wake(MonoBehaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				if (b.gameObject.placeholder) FillPlaceholders(b);
				Send(b, "Awake");
			}
			if (b.enabled && !b.destroyed) Send(b, "OnEnable");
		}
		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.destroyed) continue;
				if (active) Wake(b);
				else
				{
					b.StopAllCoroutines();
					if (b.enabled && b.awoken) Send(b, "OnDisable");
				}
			}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.active) ActiveChanged(t.gameObject, active);
		}
		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			MonoBehaviour m = b as MonoBehaviour;
			if (m == null) return;
			if (!m.awoken) { Wake(m); return; }
			Send(m, enabled ? "OnEnable" : "OnDisable");
		}

		/// <summary>What placeholder scene and prefab content carries that the code relies on, by its path from the root
		/// ('*' stands for any text; a prefab loaded from Resources goes by its path there).</summary>
		static readonly Dictionary<string, Action<GameObject>> Content = new Dictionary<string, Action<GameObject>>
		{
			// The Main scene's camera rig: CameraMove moves the camera in this parent's frame, which frames the field at yaw 45.
			{ "Main/Camera/MainCamera", go => go.transform.localEulerAngles = new Vector3(0, 45, 0) },
			// The message room's camera rig, which its CameraMove moves the same way (MessageRoom.cs:65, 375-378).
			{ "MessageRoom(Clone)/Camera/MainCamera", go => go.transform.localEulerAngles = new Vector3(0, 45, 0) },
			{ "*/Main Camera", go => go.tag = "MainCamera" },
			// An interior model's collider, which AreaObject tags Kitchen, Stage or Object (AreaObject.cs:1163-1186, 1283-1305, 1360-1380).
			{ "*/Collider", go => go.AddComponent<BoxCollider>() },
			// Dance jewels, found by a ray on their layer (Main.cs:444, 537).
			{ "Prefab/Dance/Drop/jewel_*", go => { go.layer = LayerMask.NameToLayer("Jewel"); go.AddComponent<BoxCollider>(); } },
		};
		/// <summary>Inspector arrays (by class and field) and renderers' materials (by path, as in Content) that the code
		/// indexes without a length check, or works on each element of as a scene fills them: how many blanks a placeholder holds
		/// (each named after its field and index).</summary>
		static readonly Dictionary<string, int> Indexed = new Dictionary<string, int>
		{
			{ "MaterialData.textBalloon", 2 },		// GetTextBalloon(0) Avatar.cs:357, GetTextBalloon(1) MessageAvatar.cs:79
			{ "SpringManager.springBones", 2 },		// a rig's bones, each given the wind by RandomWind.cs:31-32
			{ "*/SelectTile/select_cube", 2 },		// its MeshRenderer's materials[0] and [1], MoveInterior.cs:751-753, 773-775
			{ "ImageNumber.Images", 10 },			// the sprites of digits 0-9, ImageNumber.cs:84, 97, 120, 125
			{ "ShopReputation.Images", 5 },		// a sprite a value, ShopReputation.cs:22 (no data names the values: five)
		};
		/// <summary>Scripts that look up their children "1", "2", … until one is missing (ImageNumber.cs:21-31): how many
		/// of them a placeholder carrying the script holds.</summary>
		static readonly Dictionary<string, int> Numbered = new Dictionary<string, int> { { "ImageNumber", 5 } };
		internal static bool Holds(GameObject go, string child)
		{
			int n, max;
			return !int.TryParse(child, out n) || !go.components.Any(c => Numbered.TryGetValue(c.GetType().Name, out max) && n > max);
		}
		static bool Matches(string path, string key) { return Regex.IsMatch(path, "^" + Regex.Escape(key).Replace("\\*", ".*") + "$"); }
		/// <summary>Gives a placeholder just made what Content and Indexed list for its path (by default its path from the root).</summary>
		internal static void Placed(GameObject go, string path = null)
		{
			if (path == null) { path = go.name; for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path; }
			foreach (KeyValuePair<string, Action<GameObject>> c in Content) if (Matches(path, c.Key)) c.Value(go);
			foreach (KeyValuePair<string, int> c in Indexed)
				if (Matches(path, c.Key)) go.AddComponent<MeshRenderer>().materials = Enumerable.Range(0, c.Value).Select(i => new Material()).ToArray();
		}

		/// <summary>Fills the null inspector fields of a script on scene or prefab content with blank placeholders.</summary>
		static void FillPlaceholders(MonoBehaviour b)
		{
			for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Any | BindingFlags.DeclaredOnly))
				{
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					Type ft = f.FieldType;
					if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
					{
						if (f.GetValue(b) != null) continue;
						int n;
						Indexed.TryGetValue(t.Name + "." + f.Name, out n);
						Array a = Array.CreateInstance(ft.GetElementType(), n);
						for (int i = 0; i < n; i++) a.SetValue(Blank(ft.GetElementType(), f.Name + i, b.transform), i);
						f.SetValue(b, a);
					}
					else if (typeof(Object).IsAssignableFrom(ft) && (Object)f.GetValue(b) == null)
						f.SetValue(b, Blank(ft, f.Name, b.transform));
				}
		}
		/// <summary>A blank object of the type asked for; GameObjects and components are placeholder objects.</summary>
		public static Object Blank(Type type, string name, Transform parent)
		{
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name, true);
				if (parent != null) go.transform.SetParent(parent, false);
				if (type == typeof(GameObject) || type.IsAbstract) return go;
				return go.GetComponent(type);
			}
			if (type.IsAbstract || type == typeof(Object)) type = typeof(Object);
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			if (!owner.gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!"); c.done = true; return c; }
			owner.coroutines.Add(c);
			c.Step(false);
			return c;
		}

		public static void Destroy(Object obj)
		{
			if (obj == null) return;
			if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
		}
		public static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null)
			{
				foreach (Transform t in go.transform.children.ToArray()) DestroyNow(t.gameObject);
				foreach (Component x in go.components.ToArray()) if (!(x is Transform)) DestroyNow(x);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (c != null)
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null)
				{
					b.StopAllCoroutines();
					if (b.awoken && b.isActiveAndEnabled) Send(b, "OnDisable");
					if (b.awoken) Send(b, "OnDestroy");
					behaviours.Remove(b);
				}
				if (c.gameObject != null) c.gameObject.components.Remove(c);
			}
			obj.destroyed = true;
		}

		/// <summary>A copy of a GameObject (or of a component's object) with its children and components.</summary>
		internal static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object o = (Object)Activator.CreateInstance(original.GetType(), true);
				o.name = original.name + "(Clone)";
				return o;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			if (parent != null) copy.transform.SetParent(parent, false);
			foreach (KeyValuePair<Object, Object> p in map)
				if (p.Key is Component) CopyFields((Component)p.Key, (Component)p.Value, map);
			foreach (Component c in map.Values.OfType<MonoBehaviour>().ToArray())
				if (c.gameObject.activeInHierarchy) Wake((MonoBehaviour)c);
			return original is GameObject ? copy : map[original];
		}
		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.placeholder = src.placeholder; go.active = src.active; go.layer = src.layer; go.tag = src.tag;
			map[src] = go;
			if (src.transform is RectTransform) go.AddComponent<RectTransform>();
			map[src.transform] = go.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(n);
				map[c] = n;
				if (n is MonoBehaviour) behaviours.Add((MonoBehaviour)n);
			}
			foreach (Transform t in src.transform.children)
			{
				GameObject child = CopyTree(t.gameObject, map);
				child.transform.SetParent(go.transform, false);
			}
			return go;
		}
		/// <summary>Copies a component's values as Unity serializes them: engine components whole, scripts by their inspector fields.</summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			bool engine = from.GetType().Assembly == typeof(Engine).Assembly;
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Any | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!engine && !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
					if (f.Name.Contains("children") || f.Name.Contains("parent_")) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
		}
		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map), i);
				return a;
			}
			if (v is IList && v.GetType().IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(v.GetType());
				foreach (object x in (IList)v) l.Add(CopyValue(x, map));
				return l;
			}
			return v;
		}

		internal static void LoadScene(string name, bool additive) { pendingScene = name; pendingAdditive = additive; }

		/// <summary>Destroys what the last scene left (but kept objects) and makes the scene: a placeholder root carrying the script of its name.</summary>
		public static GameObject StartScene(string name, bool additive)
		{
			if (!additive)
				foreach (GameObject root in Roots()) if (!root.keep) DestroyNow(root);
			Type type = FindScript(name);
			GameObject go = new GameObject(type != null && name.Contains(".") ? type.Name : name, true);
			if (type != null) go.AddComponent(type);
			else Debug.LogError("Scene '" + name + "' has no script of that name");
			return go;
		}
		public static Type FindScript(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				foreach (Type t in types)
					if (typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && (t.FullName == name || (!name.Contains(".") && t.Name == name)))
						return t;
			}
			return null;
		}

		/// <summary>One frame: Start, Update, coroutines, LateUpdate, end of frame, destroys; then the HTTP requests in flight are awaited.</summary>
		public static void Frame()
		{
			FrameCount++;
			Time.Advance(FrameTime);
			Input.BeginFrame();
			if (pendingScene != null) { string s = pendingScene; pendingScene = null; StartScene(s, pendingAdditive); }
			Action[] due = later.ToArray();
			later.Clear();
			foreach (Action a in due) { try { a(); } catch (Exception e) { Report(e); } }
			MonoBehaviour[] list = behaviours.ToArray();
			foreach (MonoBehaviour b in list)
				if (Live(b) && !b.started) { b.started = true; Send(b, "Start"); }
			foreach (MonoBehaviour b in list) if (Live(b) && b.started) Send(b, "FixedUpdate");
			foreach (MonoBehaviour b in list) if (Live(b) && b.started) Send(b, "Update");
			foreach (MonoBehaviour b in behaviours.ToArray()) StepCoroutines(b, false);
			foreach (MonoBehaviour b in list) if (Live(b) && b.started) Send(b, "LateUpdate");
			// Rendering draws nothing; the scripts on an enabled camera's object get OnPostRender.
			foreach (MonoBehaviour b in list)
				if (Live(b) && b.started && b.gameObject.GetComponentRaw(typeof(Camera)) is Camera c && c.enabled) Send(b, "OnPostRender");
			foreach (MonoBehaviour b in behaviours.ToArray()) StepCoroutines(b, true);
			while (destroyQueue.Count > 0)
			{
				Object[] q = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in q) DestroyNow(o);
			}
			behaviours.RemoveAll(b => b.destroyed);
			objects.RemoveAll(o => o.destroyed);
			WaitRequests();
		}
		static bool Live(MonoBehaviour b) { return !b.destroyed && b.isActiveAndEnabled; }
		static void StepCoroutines(MonoBehaviour b, bool endOfFrame)
		{
			if (b.destroyed || b.coroutines.Count == 0) return;
			foreach (Coroutine c in b.coroutines.ToArray())
			{
				if (!b.gameObject.activeInHierarchy) break;
				if (!c.done && !c.stopped) c.Step(endOfFrame);
			}
			b.coroutines.RemoveAll(c => c.done || c.stopped);
		}
		public static void WaitRequests()
		{
			Task[] pending;
			lock (requests) { pending = requests.ToArray(); requests.Clear(); }
			try { Task.WaitAll(pending, TimeSpan.FromSeconds(60)); } catch (AggregateException) { }
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waiting;
		float until;
		int frame;
		internal bool stopped, done;
		bool begun;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}
		internal bool Holds(IEnumerator e) { return stack.Contains(e); }
		internal bool Finished { get { return done || stopped || owner.destroyed; } }

		bool Ready(bool endOfFrame)
		{
			object w = waiting;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w == null) return Engine.FrameCount > frame;
			if (w is WaitForSeconds) return Time.time >= until - 1e-4f;
			if (w is Coroutine) return ((Coroutine)w).Finished;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is WWW) return ((WWW)w).isDone;
			return Engine.FrameCount > frame;
		}

		internal void Step(bool endOfFrame)
		{
			if (begun && !Ready(endOfFrame)) return;
			begun = true;
			while (!stopped && !owner.destroyed)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Engine.Report(e); done = true; return; }
				if (stopped) return;
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) { done = true; return; }
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator) { stack.Push((IEnumerator)cur); continue; }
				waiting = cur;
				frame = Engine.FrameCount;
				if (cur is WaitForSeconds) until = Time.time + ((WaitForSeconds)cur).seconds;
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; } = true;
		public float progress { get { return isDone ? 1 : 0; } }
	}
}
