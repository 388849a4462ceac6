/*
 * Outline effect built on Shadow. It adds count tinted copies of the mesh, placed at angles spread
 * evenly around a circle of radius offset. The circle sits at effectDistance plus center.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/OutlineX", 15)]
	public class OutlineX : Shadow
	{
		public int count = 0;
		public float firstDeg = 0;
		public float offset = 0;
		public Vector2 center = Vector2.zero;

		protected OutlineX()
		{

		}
		
		/// <summary>
		/// Duplicates component distinct shadow effect to create the outline.
		/// </summary>
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!this.IsActive())
				return;

			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);

			int start = 0;
			int end = 0;
			// A count of zero or less adds nothing, leaving only the original mesh.
			for (int i=0; i<count; i++)
			{
				// Both firstDeg and the step are divided by count. Example: count 4, firstDeg 0
				// gives 0, 90, 180 and 270 degrees.
				float deg = Mathf.Deg2Rad * ((firstDeg + i*360)/count);

				// Each pass starts where the previous pass's vertex range ended and runs to the
				// current list length.
				start = end;
				end = verts.Count;
				ApplyShadow(verts, effectColor, start, verts.Count,
							effectDistance.x + center.x + Mathf.Sin(deg)*offset,
							effectDistance.y + center.y + Mathf.Cos(deg)*offset);
			}

			vh.Clear();
			vh.AddUIVertexTriangleStream(verts);
		}
	}
}
