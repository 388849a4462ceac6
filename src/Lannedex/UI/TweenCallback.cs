/*
 * Forwards each progress value from the Tween base to a delegate and changes no component itself,
 * so CaptureFrom has nothing to record.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	public class TweenCallBack : Tween
	{
		[SerializeField]
		public float from = 0;
		[SerializeField]
		public float to = 1;

		public _tweenCallback callback = null;

		protected override void CaptureFrom() {
		}

		protected override void OnSetValue (float par) {
			if (callback != null)
				callback (par);
		}
	}
}
