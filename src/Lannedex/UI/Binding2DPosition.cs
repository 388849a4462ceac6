/*
 * Binding that, while TargetObject is set and a rebind is pending or TargetObject's position
 * differs from the stored one, fills in a missing TargetCamera from the world camera of the
 * target's parent Canvas; OnBinding always returns false.
 */
using UnityEngine;

namespace Lannedex.UI
{
	[AddComponentMenu("Lannedex/UI/Binding/Binding 2D Position")]
	public class Binding2DPosition : Binding
	{
		public Camera TargetCamera;
		public RectTransform TargetObject;
		public Vector3 TargetOffset;

		bool rebind = true;
		Vector3 position = Vector3.zero;

		public override void OnRebind ()
		{
			rebind = true;
		}

		public override bool OnBinding ()
		{
			if (TargetObject != null) {
				if (rebind || position != TargetObject.position) {
					if (TargetCamera == null && TargetObject != null) {
						TargetCamera = TargetObject.GetComponentInParent<Canvas>().worldCamera;
					}
				}
			}
			return false;
		}
	}
}
