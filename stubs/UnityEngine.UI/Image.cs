// Stand-in for the Unity engine (UnityEngine.UI), not the engine itself: Image and RawImage.
namespace UnityEngine.UI
{
	// A simple image: the Graphic's quad (a whole sprite's UVs are 0..1).
	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			var r = GetPixelAdjustedRect();
			var u = uvRect;
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(u.xMin, u.yMin));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(u.xMin, u.yMax));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(u.xMax, u.yMax));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(u.xMax, u.yMin));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}
}
