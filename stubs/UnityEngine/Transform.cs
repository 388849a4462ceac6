// Stand-in for the Unity engine (UnityEngine), not the engine itself: Transform (TRS hierarchy math) and RectTransform (anchors, pivot, rect).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();

		internal virtual void Sync() { }
		internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }
		internal virtual void SetLocalPosition(Vector3 v) { m_LocalPosition = v; }

		public Vector3 localPosition { get { Sync(); return GetLocalPosition(); } set { SetLocalPosition(value); } }
		public Quaternion localRotation { get { Sync(); return m_LocalRotation; } set { m_LocalRotation = value.normalized; } }
		public Vector3 localScale { get { Sync(); return m_LocalScale; } set { m_LocalScale = value; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return m_Parent != null ? m_Parent.localToWorldMatrix * m : m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return m_Parent != null ? m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition) : localPosition; }
			set { localPosition = m_Parent != null ? m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value; }
		}
		public Quaternion rotation
		{
			get { return m_Parent != null ? m_Parent.rotation * localRotation : localRotation; }
			set { localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale
		{
			// This multiplies the scales up the chain axis by axis and ignores rotation, unlike
			// Unity, whose lossyScale comes from the world matrix and so changes when a rotated
			// child sits under an unevenly scaled parent.
			get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, localScale) : localScale; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d);
		}

		// Hierarchy.
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == m_Parent) return;
			for (var a = p; a != null; a = a.m_Parent)
				if (a == this) { Debug.LogError("SetParent: a transform cannot be parented to its own child"); return; }
			var go = m_GameObject;
			Vector3 wp = Vector3.zero, ws = Vector3.one; Quaternion wr = Quaternion.identity;
			if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }
			Detach();
			m_Parent = p;
			if (p != null) p.m_Children.Add(this); else Engine.AddRoot(go);
			if (worldPositionStays) {
				rotation = wr;
				position = wp;
				if (p != null) {
					var ps = p.lossyScale;
					m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				} else m_LocalScale = ws;
			}
			Engine.RefreshSubtree(go);
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		internal void Detach()
		{
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else Engine.RemoveRoot(m_GameObject);
			m_Parent = null;
		}
		List<Transform> SiblingList() { return m_Parent != null ? m_Parent.m_Children : Engine.RootTransforms(); }
		public int GetSiblingIndex() { return SiblingList().IndexOf(this); }
		public void DetachChildren() { foreach (var c in m_Children.ToArray()) c.SetParent(null, true); }
		public bool IsChildOf(Transform p)
		{
			for (var t = this; t != null; t = t.m_Parent)
				if (t == p) return true;
			return false;
		}
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/')) {
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (var c in t.m_Children)
					if (c.m_GameObject.m_Name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		[Obsolete("FindChild has been deprecated. Use Find instead")]
		public Transform FindChild(string path) { return Find(path); }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		// Replaces this Transform by a RectTransform in place (AddComponent<RectTransform>()).
		internal RectTransform ReplaceWithRect()
		{
			var r = new RectTransform();
			r.m_GameObject = m_GameObject;
			r.m_LocalRotation = m_LocalRotation;
			r.m_LocalScale = m_LocalScale;
			r.m_Parent = m_Parent;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = r;
			r.m_Children = m_Children;
			foreach (var c in m_Children) c.m_Parent = r;
			m_Children = new List<Transform>();
			m_GameObject.m_Components[0] = r;
			r.localPosition = m_LocalPosition;
			m_Destroyed = true;
			return r;
		}
	}

	public class RectTransform : Transform
	{
		[SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_AnchoredPosition;
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		[SerializeField] float m_PosZ;

		// A root screen-space canvas is placed and sized by its Canvas.
		internal override void Sync()
		{
			if (m_Parent != null || m_GameObject == null) return;
			foreach (var c in m_GameObject.m_Components)
				if (c is Canvas cv && !cv.m_Destroyed) { cv.Drive(this); return; }
		}
		internal void SetDriven(Vector2 size, Vector3 pos, Quaternion rot, Vector3 scale)
		{
			m_AnchorMin = m_AnchorMax = Vector2.zero;
			m_Pivot = new Vector2(0.5f, 0.5f);
			m_SizeDelta = size;
			m_AnchoredPosition = pos;
			m_PosZ = pos.z;
			m_LocalRotation = rot;
			m_LocalScale = scale;
		}

		Rect ParentRect()
		{
			var p = m_Parent as RectTransform;
			return p != null ? p.rect : new Rect(0, 0, 0, 0);
		}
		Vector2 AnchorReference(Rect pr)
		{
			return new Vector2(
				pr.x + (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x) * pr.width,
				pr.y + (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y) * pr.height);
		}
		internal override Vector3 GetLocalPosition()
		{
			var a = AnchorReference(ParentRect());
			return new Vector3(a.x + m_AnchoredPosition.x, a.y + m_AnchoredPosition.y, m_PosZ);
		}
		internal override void SetLocalPosition(Vector3 v)
		{
			var a = AnchorReference(ParentRect());
			m_AnchoredPosition = new Vector2(v.x - a.x, v.y - a.y);
			m_PosZ = v.z;
		}

		public Rect rect
		{
			get
			{
				Sync();
				var pr = ParentRect();
				float w = (m_AnchorMax.x - m_AnchorMin.x) * pr.width + m_SizeDelta.x;
				float h = (m_AnchorMax.y - m_AnchorMin.y) * pr.height + m_SizeDelta.y;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}
		public Vector2 anchorMin { get { Sync(); return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { Sync(); return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 sizeDelta { get { Sync(); return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { Sync(); return m_Pivot; } set { m_Pivot = value; } }
		public Vector2 anchoredPosition { get { Sync(); return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector3 anchoredPosition3D
		{
			get { Sync(); return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_PosZ); }
			set { m_AnchoredPosition = value; m_PosZ = value.z; }
		}
		// Bottom-left, top-left, top-right, bottom-right, in world space.
		public void GetWorldCorners(Vector3[] corners)
		{
			// A null array or one shorter than four throws here, unlike Unity, which logs an error
			// and returns without writing.
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin, 0);
			corners[1] = new Vector3(r.xMin, r.yMax, 0);
			corners[2] = new Vector3(r.xMax, r.yMax, 0);
			corners[3] = new Vector3(r.xMax, r.yMin, 0);
			var m = localToWorldMatrix;
			for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint3x4(corners[i]);
		}
	}
}
