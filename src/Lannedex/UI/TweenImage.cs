/*
 * Plays a sprite flipbook on this object's Image, which is picked up at capture; nothing changes
 * before that.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Image")]
public class TweenImage : Tween
{
	[SerializeField] public Sprite[] frames;
	Image image;
	
	protected override void CaptureFrom()
	{
		image = GetComponent<Image>();
	}
	
	protected override void OnSetValue(float par)
	{
		if (image != null && frames != null && frames.Length > 0) {
			// Truncation picks the frame: with 4 frames, par 0.5 gives index 2, and par 1 gives 4,
			// which is clamped to 3.
			int idx = (int)(par * frames.Length);

			if (idx < 0) {
				idx = 0;
			}
			if (idx >= frames.Length) {
				idx = frames.Length - 1;
			}
			image.sprite = frames[idx];
		}
	}
}

}
