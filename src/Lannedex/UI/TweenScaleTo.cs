/*
 * Blends local scale from its current value to a fixed target. The start is read at capture and
 * again whenever par is exactly 0, and on that call nothing is written.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Scale To")]
public class TweenScaleTo : Tween
{
	Vector3 from = Vector3.one;
	[SerializeField] public Vector3 to = Vector3.one;
	
	protected override void OnSetValue(float par)
	{
		if (par == 0.0f) {
			from = transform.localScale;
		} else {
			transform.localScale = from * (1.0f - par) + to * par;
		}
	}
	
	protected override void CaptureFrom()
	{
		from = transform.localScale;
	}
}

}
