/*
 * Rotates from the current local rotation to fixed Euler angles, reading the start at capture and
 * again whenever par is exactly 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Rotation To")]
public class TweenRotationTo : Tween
{
	Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.zero;
	public bool quaternionLerp;
	
	protected override void CaptureFrom()
	{
		from = transform.localRotation.eulerAngles;
	}
	
	protected override void OnSetValue(float par)
	{
		if (par == 0.0f) {
			// The captured angles lie in 0..360, so Euler blending from 350 to 0 on y sweeps back
			// through 175.
			from = transform.localRotation.eulerAngles;
		} else {
			transform.localRotation = quaternionLerp ?
				Quaternion.Lerp(Quaternion.Euler(from), Quaternion.Euler(to), par) :
				Quaternion.Euler(Vector3.Lerp(from, to, par));
		}
	}
}

}
