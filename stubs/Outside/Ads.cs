// Stand-in for the ad services (Unity Ads and the game's AdScript ad face), not the services: no ad is
// ever shown, and a rewarded video is never ready unless a test's own call says so.
namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		static bool testReady = false;

		// Only a test's own call makes a placement ready; the game never can.
		public static void SetReadyForTest(bool ready)
		{
			testReady = ready;
		}

		public static bool IsReady(string placementId)
		{
			return testReady;
		}
	}
}

public static class AdScript
{
	// Records the calls, so a run can be read; nothing is shown.
	public static readonly System.Collections.Generic.List<string> calls = new System.Collections.Generic.List<string>();

	public static bool ShowNativeAd()
	{
		calls.Add("ShowNativeAd");
		return false;
	}

	public static void HideNativeAd()
	{
		calls.Add("HideNativeAd");
	}

	public static void ShowAdBanner(bool show)
	{
		calls.Add("ShowAdBanner:" + show);
	}

	public static void AdInterstitialShow()
	{
		calls.Add("AdInterstitialShow");
	}
}
