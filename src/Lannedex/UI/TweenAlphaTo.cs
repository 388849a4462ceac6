/*
 * Fades from whatever alpha the CanvasGroup or Graphic has when the tween starts toward the
 * serialized target value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	[AddComponentMenu("Lannedex/UI/Tween/Tween Alpha To")]
	public class TweenAlphaTo : Tween
	{
		float from = 1;
		[SerializeField]
		[Range(0, 1)]
		public float to = 1;

		Graphic graphic;
		CanvasGroup canvasGroup;
		protected override void CaptureFrom() {
			canvasGroup = GetComponent<CanvasGroup> ();
			if (canvasGroup == null) {
				graphic = GetComponent<Graphic> ();
			}
			from = canvasGroup != null ? canvasGroup.alpha : graphic.color.a;
		}

		protected override void OnSetValue (float par) {
			// At progress 0 the tween only re-reads the current alpha, so each replay starts from
			// the live value and not from the first capture.
			if (par == 0) {
				from = canvasGroup != null ? canvasGroup.alpha : graphic.color.a;
			} else {
				// For example, a captured 0.4, to 1 and par 0.5 give 0.7.
				float f = from * (1 - par) + to * par;
				if (canvasGroup != null) {
					canvasGroup.alpha = f;
				} else if (graphic != null) {
					graphic.color = new Color (graphic.color.r, graphic.color.g, graphic.color.b, f);
				}
			}
		}
	}
}
