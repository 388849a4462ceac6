/*
 * Blends a position like the plain position tween, but writes only the axes chosen in target and
 * leaves the others at their current values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Mask Position")]
public class TweenMaskPosition : Tween
{
	[Flags]
	public enum Target
	{
		x = 1,
		y = 2,
		z = 4
	}
	
	[SerializeField] public Vector3 from = Vector3.zero;
	[SerializeField] public Vector3 to = Vector3.zero;
	[EnumFlags] public Target target = Target.x | Target.y | Target.z;
	RectTransform	rtrans;

	protected override void CaptureFrom()
	{
		rtrans = (transform as RectTransform);
	}
	
	protected override void OnSetValue(float par)
	{
		Vector3 pos = from * (1.0f - par) + to * par;

		// The whole vector is written only when all three flags are set. Otherwise, with target
		// x|y, a blend of (5,5,5) and a current z of 2, the result is (5,5,2).
		if ((target & (Target.x | Target.y | Target.z)) == (Target.x | Target.y | Target.z)) {
			// rtrans is set at capture; until then, or for a non-UI transform, localPosition is
			// written instead of anchoredPosition3D.
			if (rtrans != null) {
				rtrans.anchoredPosition3D = pos;
			} else {
				transform.localPosition = pos;
			}
		} else {
			if (rtrans != null) {
				rtrans.anchoredPosition3D = new Vector3(
					(target & Target.x) != 0 ? pos.x : rtrans.anchoredPosition3D.x,
					(target & Target.y) != 0 ? pos.y : rtrans.anchoredPosition3D.y,
					(target & Target.z) != 0 ? pos.z : rtrans.anchoredPosition3D.z);
			} else {
				transform.localPosition = new Vector3(
					(target & Target.x) != 0 ? pos.x : transform.localPosition.x,
					(target & Target.y) != 0 ? pos.y : transform.localPosition.y,
					(target & Target.z) != 0 ? pos.z : transform.localPosition.z);
			}
		}
	}
}

}
