/*
 * Computes a density-scaled banner-ad height and, on Start, stretches this RectTransform across
 * the parent canvas, either as the banner strip at the chosen edge or as the remaining area
 * anchored to the opposite edge.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdMobSmartBannerSize : MonoBehaviour
{
	public enum AdPos
	{
		Top,
		Bottom
	}

	public AdPos adPos;

	public bool noBannerSize;

	public static int CalculateBannerHeight()
	{
		// An unknown density falls back to 160, which makes the density factor 1.
		float dpi = (Screen.dpi <= 0f) ? 160f : Screen.dpi;
		int heightPixels = DisplayMetricsAndroid.HeightPixels;
		if (heightPixels == 0)
		{
			heightPixels = Screen.height;
		}
		// For example, at 320 dpi a 1000 px screen is above 800 and not above 1440, so it gets a
		// 100 px banner.
		if (heightPixels <= Mathf.RoundToInt(400f * dpi / 160f))
		{
			return Mathf.RoundToInt(32f * dpi / 160f);
		}
		if (heightPixels <= Mathf.RoundToInt(720f * dpi / 160f))
		{
			return Mathf.RoundToInt(50f * dpi / 160f);
		}
		return Mathf.RoundToInt(90f * dpi / 160f);
	}

	private void Start()
	{
		Canvas canvas = GetComponentInParent<Canvas>();
		Rect rect = ((RectTransform)canvas.transform).rect;
		RectTransform rectTransform = transform as RectTransform;
		rectTransform.anchoredPosition = Vector2.zero;
		if (noBannerSize)
		{
			// With Top selected, this anchors to the bottom edge and fills the height left below
			// the banner.
			rectTransform.pivot = new Vector2(0.5f, (adPos != AdPos.Bottom) ? 0 : 1);
			rectTransform.anchorMin = new Vector2(0f, (adPos != AdPos.Bottom) ? 0 : 1);
			rectTransform.anchorMax = new Vector2(1f, (adPos != AdPos.Bottom) ? 0 : 1);
			// Converts the banner's screen pixels into canvas units and subtracts them from the
			// canvas height.
			rectTransform.sizeDelta = new Vector2(0f, rect.height - rect.height * CalculateBannerHeight() / Screen.height);
		}
		else
		{
			rectTransform.pivot = new Vector2(0.5f, (adPos != AdPos.Bottom) ? 1 : 0);
			rectTransform.anchorMin = new Vector2(0f, (adPos != AdPos.Bottom) ? 1 : 0);
			rectTransform.anchorMax = new Vector2(1f, (adPos != AdPos.Bottom) ? 1 : 0);
			rectTransform.sizeDelta = new Vector2(0f, rect.height * CalculateBannerHeight() / Screen.height);
		}
	}
}
