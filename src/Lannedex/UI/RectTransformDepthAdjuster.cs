/*
 * Once at Start, scales an element under a perspective-camera Canvas by its depth relative to the
 * canvas plane, then disables itself.
 */
using UnityEngine;

namespace Lannedex.UI
{
	[AddComponentMenu("Lannedex/UI/uGUI/Rect Transform Depth Adjuster")]
	[RequireComponent(typeof(RectTransform))]
	public class RectTransformDepthAdjuster : MonoBehaviour 
	{
		public void AdjustScale()
		{
			var canvas = GetComponentInParent<Canvas>();
			if (canvas != null && canvas.worldCamera != null && !canvas.worldCamera.orthographic)
			{
				var defaultDistance = canvas.planeDistance;
				// Example: planeDistance 10, canvas lossy z 0.01, local z 100 gives 10 + 1 = 11, a
				// factor of 1.1, matching perspective shrink so the element keeps its apparent
				// size.
				var adjustedDistance = canvas.planeDistance + canvas.gameObject.transform.lossyScale.z * transform.localPosition.z;
				var adjustFactor = adjustedDistance / defaultDistance;
				transform.localScale = Vector3.one * adjustFactor;
			}
		}

		void Start()
		{
			AdjustScale();
			enabled = false;
		}
	}
}
