/*
 * Carries only the shared tween timing; OnSetValue changes nothing on the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Event")]
public class TweenEvent : Tween
{
	protected override void OnSetValue(float par)
	{
	}
}

}
