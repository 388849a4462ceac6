/*
 * Binding that keeps this RectTransform over a 3D Transform. It projects the target's world
 * position plus TargetOffset to screen space through TargetCamera. It then maps that point into
 * the parent rect's local space using the enclosing Canvas's camera and writes it as the anchored
 * position. Work happens only on a pending rebind or a changed target position.
 */
using UnityEngine;

namespace Lannedex.UI
{
	[AddComponentMenu("Lannedex/UI/Binding/Binding 3D Position")]
	[RequireComponent(typeof(RectTransform))]
	public class Binding3DPosition : Binding
	{
		public Camera TargetCamera;
		public Transform TargetObject;
		public Vector3 TargetOffset;

		bool rebind = true;
		Vector3 position = Vector3.zero;
		private Canvas canvas;		

		public override void OnRebind ()
		{
			rebind = true;
		}

		public override bool OnBinding ()
		{
			if (TargetObject != null)
			{
				if (rebind || position != TargetObject.position)
				{
					if (canvas == null) 
					{
						// The Canvas is looked up once and cached for later calls.
						canvas = GetComponentInParent<Canvas>();
					}

					Vector3 screenPos = TargetCamera.WorldToScreenPoint(TargetObject.position + TargetOffset);
					// A point behind the camera gets a non-positive z, so the element is left
					// where it is.
					if (screenPos.z > 0)
					{
						Vector2 localPos;
						if (RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, screenPos, canvas.worldCamera, out localPos))
						{
							(transform as RectTransform).anchoredPosition = localPos;
							// After a successful placement the result is true only when mode is
							// Mode.OneTime, and false otherwise.
							return (mode == Mode.OneTime);
						}

						position = TargetObject.position;
						rebind = false;
					}
				}
			}
			return false;
		}
	}
}
