// Stand-in of the Unity engine: UnityEngine.UI and the canvas. UI components keep their state and raise
// their events, a scroll rect's content glides on after a drag; nothing is drawn, but CanvasLayout says where
// a UI object lies on the screen.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public Camera worldCamera { get; set; }
	}
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public class TextGenerator
	{
		public int lineCount { get; internal set; } = 1;
		public int characterCountVisible { get; internal set; }
		/// <summary>
		/// Measures without a font: a string is its length times fontSize wide and its line count
		/// times fontSize high; Unity measures the font's glyphs.
		/// </summary>
		public float GetPreferredWidth(string s, TextGenerationSettings settings) { return s.Length * settings.fontSize; }
		public float GetPreferredHeight(string s, TextGenerationSettings settings) { return s.Split('\n').Length * settings.fontSize; }
	}
	public struct TextGenerationSettings
	{
		public Font font;
		public int fontSize;
		public Vector2 generationExtents;
	}
	public static class RectTransformUtility
	{
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			// Ignores cam and always returns true, taking the screen point as the world point;
			// Unity casts a ray through the camera and returns false on a miss.
			worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
			return true;
		}
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			// Also ignores cam and always returns true.
			localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
			return true;
		}
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}
		/// <summary>
		/// Always false here, where Unity tests the point against the rectangle.
		/// </summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) { return false; }
	}

	/// <summary>Where a UI object lies on the screen (the stand-in's, not Unity's): laid out as Unity lays out RectTransforms
	/// on a canvas that spans the screen (sized by its CanvasScaler). The player's taps and the UI raycast use it.</summary>
	public static class CanvasLayout
	{
		/// <summary>The object's rect in screen pixels (a canvas's own: the screen), or null when no canvas holds it.</summary>
		public static Rect? ScreenRect(Transform t)
		{
			Transform canvas = t;
			while (canvas != null && canvas.GetComponents<Canvas>().Length == 0 && canvas.GetComponents<UI.CanvasScaler>().Length == 0) canvas = canvas.parent;
			if (canvas == null) return null;
			UI.CanvasScaler[] scaler = canvas.GetComponents<UI.CanvasScaler>();
			Vector2 size = scaler.Length > 0 ? scaler[0].referenceResolution : new Vector2(Screen.width, Screen.height);
			Rect r = t == canvas ? new Rect(size * -0.5f, size) : t is RectTransform ? ((RectTransform)t).rect : new Rect();
			Vector2 a = r.position, b = r.position + r.size;
			for (; t != canvas; t = t.parent)
			{
				// Unity's local position is the anchored position from the anchors' point in the parent's rect.
				RectTransform rt = t as RectTransform, parent = t.parent as RectTransform;
				Rect pr = t.parent == canvas ? new Rect(size * -0.5f, size) : parent != null ? parent.rect : new Rect();
				Vector2 anchor = rt == null ? Vector2.zero : pr.position + Vector2.Scale(pr.size, rt.anchorMin + Vector2.Scale(rt.anchorMax - rt.anchorMin, rt.pivot));
				a = anchor + (Vector2)t.localPosition + Vector2.Scale(t.localScale, a);
				b = anchor + (Vector2)t.localPosition + Vector2.Scale(t.localScale, b);
			}
			a = new Vector2(Screen.width * (0.5f + a.x / size.x), Screen.height * (0.5f + a.y / size.y));
			b = new Vector2(Screen.width * (0.5f + b.x / size.x), Screen.height * (0.5f + b.y / size.y));
			return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
		}
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
	}
	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		string text_ = "";
		public virtual string text { get { return text_; } set { text_ = value ?? ""; } }
		public Font font { get; set; } = new Font();
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public float lineSpacing { get; set; } = 1;
		/// <summary>A plain measure: every character is fontSize wide, every line fontSize high.</summary>
		public float preferredWidth { get { float w = 0; foreach (string l in text_.Split('\n')) w = Math.Max(w, l.Length * fontSize); return w; } }
		public float preferredHeight { get { return text_.Split('\n').Length * fontSize * lineSpacing; } }
		public TextGenerator cachedTextGenerator { get { return new TextGenerator { lineCount = text_.Split('\n').Length, characterCountVisible = text_.Length }; } }
		public TextGenerationSettings GetGenerationSettings(Vector2 extents) { return new TextGenerationSettings { font = font, fontSize = fontSize, generationExtents = extents }; }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public float fillAmount { get; set; } = 1;
	}
	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
	}
	public class Mask : UIBehaviour { }
	public class RectMask2D : UIBehaviour { }
	public class Shadow : UIBehaviour
	{
		public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
	}
	public class Outline : Shadow { }

	public struct Navigation
	{
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode { get; set; }
	}
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		bool interactable_ = true;
		public bool interactable { get { return interactable_; } set { interactable_ = value; } }
		public Transition transition { get; set; } = Transition.ColorTint;
		public Navigation navigation { get; set; }
		public Graphic targetGraphic { get; set; }
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		/// <summary>
		/// Only the flag counts, while Unity also disables a Selectable under a CanvasGroup that
		/// blocks interaction.
		/// </summary>
		public virtual bool IsInteractable() { return interactable_; }
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void Select() { }
	}
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		ButtonClickedEvent onClick_ = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return onClick_; } set { onClick_ = value; } }
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Any pointer button clicks here; Unity's Button reacts only to the left button.
			if (IsActive() && IsInteractable()) onClick_.Invoke();
		}
	}
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		bool isOn_;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public Graphic graphic { get; set; }
		public bool isOn
		{
			get { return isOn_; }
			set
			{
				if (isOn_ == value) return;
				isOn_ = value;
				onValueChanged.Invoke(value);
			}
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Any pointer button toggles, where Unity's Toggle needs the left one.
			if (IsActive() && IsInteractable()) isOn = !isOn_;
		}
	}
	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		string text_ = "";
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnValidateInput onValidateInput { get; set; }
		public int characterLimit { get; set; }
		public ContentType contentType { get; set; }
		public Graphic placeholder { get; set; }
		public Text textComponent { get; set; }
		public bool isFocused { get; private set; }
		/// <summary>Setting the text keeps it within characterLimit and raises onValueChanged when it changes.</summary>
		public string text
		{
			get { return text_; }
			set
			{
				// Unlike Unity, this setter does not pass the characters through onValidateInput
				// or the content type; only Type filters.
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (v == text_) return;
				text_ = v;
				if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', v.Length) : v;
				onValueChanged.Invoke(v);
			}
		}
		/// <summary>Input as typing gives it: each character through onValidateInput, then onEndEdit.</summary>
		public void Type(string input)
		{
			isFocused = true;
			string v = "";
			foreach (char c in input)
			{
				char ch = onValidateInput != null ? onValidateInput(v, v.Length, c) : Validate(v, c);
				if (ch != '\0') v += ch;
			}
			text = v;
			isFocused = false;
			onEndEdit.Invoke(text_);
		}
		/// <summary>The characters each content type accepts, as Unity's input field checks them.</summary>
		char Validate(string v, char c)
		{
			switch (contentType)
			{
				case ContentType.IntegerNumber: case ContentType.Pin: return char.IsDigit(c) || (c == '-' && v.Length == 0 && contentType == ContentType.IntegerNumber) ? c : '\0';
				case ContentType.DecimalNumber: return char.IsDigit(c) || (c == '-' && v.Length == 0) || (c == '.' && !v.Contains(".")) ? c : '\0';
				case ContentType.Alphanumeric: return c < 128 && char.IsLetterOrDigit(c) ? c : '\0';
			}
			// Every other content type, Name and EmailAddress among them, passes any character
			// here, though Unity filters those two.
			return c;
		}
		public void ActivateInputField() { isFocused = true; }
	}
	public class Scrollbar : Selectable
	{
		[Serializable] public class ScrollEvent : UnityEvent<float> { }
		float value_;
		/// <summary>
		/// Invokes onValueChanged on every set, even when the value is unchanged, where Unity
		/// raises it only on a change.
		/// </summary>
		public float value { get { return value_; } set { value_ = Mathf.Clamp01(value); onValueChanged.Invoke(value_); } }
		public float size { get; set; }
		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
	}
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
		[SerializeField] RectTransform m_Content;
		Vector2 dragStart, contentStart, prevPosition;
		bool dragging;
		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float elasticity { get; set; } = 0.1f;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public float scrollSensitivity { get; set; } = 1;
		public Scrollbar horizontalScrollbar { get; set; }
		public Scrollbar verticalScrollbar { get; set; }
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		/// <summary>
		/// Plain stored values that neither follow nor move the content, while Unity derives them
		/// from the content and viewport bounds.
		/// </summary>
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; } = 1;
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
		}
		public void StopMovement() { velocity = Vector2.zero; }
		/// <summary>A drag moves the content by the pointer's movement along the allowed axes.</summary>
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			dragStart = eventData.position;
			if (content != null) contentStart = content.anchoredPosition;
			dragging = true;
		}
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (content == null) return;
			Vector2 d = eventData.position - dragStart;
			// Adds the raw screen delta, with no elasticity or clamping, whatever movementType
			// says.
			content.anchoredPosition = contentStart + new Vector2(horizontal ? d.x : 0, vertical ? d.y : 0);
			onValueChanged.Invoke(normalizedPosition);
		}
		public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }
		/// <summary>While dragged, the velocity follows the content's movement; let go, the content glides on, slowed by
		/// decelerationRate each second until under 1 unit/s, as Unity's inertia does (the bounds are not kept).</summary>
		protected virtual void LateUpdate()
		{
			if (content == null) return;
			float dt = Time.deltaTime;
			if (!dragging && velocity != Vector2.zero)
			{
				Vector2 v = inertia ? velocity * Mathf.Pow(decelerationRate, dt) : Vector2.zero;
				velocity = new Vector2(Mathf.Abs(v.x) < 1 ? 0 : v.x, Mathf.Abs(v.y) < 1 ? 0 : v.y);
				content.anchoredPosition += velocity * dt;
				onValueChanged.Invoke(normalizedPosition);
			}
			if (dragging && inertia) velocity = Vector2.Lerp(velocity, (content.anchoredPosition - prevPosition) / dt, dt * 10);
			prevPosition = content.anchoredPosition;
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
		/// <summary>
		/// Unity's CanvasScaler defaults to 800 by 600 instead.
		/// </summary>
		public Vector2 referenceResolution { get; set; } = new Vector2(750, 1334);
	}
	public class LayoutElement : UIBehaviour
	{
		public float minWidth { get; set; } = -1;
		public float minHeight { get; set; } = -1;
		public float preferredWidth { get; set; } = -1;
		public float preferredHeight { get; set; } = -1;
	}
	/// <summary>
	/// These layout classes only hold settings; nothing arranges children or resizes rects as
	/// Unity's layout system does.
	/// </summary>
	public class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
	}
	public class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
	}
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
	}
	public class RectOffset
	{
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : UIBehaviour { }
}
