/*
 * Fades alpha between from and to as the Tween base supplies progress. It writes to a CanvasGroup
 * if there is one, otherwise to the Graphic's color alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	[AddComponentMenu("Lannedex/UI/Tween/Tween Alpha")]
	public class TweenAlpha : Tween
	{
		[Range(0, 1)]
		[SerializeField]
		public float from = 1;
		[Range(0, 1)]
		[SerializeField]
		public float to = 1;

		Graphic graphic;
		CanvasGroup canvasGroup;
		protected override void CaptureFrom() {
			canvasGroup = GetComponent<CanvasGroup> ();
			// A CanvasGroup takes priority, and the Graphic is looked up only when there is none.
			if (canvasGroup == null) {
				graphic = GetComponent<Graphic> ();
			}
		}

		protected override void OnSetValue (float par) {
			// For example, from 1, to 0 and par 0.25 give 0.75.
			float f = from * (1 - par) + to * par;
			if (canvasGroup != null) {
				canvasGroup.alpha = f;
			} else if (graphic != null) {
				graphic.color = new Color (graphic.color.r, graphic.color.g, graphic.color.b, f);
			}
		}
	}
}
