// Stand-in of the Unity engine: Transform and RectTransform keep parents, children, local and world values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Where Find meets a missing child, Unity returns null; this stub returns null only when the
	/// object is not a placeholder or Engine.Holds refuses the name.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parent_;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		/// <summary>Moves this transform's place, children and values to <paramref name="t"/> (a Transform becoming a RectTransform).</summary>
		internal void SwapFor(Transform t)
		{
			GameObject go = gameObject_;
			t.localPosition = localPosition; t.localRotation = localRotation; t.localScale = localScale;
			t.parent_ = parent_;
			if (parent_ != null) parent_.children[parent_.children.IndexOf(this)] = t;
			foreach (Transform c in children) { c.parent_ = t; t.children.Add(c); }
			children.Clear();
			t.gameObject_ = go;
			go.components[go.components.IndexOf(this)] = t;
			go.transform_ = t;
			destroyed = true;
		}

		public Transform parent { get { return parent_; } set { SetParent(value); } }
		public Transform root { get { Transform t = this; while (t.parent_ != null) t = t.parent_; return t; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		public void SetSiblingIndex(int index)
		{
			if (parent_ == null) return;
			parent_.children.Remove(this);
			parent_.children.Insert(Mathf.Clamp(index, 0, parent_.children.Count), this);
		}
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parent_) if (t == p) return true; return false; }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parent_) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot set the parent of " + name + " to itself or its child"); return; }
			Vector3 wp = position; Quaternion wr = rotation;
			bool before = gameObject_.activeInHierarchy;
			if (parent_ != null) parent_.children.Remove(this);
			parent_ = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) { position = wp; rotation = wr; }
			bool after = gameObject_.activeInHierarchy;
			if (before != after) Engine.ActiveChanged(gameObject_, after);
		}

		/// <summary>The child at a '/'-separated path; on a placeholder object, missing parts are made blank (but what Engine.Holds denies).</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.children) if (c.gameObject_.name == part) { next = c; break; }
				if (next == null)
				{
					if (!t.gameObject_.placeholder || !Engine.Holds(t.gameObject_, part)) return null;
					next = new GameObject(part, true).transform;
					next.SetParent(t, false);
					Engine.Placed(next.gameObject_);
				}
				t = next;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		public Vector3 position
		{
			get { return parent_ == null ? localPosition : parent_.TransformPoint(localPosition); }
			set { localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parent_ == null ? localRotation : parent_.rotation * localRotation; }
			set { localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}
		public Vector3 lossyScale { get { return parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 l = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : l.x / s.x, s.y == 0 ? 0 : l.y / s.y, s.z == 0 ? 0 : l.z / s.z);
		}
		public void Translate(Vector3 d) { position += rotation * d; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 anchoredPosition
		{
			// Here anchoredPosition is just localPosition's x and y, while in Unity it is measured
			// from the anchors' reference point in the parent's rect, so the two differ whenever
			// that point is off the parent's pivot.
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		/// <summary>The size from sizeDelta and, under a sized parent, the anchors.</summary>
		public Rect rect
		{
			get
			{
				Vector2 size = sizeDelta;
				RectTransform p = parent_ as RectTransform;
				if (p != null) { Rect pr = p.rect; size += Vector2.Scale(anchorMax - anchorMin, new Vector2(pr.width, pr.height)); }
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}
}
