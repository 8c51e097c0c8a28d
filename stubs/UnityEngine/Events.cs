// Stand-in of the Unity engine: UnityEngine.Events (events invoke their listeners) and UnityEngine.EventSystems.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> listeners = new List<Delegate>();
		public void RemoveAllListeners() { listeners.Clear(); }
		/// <summary>
		/// Always 0 in this stub, unlike Unity, which counts the listeners set up in the inspector.
		/// </summary>
		public int GetPersistentEventCount() { return 0; }
	}
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { foreach (UnityAction d in listeners.ToArray()) d(); }
	}
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in listeners.ToArray()) d(arg0); }
	}
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> d in listeners.ToArray()) d(arg0, arg1); }
	}
	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> d in listeners.ToArray()) d(arg0, arg1, arg2); }
	}
}

namespace UnityEngine.EventSystems
{
	using UnityEngine.Events;

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system argument is ignored in this stub, whereas Unity's BaseEventData keeps
		/// it to reach its selectedObject and currentInputModule.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
		public bool used { get; private set; }
		public void Use() { used = true; }
	}
	public enum PointerEventButton { Left, Right, Middle }
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public bool dragging { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerEnter { get; set; }
		/// <summary>
		/// Typed as PointerEventButton in this stub, whereas Unity types button as the nested
		/// InputButton declared below.
		/// </summary>
		public PointerEventButton button { get; set; }
		public enum InputButton { Left, Right, Middle }
	}
	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public float distance;
		public Vector3 worldPosition;
		public Vector2 screenPosition;
	}

	/// <summary>The player sends pointer events to objects by path; a UI raycast hits what would be drawn at a screen point.</summary>
	public class EventSystem : UIBehaviour
	{
		static EventSystem current_;
		public static EventSystem current
		{
			// With none set, this stub creates a GameObject carrying an EventSystem, unlike Unity,
			// where current stays null until an EventSystem is enabled.
			get { if (current_ == null) current_ = new GameObject("EventSystem").AddComponent<EventSystem>(); return current_; }
			set { current_ = value; }
		}
		public int pixelDragThreshold { get; set; } = 10;
		/// <summary>Under each active GraphicRaycaster's canvas, the active graphics that are raycast targets and whose rect
		/// (CanvasLayout) holds the point, the one drawn last (on top) first.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			// Unlike Unity, raycastResults is not cleared first, so hits are appended to whatever
			// the list holds; only GraphicRaycasters are asked, and distance stays zero rather
			// than feeding Unity's sort by depth and sorting order.
			foreach (UI.GraphicRaycaster r in FindObjectsOfType<UI.GraphicRaycaster>())
			{
				if (!r.enabled) continue;
				UI.Graphic[] gs = r.GetComponentsInChildren<UI.Graphic>();
				for (int i = gs.Length - 1; i >= 0; i--)
				{
					Rect? rect = CanvasLayout.ScreenRect(gs[i].transform);
					if (gs[i].enabled && gs[i].raycastTarget && rect.HasValue && rect.Value.Contains(eventData.position))
						raycastResults.Add(new RaycastResult { gameObject = gs[i].gameObject, screenPosition = eventData.position });
				}
			}
		}
	}

	public enum EventTriggerType
	{
		PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7,
		UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16
	}

	/// <summary>
	/// Handles eight pointer and drag events in this stub, while Unity's EventTrigger also forwards
	/// the other types in EventTriggerType, so entries such as Drop, Scroll, Select or Submit never
	/// fire here.
	/// </summary>
	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler,
		IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}
		List<Entry> triggers_ = new List<Entry>();
		public List<Entry> triggers { get { return triggers_; } set { triggers_ = value; } }
		[Obsolete] public List<Entry> delegates { get { return triggers_; } set { triggers_ = value; } }
		void Execute(EventTriggerType id, BaseEventData data)
		{
			foreach (Entry e in triggers_.ToArray()) if (e.eventID == id && e.callback != null) e.callback.Invoke(data);
		}
		public virtual void OnPointerDown(PointerEventData d) { Execute(EventTriggerType.PointerDown, d); }
		public virtual void OnPointerUp(PointerEventData d) { Execute(EventTriggerType.PointerUp, d); }
		public virtual void OnPointerClick(PointerEventData d) { Execute(EventTriggerType.PointerClick, d); }
		public virtual void OnPointerEnter(PointerEventData d) { Execute(EventTriggerType.PointerEnter, d); }
		public virtual void OnPointerExit(PointerEventData d) { Execute(EventTriggerType.PointerExit, d); }
		public virtual void OnBeginDrag(PointerEventData d) { Execute(EventTriggerType.BeginDrag, d); }
		public virtual void OnDrag(PointerEventData d) { Execute(EventTriggerType.Drag, d); }
		public virtual void OnEndDrag(PointerEventData d) { Execute(EventTriggerType.EndDrag, d); }
	}

	/// <summary>Sends an event to the first object up the hierarchy that handles it, as Unity's ExecuteEvents does.</summary>
	public static class ExecuteEvents
	{
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData data, Action<T, BaseEventData> handler) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
			{
				T[] hs = t.gameObject.GetComponents<T>();
				bool any = false;
				foreach (T h in hs)
				{
					Behaviour b = h as Behaviour;
					if (b != null && !b.isActiveAndEnabled) continue;
					any = true;
					try { handler(h, data); } catch (Exception e) { Engine.Report(e); }
				}
				if (any) return t.gameObject;
			}
			return null;
		}
		public static readonly Action<IPointerDownHandler, BaseEventData> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static readonly Action<IPointerUpHandler, BaseEventData> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static readonly Action<IPointerClickHandler, BaseEventData> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
		public static readonly Action<IPointerExitHandler, BaseEventData> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
		public static readonly Action<IBeginDragHandler, BaseEventData> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
		public static readonly Action<IDragHandler, BaseEventData> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
		public static readonly Action<IEndDragHandler, BaseEventData> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
	}
}
