/*
 * Rotates locally between two sets of Euler angles.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Rotation")]
public class TweenRotation : Tween
{
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.zero;
	public bool quaternionLerp;
	
	protected override void OnSetValue(float par)
	{
		// Euler blending goes the long way: 0 to 360 on z makes a full turn, while quaternion
		// blending of the same pair sees no change.
		transform.localRotation = quaternionLerp ?
			Quaternion.Lerp(Quaternion.Euler(from), Quaternion.Euler(to), par) :
			Quaternion.Euler(Vector3.Lerp(from, to, par));
	}
}

}
