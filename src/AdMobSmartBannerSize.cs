using UnityEngine;
using UnityEngine.UI;

public class AdMobSmartBannerSize : MonoBehaviour
{
	public enum AdPos
	{
		Top,
		Bottom
	}

	public AdMobSmartBannerSize.AdPos adPos;

	public bool noBannerSize;

	public static int CalculateBannerHeight()
	{
		// Unknown or negative dpi counts as 160, making every scale factor 1.
		float num = (Screen.dpi <= 0f) ? 160f : Screen.dpi;
		int num2 = DisplayMetricsAndroid.HeightPixels;
		// Zero falls back to Screen.height.
		if (num2 == 0)
		{
			num2 = Screen.height;
		}
		// Thresholds are in 160-dpi units. Example: dpi 320, height 1280 px: 1280 > 800 but ≤
		// 1440, so the banner is 100 px.
		if (num2 <= Mathf.RoundToInt(400f * num / 160f))
		{
			return Mathf.RoundToInt(32f * num / 160f);
		}
		if (num2 <= Mathf.RoundToInt(720f * num / 160f))
		{
			return Mathf.RoundToInt(50f * num / 160f);
		}
		return Mathf.RoundToInt(90f * num / 160f);
	}

	private void Start()
	{
		Canvas componentInParent = base.GetComponentInParent<Canvas>();
		Rect rect = ((RectTransform)componentInParent.transform).rect;
		RectTransform rectTransform = base.transform as RectTransform;
		rectTransform.anchoredPosition = Vector2.zero;
		if (this.noBannerSize)
		{
			rectTransform.pivot = new Vector2(0.5f, (float)((this.adPos != AdMobSmartBannerSize.AdPos.Bottom) ? 0 : 1));
			rectTransform.anchorMin = new Vector2(0f, (float)((this.adPos != AdMobSmartBannerSize.AdPos.Bottom) ? 0 : 1));
			rectTransform.anchorMax = new Vector2(1f, (float)((this.adPos != AdMobSmartBannerSize.AdPos.Bottom) ? 0 : 1));
			// Banner pixels become canvas units via rect.height / Screen.height; the panel fills
			// the remaining height from the edge away from the banner.
			rectTransform.sizeDelta = new Vector2(0f, rect.height - rect.height * (float)AdMobSmartBannerSize.CalculateBannerHeight() / (float)Screen.height);
		}
		else
		{
			rectTransform.pivot = new Vector2(0.5f, (float)((this.adPos != AdMobSmartBannerSize.AdPos.Bottom) ? 1 : 0));
			rectTransform.anchorMin = new Vector2(0f, (float)((this.adPos != AdMobSmartBannerSize.AdPos.Bottom) ? 1 : 0));
			rectTransform.anchorMax = new Vector2(1f, (float)((this.adPos != AdMobSmartBannerSize.AdPos.Bottom) ? 1 : 0));
			rectTransform.sizeDelta = new Vector2(0f, rect.height * (float)AdMobSmartBannerSize.CalculateBannerHeight() / (float)Screen.height);
		}
	}
}
