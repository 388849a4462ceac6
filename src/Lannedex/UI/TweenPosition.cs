/*
 * Blends between two fixed positions, using anchoredPosition3D for a UI RectTransform and
 * localPosition otherwise. The RectTransform is looked up at capture, so the localPosition path is
 * used before then.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Position")]
public class TweenPosition : Tween
{
	[SerializeField] public Vector3 from = Vector3.zero;
	[SerializeField] public Vector3 to = Vector3.zero;
	RectTransform rtrans;
	
	protected override void CaptureFrom()
	{
		rtrans = (transform as RectTransform);
	}

	protected override void OnSetValue(float par)
	{
		if (rtrans != null) {
			rtrans.anchoredPosition3D = from * (1.0f - par) + to * par;
		} else {
			transform.localPosition = from * (1.0f - par) + to * par;
		}
	}
}

}
