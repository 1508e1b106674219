// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform): hierarchy with ordered children, local and world position, rotation, scale; UI rects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's Transform and RectTransform. Each transform keeps a local position,
	/// rotation and scale, and gets its world values by composing them through the parent chain.
	/// Children are held in an ordered list, and SetParent keeps that list and the owning scene in
	/// step. For a RectTransform, the local position comes from its anchors and pivot inside the
	/// parent's rect, and a root canvas fills the screen.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
		internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public virtual Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale
		{
			get
			{
				var s = m_LocalScale;
				if (m_Parent == null) return s;
				var p = m_Parent.lossyScale;
				return new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
			}
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = localPosition + m_LocalRotation * Vector3.Scale(p, m_LocalScale);
			return m_Parent == null ? v : m_Parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var q = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
			var r = Quaternion.Inverse(m_LocalRotation) * (q - localPosition);
			return new Vector3(Div(r.x, m_LocalScale.x), Div(r.y, m_LocalScale.y), Div(r.z, m_LocalScale.z));
		}


		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public void Rotate(Vector3 eulers) { m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}


		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }
		/// <summary>
		/// An index out of range throws ArgumentOutOfRangeException from the list in this stub,
		/// while Unity throws a UnityException of its own.
		/// </summary>
		public Transform GetChild(int index) { return m_Children[index]; }
		/// <summary>
		/// A transform with no parent always gives 0 here, while Unity gives its place among the
		/// scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this); }
		public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true; return false; }

		public void SetSiblingIndex(int index)
		{
			// A root transform is left where it is in this stub, while Unity moves it among the
			// scene's root objects.
			if (m_Parent == null) return;
			var list = m_Parent.m_Children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_Parent) return;
			if (parent != null && parent.IsChildOf(this)) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if (parent != null)
			{
				parent.m_Children.Add(this);
				EngineLoop.MoveToScene(gameObject, parent.gameObject.m_Scene);
			}
			if (worldPositionStays)
			{
				rotation = rot;
				var ps = parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
				position = pos;
			}
			if (wasActive != gameObject.activeInHierarchy) EngineLoop.ActivationChanged(gameObject, !wasActive);
		}

		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				Transform next = null;
				foreach (var c in t.m_Children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		// Walks by index like Unity's enumerator, so children removed on the way shift the rest.
		public IEnumerator GetEnumerator() { for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i]; }
	}

	public class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		public Vector2 anchoredPosition
		{
			get { return RectParent == null ? (Vector2)base.localPosition : m_AnchoredPosition; }
			set { if (RectParent == null) base.localPosition = new Vector3(value.x, value.y, base.localPosition.z); else m_AnchoredPosition = value; }
		}

		// Under a RectTransform the position follows the anchors in the parent's rect; a root canvas fills the screen.
		public override Vector3 localPosition
		{
			get
			{
				if (IsScreenCanvas) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
				var rp = RectParent;
				if (rp == null) return base.localPosition;
				var a = AnchorReference(rp);
				return new Vector3(a.x + m_AnchoredPosition.x, a.y + m_AnchoredPosition.y, base.localPosition.z);
			}
			set
			{
				var rp = RectParent;
				base.localPosition = value;
				if (rp == null) return;
				var a = AnchorReference(rp);
				m_AnchoredPosition = new Vector2(value.x - a.x, value.y - a.y);
			}
		}

		RectTransform RectParent { get { return m_Parent as RectTransform; } }

		bool IsScreenCanvas
		{
			get
			{
				var c = gameObject.GetComponent<Canvas>();
				if (c == null) return false;
				for (var t = m_Parent; t != null; t = t.m_Parent) if (t.gameObject.GetComponent<Canvas>() != null) return false;
				return true;
			}
		}

		Vector2 Size
		{
			get
			{
				if (IsScreenCanvas)
				{
					float f = gameObject.GetComponent<Canvas>().scaleFactor;
					if (f <= 0f) f = 1f;
					m_LocalScale = new Vector3(f, f, f);
					return new Vector2(Screen.width / f, Screen.height / f);
				}
				var rp = RectParent;
				if (rp == null) return m_SizeDelta;
				var ps = rp.Size;
				return new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
			}
		}

		Vector2 AnchorReference(RectTransform rp)
		{
			var r = rp.rect;
			float x0 = r.x + r.width * m_AnchorMin.x, x1 = r.x + r.width * m_AnchorMax.x;
			float y0 = r.y + r.height * m_AnchorMin.y, y1 = r.y + r.height * m_AnchorMax.y;
			return new Vector2(x0 + (x1 - x0) * m_Pivot.x, y0 + (y1 - y0) * m_Pivot.y);
		}

		public Rect rect
		{
			get
			{
				var s = Size;
				var p = IsScreenCanvas ? new Vector2(0.5f, 0.5f) : m_Pivot;
				return new Rect(-p.x * s.x, -p.y * s.y, s.x, s.y);
			}
		}

		public Vector2 offsetMin
		{
			get { var a = anchoredPosition; return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y); }
			set
			{
				var o = offsetMin;
				float dx = value.x - o.x, dy = value.y - o.y;
				m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
				var a = anchoredPosition;
				anchoredPosition = new Vector2(a.x + dx * (1f - m_Pivot.x), a.y + dy * (1f - m_Pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get { var a = anchoredPosition; return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
			set
			{
				var o = offsetMax;
				float dx = value.x - o.x, dy = value.y - o.y;
				m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
				var a = anchoredPosition;
				anchoredPosition = new Vector2(a.x + dx * m_Pivot.x, a.y + dy * m_Pivot.y);
			}
		}

		// Corners in world space (screen pixels for an overlay canvas): bottom left, top left, top right, bottom right.
		public void GetWorldCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
			corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
		}

	}
}
