// Stand-in for the Unity engine (UnityEngine.UI), not the engine itself: Graphic, whose mesh is built on request and never drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		[SerializeField] Material m_Material;

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : Canvas.GetDefaultCanvasMaterial(); }
			set { m_Material = value; }
		}

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// Nothing is drawn, so nothing is rebuilt; BuildMesh makes the mesh when asked.
		public virtual void SetVerticesDirty() { }

		public Rect GetPixelAdjustedRect()
		{
			var rt = rectTransform;
			return rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// A quad over the rect in the graphic's colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			var r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		// Host/test-facing: builds the mesh as Unity does (OnPopulateMesh, then ModifyMesh of every
		// IMeshModifier on this object, which check IsActive themselves) and returns it as a triangle
		// stream: three vertices per triangle, six per quad.
		public List<UIVertex> BuildMesh()
		{
			var vh = new VertexHelper();
			OnPopulateMesh(vh);
			foreach (var c in GetComponents<Component>())
				if (c is IMeshModifier m) m.ModifyMesh(vh);
			var stream = new List<UIVertex>();
			vh.GetUIVertexStream(stream);
			return stream;
		}
	}
}
