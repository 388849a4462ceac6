using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	/// <summary>
	/// Blends a Graphic's colour from its current colour to another.
	/// </summary>
	[AddComponentMenu("Lannedex/UI/Tween/Tween Color To")]
	public class TweenColorTo : Tween
	{
		Color from = Color.white;
		[SerializeField]
		public Color to = Color.white;

		Graphic graphic;

		protected override void CaptureFrom() {
			graphic = GetComponent<Graphic>();
			if (graphic != null) {
				from = graphic.color;
			}
		}

		protected override void OnSetValue(float par) {
			if (graphic == null) {
				return;
			}
			// At progress zero the start is re-read, so each run blends from the colour current then.
			if (par == 0.0f) {
				from = graphic.color;
			} else {
				graphic.color = from * (1.0f - par) + to * par;
			}
		}
	}
}
