/*
 * Transforms each text character separately. Every six vertices of the triangle stream are treated
 * as one character. Each character gets a translate, rotate and scale built from the offsets,
 * rotates and scales arrays, applied around the character's own centre. Any array that is null or
 * empty falls back to no change.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/Text Vertex Decoration", 15)]
	[RequireComponent(typeof(Text))]
	public class TextVertexDecoration : BaseMeshEffect
	{
		/// <summary>
		/// Six vertices: one quad as two triangles in the stream.
		/// </summary>
		const int VERTLEN = 6;

		[SerializeField] public Vector3[] offsets;
		[SerializeField] public Vector3[] rotates;
		[SerializeField] public Vector3[] scales;


		public override void ModifyMesh(VertexHelper vh)
		{
			if (IsActive())
			{
				var verts = new List<UIVertex>();
				vh.GetUIVertexStream(verts);

				for (int i = 0; i < verts.Count; i += VERTLEN)
				{
					int index = i / VERTLEN;
					// Arrays are indexed per character and wrap. Example: with 3 offsets,
					// character 4 uses offsets[1].
					var matrix = Matrix4x4.TRS
						(offsets != null && offsets.Length > 0 ? offsets[index % offsets.Length] : Vector3.zero, 
						 rotates != null && rotates.Length > 0 ? Quaternion.Euler(rotates[index % rotates.Length]) : Quaternion.identity, 
						 scales != null && scales.Length > 0 ? scales[index % scales.Length] : Vector3.one);
					
					// The centre is the average of the six vertices and serves as the pivot for
					// rotation and scaling.
					var center = Vector3.zero;
					for (int j = 0; j < VERTLEN; j++)
					{
						center += verts[i + j].position;
					}
					center /= VERTLEN;

					for (int j = 0; j < VERTLEN; j++)
					{
						var vert = verts[i + j];
						// Moving to the pivot, applying the matrix and moving back keeps rotation
						// and scale local to the character while the offset shifts it.
						vert.position = center + matrix.MultiplyPoint3x4(vert.position - center);
						verts[i + j] = vert;
					}
				}
				
				vh.Clear();
				vh.AddUIVertexTriangleStream(verts);
			}
		}
	}
}
