// Stand-in for the Unity engine (UnityEngine.UI), not the engine itself: UIVertex, VertexHelper and the mesh effects (BaseMeshEffect, Shadow).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;

		public static UIVertex simpleVert = new UIVertex
		{
			position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector2.zero,
		};
	}

	// The mesh being built: vertices and triangle indices.
	public class VertexHelper
	{
		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<int> m_Indices = new List<int>();

		public void Clear()
		{
			m_Verts.Clear();
			m_Indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			var v = UIVertex.simpleVert;
			v.position = position;
			v.color = color;
			v.uv0 = uv0;
			m_Verts.Add(v);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}

		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = m_Verts.Count;
			for (int i = 0; i < 4; i++) m_Verts.Add(verts[i]);
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}

		// Three vertices per triangle, as GetUIVertexStream gives them.
		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			if (verts == null) return;
			int start = m_Verts.Count;
			m_Verts.AddRange(verts);
			for (int i = 0; i < verts.Count; i++) m_Indices.Add(start + i);
		}

		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int i in m_Indices) stream.Add(m_Verts[i]);
		}
	}

	public interface IMeshModifier
	{
		void ModifyMesh(VertexHelper verts);
	}

	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class Shadow : BaseMeshEffect
	{
		public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance = new Vector2(1f, -1f);
		public bool useGraphicAlpha = true;

		protected Shadow() { }

		// Appends a copy of verts[start..end) and moves the originals by (x, y) in the shadow colour,
		// so the copies (the graphic itself) draw over the shadow.
		protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
		{
			for (int i = start; i < end; ++i)
			{
				var vt = verts[i];
				verts.Add(vt);
				var p = vt.position;
				p.x += x;
				p.y += y;
				vt.position = p;
				var c = color;
				if (useGraphicAlpha) c.a = (byte)((c.a * verts[i].color.a) / 255);
				vt.color = c;
				verts[i] = vt;
			}
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive()) return;
			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);
			ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
			vh.Clear();
			vh.AddUIVertexTriangleStream(verts);
		}
	}
}
