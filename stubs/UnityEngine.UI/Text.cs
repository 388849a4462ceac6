// Stand-in for the Unity engine (UnityEngine.UI), not the engine itself: Text, laid out simply with one quad per visible character.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text = "";
		public Font font;
		public int fontSize = 14;

		// Upper-left aligned lines of fontSize height; a character is half as wide as high, a wide
		// (CJK, full-width) one square. Spaces advance without a quad.
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			if (string.IsNullOrEmpty(text)) return;
			var r = GetPixelAdjustedRect();
			float size = fontSize, x = r.xMin, top = r.yMax;
			Color32 c = color;
			var quad = new UIVertex[4];
			foreach (char ch in text)
			{
				if (ch == '\n')
				{
					x = r.xMin;
					top -= size;
					continue;
				}
				float w = ch >= 0x1100 ? size : size * 0.5f;
				if (!char.IsWhiteSpace(ch))
				{
					for (int i = 0; i < 4; i++) quad[i] = UIVertex.simpleVert;
					quad[0].position = new Vector3(x, top); quad[0].uv0 = new Vector2(0f, 1f);
					quad[1].position = new Vector3(x + w, top); quad[1].uv0 = new Vector2(1f, 1f);
					quad[2].position = new Vector3(x + w, top - size); quad[2].uv0 = new Vector2(1f, 0f);
					quad[3].position = new Vector3(x, top - size); quad[3].uv0 = new Vector2(0f, 0f);
					for (int i = 0; i < 4; i++) quad[i].color = c;
					vh.AddUIVertexQuad(quad);
				}
				x += w;
			}
		}
	}
}
