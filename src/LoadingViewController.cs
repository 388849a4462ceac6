/*
 * Drives the loading screen: Start sets the level label and the ad widgets and locks the start
 * button, then Update waits one second, begins the asynchronous room setup and polls its progress
 * into the fill bar. When progress reaches 1, the start button is enabled and pulses. OnStart then
 * swaps to the game menu, while OnBack aborts a setup that is still running. Native ad content is
 * copied in whenever the wrapper reports a new ad.
 */
using UnityEngine;
using Lannedex.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class LoadingViewController : TweenViewController {
	public Text prText;
	public Text loadingText;
	public Text levelText;
	public Button startButton;
	public Image progress;

	bool loading = false;
	float startDelay = 1;

	public Text AdTitle;
	public Text AdDescription;
	public Text AdSponcered;
	public RawImage AdImage;

	int crntAdIndex = -1;
	// Use this for initialization
	void Start () {
		IMobileNativeAdWrap.AdStart();

 		startButton.interactable = false;
		GameScript.Instance.ShowGameUI(false);
		progress.fillAmount = 0.0f;
		if(GameScript.Instance.gameLevel > 0){
			if(Application.systemLanguage == SystemLanguage.Japanese){
				levelText.text = string.Format("レベル {0}",GameScript.Instance.gameLevel.ToString());
			}else{
				levelText.text = string.Format("LEVEL {0}",GameScript.Instance.gameLevel.ToString());
			}
		}else{
			levelText.gameObject.SetActive(false);
		}

		// Half the time, if the native ad is shown, the screen's own ad widgets and the banner are
		// hidden; OnBack and OnStart later hide the native ad and restore the banner.
		if( UnityEngine.Random.value < 0.5 &&  AdScript.ShowNativeAd() ){
			prText.gameObject.SetActive(false);
			AdTitle.gameObject.SetActive(false);
			AdDescription.gameObject.SetActive(false);
			AdSponcered.gameObject.SetActive(false);
			AdImage.gameObject.SetActive(false);
			AdScript.ShowAdBanner( false );
		}

	}
	void OnDestroy(){
		IMobileNativeAdWrap.AdStop();
	}
	// Update is called once per frame
	void Update () {
		// Each delivered ad is copied into the widgets once, as crntAdIndex catches up with the
		// wrapper's counter.
		if( IMobileNativeAdWrap.adIndex != crntAdIndex && IMobileNativeAdWrap.nativeAdData != null ){
			crntAdIndex = IMobileNativeAdWrap.adIndex;
			AdTitle.text = IMobileNativeAdWrap.nativeAdData.AdTitle;
			AdDescription.text = IMobileNativeAdWrap.nativeAdData.AdDescription;
			AdSponcered.text = IMobileNativeAdWrap.nativeAdData.AdSponserd;
			AdImage.texture = IMobileNativeAdWrap.nativeAdData.AdImage;
		}
		// startDelay counts down frame time, so the room setup begins about one second after
		// Start; loading then stays true until progress reaches 1.
		if( startDelay > 0 ){
			startDelay -= Time.deltaTime;
			if(startDelay <= 0){
				GameScript.Instance.SetupRoomAsync();
				loading = true;
			}
		}else if(loading){
			float t = GameScript.Instance.UpdateRoomAsync();
			progress.fillAmount = t;
			// Once this branch runs, loading becomes false, so the button tween is added and the
			// ready text is set a single time.
			if(t >= 1.0f){
				progress.transform.parent.gameObject.SetActive(false);
				startButton.interactable = true;
				TweenScale tx = startButton.gameObject.AddComponent<TweenScale>();
				tx.duration = 0.5f;
				tx.style = Tween.Style.PingPongLoop;
				tx.easing = Tween.Easing.CubicInOut;
				tx.to = Vector3.one * 1.1f;
				loading = false;
				if(Application.systemLanguage == SystemLanguage.Japanese){
					loadingText.text = string.Format("準備完了!");
				}else{
					loadingText.text = string.Format("READY!");
				}
			}

		}
	}

	public override bool OnBack ()
	{
		AdScript.HideNativeAd();
		AdScript.ShowAdBanner( true );
		AudioScript.Play("Click");

		if(loading){
			GameScript.Instance.AbortRoomAsync();
		}
		return base.OnBack ();
	}

	public void OnStart(){
		if(!ViewControllerManager.IsEventSystemEnabled())return;
		// Ignored while loading, so the game menu opens only after the room setup has finished.
		if(!loading){
			AdScript.HideNativeAd();
			AdScript.ShowAdBanner( true );
			AudioScript.Play("Click");
			SwapViewController("Menu/GameMenu");
		}
	}

	public void OnAdClick(){
		if(!ViewControllerManager.IsEventSystemEnabled())return;
		if(!IMobileNativeAdWrap.OnClick()){
			Application.OpenURL(Config.moreGamesUrl);
		}
	}

}
