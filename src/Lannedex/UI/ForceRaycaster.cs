/*
 * A Graphic that builds an empty mesh, so it draws nothing yet still occupies a rect as a Graphic
 * for UI raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	[AddComponentMenu ("Lannedex/UI/uGUI/Force Raycaster")]
	public class ForceRaycaster : Graphic
	{
		protected override void OnPopulateMesh (VertexHelper vh)
		{
			vh.Clear ();
		}
	}
}
