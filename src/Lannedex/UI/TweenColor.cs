using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	/// <summary>
	/// Blends a Graphic's colour from one colour to another.
	/// </summary>
	[AddComponentMenu("Lannedex/UI/Tween/Tween Color")]
	public class TweenColor : Tween
	{
		[SerializeField]
		public Color from = Color.white;
		[SerializeField]
		public Color to = Color.white;

		Graphic graphic;

		protected override void CaptureFrom() {
			graphic = GetComponent<Graphic>();
		}

		protected override void OnSetValue(float par) {
			if (graphic != null) {
				graphic.color = from * (1.0f - par) + to * par;
			}
		}
	}
}
