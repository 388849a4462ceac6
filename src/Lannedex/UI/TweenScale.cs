/*
 * Blends local scale between two fixed values; capture snaps the scale to from at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Scale")]
public class TweenScale : Tween
{
	[SerializeField] public Vector3 from = Vector3.one;
	[SerializeField] public Vector3 to = Vector3.one;
	
	protected override void CaptureFrom()
	{
		transform.localScale = from;
	}
	
	protected override void OnSetValue(float par)
	{
		transform.localScale = from * (1.0f - par) + to * par;
	}
}

}
