/*
 * Moves from the object's current position to a fixed target.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Position To")]
public class TweenPositionTo : Tween
{
	Vector3 from = Vector3.zero;
	[SerializeField] public Vector3 to = Vector3.zero;
	RectTransform rtrans;
	
	protected override void CaptureFrom()
	{
		rtrans = (transform as RectTransform);
		from = (rtrans != null) ? rtrans.anchoredPosition3D : transform.localPosition;
	}
	
	protected override void OnSetValue(float par)
	{
		// At exactly par 0 it only records the start, so a restart begins from the current spot.
		// For example, a start of (2,0,0), a target of (6,0,0) and par 0.5 give (4,0,0).
		if (par == 0.0f) {
			from = (rtrans != null) ? rtrans.anchoredPosition3D : transform.localPosition;
			
		} else {
			if (rtrans != null) {
				rtrans.anchoredPosition3D = from * (1.0f - par) + to * par;
			} else {
				transform.localPosition = from * (1.0f - par) + to * par;
			}
		}
	}

}

}
