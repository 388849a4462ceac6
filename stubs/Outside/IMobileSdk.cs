// Stand-in for the i-mobile native ad SDK, not the SDK: it registers, starts and stops, and no ad ever arrives.
using UnityEngine;

public class IMobileNativeAdParams
{
	public int requestAdCount;
	public bool nativeImageGetFlag;
}

public class IMobileNativeAdObject
{
	public string AdTitle;
	public string AdDescription;
	public string AdSponserd;
	public Texture2D AdImage;
	public string RecieverGameObjectName;
	public int NativeAdObjectIndex;

	public static void sendClick(string recieverGameObjectName, int nativeAdObjectIndex)
	{
	}
}

public static class IMobileSdkAdsUnityPlugin
{
	public static void registerInline(string pid, string mid, string sid)
	{
	}

	// Whether the SDK runs: start sets it, stop clears it.
	public static bool isRunning;

	public static void start(string sid)
	{
		isRunning = true;
	}

	public static void stop(string sid)
	{
		isRunning = false;
	}

	// Does nothing: the callback is neither stored nor called, as no ad is received here.
	public static void getNativeAdData(string sid, IMobileNativeAdParams param, System.Action<IMobileNativeAdObject[]> callback, bool isRetry)
	{
	}
}

// Stand-in for the device's display metrics: unknown here (0), so the game falls back to Screen.height.
public static class DisplayMetricsAndroid
{
	public static int HeightPixels { get { return 0; } }
}

// The DOTween namespace, which MuteButton names and calls nothing in; a namespace needs one type to exist.
namespace DG.Tweening
{
	internal static class NamespacePlaceholder
	{
	}
}
