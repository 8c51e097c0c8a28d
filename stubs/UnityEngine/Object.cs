// Stand-in of the Unity engine: UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour.
// Objects keep their components and hierarchy; a destroyed object compares equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string name_ = "";
		public virtual string name { get { return name_; } set { name_ = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return (o == null && destroyed) || ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public int GetInstanceID() { return base.GetHashCode(); }

		public static void Destroy(Object obj) { Engine.Destroy(obj); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }
		/// <summary>
		/// worldPositionStays is ignored here; Unity uses it to decide whether the clone keeps its
		/// world position or its local one under the new parent.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Clone(original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T o = (T)Engine.Clone(original, null);
			Transform t = (o as GameObject)?.transform ?? (o as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components)
				.Where(c => type.IsInstanceOfType(c) && !c.destroyed).Cast<Object>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transform_;
		internal bool active = true;
		internal bool keep;
		/// <summary>A prefab loaded as an asset: out of the scene, never awake.</summary>
		internal bool asset;
		/// <summary>Scene or prefab content that is not here: missing children and components are made blank.</summary>
		internal bool placeholder;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			transform_ = new Transform();
			Attach(transform_);
			Engine.Register(this);
			foreach (Type t in types) AddComponent(t);
		}
		/// <summary>A placeholder: scene content, where UI objects have a RectTransform from the start.</summary>
		internal GameObject(string name, bool placeholder) : this(name)
		{
			this.placeholder = placeholder;
			transform_.SwapFor(new RectTransform());
		}

		internal void Attach(Component c) { c.gameObject_ = this; components.Add(c); }

		public Transform transform { get { return transform_; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !asset && (transform_.parent == null || transform_.parent.gameObject.activeInHierarchy); } }
		public bool isStatic { get; set; }

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool before = activeInHierarchy;
			active = value;
			if (before != activeInHierarchy) Engine.ActiveChanged(this, !before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type rt in new[] { r.m_Type0, r.m_Type1 })
					if (rt != null && GetComponentRaw(rt) == null) AddComponent(rt);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(transform_ is RectTransform)) transform_.SwapFor(new RectTransform());
				return transform_;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Engine.Added(c);
			return c;
		}

		internal Component GetComponentRaw(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(Type type)
		{
			Component c = GetComponentRaw(type);
			// On a placeholder, a missing concrete component is added and returned, where Unity's
			// GetComponent returns null.
			if (c == null && placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) c = AddComponent(type);
			return c;
		}
		public T GetComponent<T>()
		{
			Component c = GetComponentRaw(typeof(T));
			if (c == null && placeholder && typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract) c = AddComponent(typeof(T));
			return c is T ? (T)(object)c : default(T);
		}
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T c = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
			// When nothing is found on a placeholder, the component is added to this object itself
			// and returned, where Unity returns null.
			return c == null && placeholder ? GetComponent<T>() : c;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(this, list, includeInactive);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			list.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
			foreach (Transform t in go.transform_.children.ToArray()) Collect(t.gameObject, list, includeInactive);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform_; t != null; t = t.parent)
			{
				// Inactive objects are searched too, where Unity's GetComponentInParent by default
				// returns only components on active objects.
				T c = t.gameObject.components.Where(x => !x.destroyed).OfType<T>().FirstOrDefault();
				if (c != null) return c;
			}
			return default(T);
		}
		public bool CompareTag(string t) { return tag == t; }

		/// <summary>Finds an active object by name, roots first; a blank root placeholder is made when none exists.</summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject root in Engine.Roots())
			{
				if (!root.activeInHierarchy) continue;
				if (root.name == name) return root;
			}
			foreach (GameObject go in Engine.AllObjects())
				if (go.activeInHierarchy && go.name == name) return go;
			// With no match, a new blank placeholder root is made and returned, where Unity's
			// GameObject.Find returns null.
			return new GameObject(name, true);
		}
	}

	public class Component : Object
	{
		internal GameObject gameObject_;
		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_ == null ? null : gameObject_.transform_; } }
		public override string name { get { return gameObject_ == null ? base.name : gameObject_.name; } set { if (gameObject_ != null) gameObject_.name = value; } }
		public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }
		public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject_.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject_.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject_.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject_.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject_.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject_.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject_.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject_.GetComponentInParent<T>(); }
		public bool CompareTag(string t) { return gameObject_.tag == t; }
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;
		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				if (gameObject_ != null && gameObject_.activeInHierarchy) Engine.EnabledChanged(this, value);
			}
		}
		public bool isActiveAndEnabled { get { return enabled_ && gameObject_ != null && gameObject_.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines) if (c.Holds(routine)) c.stopped = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines) c.stopped = true; }
		public static void print(object message) { Debug.Log(message); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// min and max are dropped here; Unity keeps them in the attribute's min and max fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
