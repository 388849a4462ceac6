/*
 * Mesh effect that remaps the Graphic's uv0 coordinates from their current bounding range onto the
 * rectangle u0..u1 by v0..v1. ModifyMesh reads the vertices as a triangle stream and passes them
 * to ModifyVertices, which rewrites them in place. ModifyMesh then rebuilds the mesh from the
 * modified list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Lannedex.UI
{
    [AddComponentMenu ("UI/Effects/Texture UV Override")]
    [RequireComponent(typeof(Graphic))]
    public class TextureUvOverride : BaseMeshEffect 
    {
        public float u0 = 0.0f;
        public float v0 = 0.0f;
        public float u1 = 1.0f;
        public float v1 = 1.0f;
    
        public override void ModifyMesh (VertexHelper vh)
        {
            if (IsActive ())
            {
                List<UIVertex> vertexList = new List<UIVertex>();

                vh.GetUIVertexStream(vertexList);
                ModifyVertices(vertexList);

                vh.Clear();
                vh.AddUIVertexTriangleStream(vertexList);
            }
        }

        public void ModifyVertices(List<UIVertex> list)
        {
            // Skips an empty list as well as a null one or an inactive component.
            if (IsActive() && list != null && list.Count > 0)
            {
                // Bounds start inverted, min at 1 and max at 0, and the loop widens them to the
                // vertices' actual uv0 extent.
                float minU = 1, minV = 1;
                float maxU = 0, maxV = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    var v = list[i];

                    maxU = Mathf.Max(maxU, v.uv0.x);
                    maxV = Mathf.Max(maxV, v.uv0.y);
                    minU = Mathf.Min(minU, v.uv0.x);
                    minV = Mathf.Min(minV, v.uv0.y);
                }

                float origW = maxU - minU;
                float origH = maxV - minV;
                
                float uvW = u1 - u0;
                float uvH = v1 - v0;

                for (int i = 0; i < list.Count; i++)
                {
                    var v = list [i];
                    // Each coordinate is normalised within the old range, then stretched into the
                    // new one. Example: old u 0.25 to 0.75, u0 0, u1 0.5; a vertex at 0.5 maps to
                    // 0 + 0.25 / 0.5 × 0.5 = 0.25.
                    v.uv0.x = u0 + (v.uv0.x - minU) / origW * uvW;
                    v.uv0.y = v0 + (v.uv0.y - minV) / origH * uvH;
                    list [i] = v;
                }
            }
        }
    }
}
