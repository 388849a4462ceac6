/*
 * Static wrapper around the native ad plugin. The first AdStart registers the ids from Config,
 * starts the ad spot and requests one ad with its image, and later calls only restart it. The
 * loaded ad and a count of arrivals are kept in static fields for views to poll.
 */
using UnityEngine;

public class IMobileNativeAdWrap
{
	private static string pid;
	private static string mid;
	private static string sid;
	private static bool   isInit = false;
	public static IMobileNativeAdObject nativeAdData;

	/// <summary>
	/// Starts at -1 and rises with each delivered ad, so the first ad gives 0; pollers spot a new
	/// ad by comparing indexes.
	/// </summary>
	public static int adIndex = -1;

	static System.Action<IMobileNativeAdObject[]> cy = null;

	/// <summary>
	/// Returns false when no ad is loaded, so the caller can fall back to its own link.
	/// </summary>
	public static bool OnClick(){
		if(nativeAdData != null){
			IMobileNativeAdObject.sendClick( nativeAdData.RecieverGameObjectName, nativeAdData.NativeAdObjectIndex);
			return true;
		}
		return false;
	}

	public static void AdStart(){
		if( !isInit ){
			isInit = true;

			pid = Config.IMOBILE_NATIVE_PID;
			mid = Config.IMOBILE_NATIVE_MID;
			sid = Config.IMOBILE_NATIVE_SID;

			IMobileSdkAdsUnityPlugin.registerInline(pid,mid,sid);
			IMobileSdkAdsUnityPlugin.start(sid);

			IMobileNativeAdParams  param = new IMobileNativeAdParams();
			param.requestAdCount = 1;
			param.nativeImageGetFlag = true;
			System.Action<IMobileNativeAdObject[]> callback = (IMobileNativeAdObject[] adArray) => {
				if( adArray != null && adArray.Length > 0 ){
					adIndex++;
					nativeAdData = adArray[0];
				}
			};
			IMobileSdkAdsUnityPlugin.getNativeAdData(sid, param , callback, false);
		}else{
			IMobileSdkAdsUnityPlugin.start(sid);
		}

	}
	public static void AdStop(){
		if(isInit){
			IMobileSdkAdsUnityPlugin.stop(sid);
		}
	}
}
