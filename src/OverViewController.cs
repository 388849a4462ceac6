/*
 * Game-over screen. On start it tells GameScript, plays an explosion and shows an interstitial ad
 * half a second later. After 2.5 s it restarts the demo scene with a fade to colorSet[3]. Retry
 * swaps to the loading menu, and the other-games button opens the configured URL.
 */
using UnityEngine;
using UnityEngine.UI;
using Lannedex.UI;

/**
 * クリア画面
 */
public class OverViewController : TweenViewController {
	
	public Text resultText;
	float delayTime = 2.5f;
	
	void Start( ) {
		
		if( GameScript.Instance != null ) {
			GameScript.Instance.StartOver( );
		}
		
		AudioScript.Play( "SE_Explosion" );
		Invoke ("OnAdShow", 0.5f);
	}

	public void OnAdShow( ) {
		AdScript.AdInterstitialShow( );
	}

	void Update( ) {
		
		if( GameScript.Instance != null && delayTime > 0 ) {
			// The countdown only runs while positive, so the demo restart fires once.
			delayTime -= Time.deltaTime;
			
			if( delayTime <= 0 ) {
				GameScript.Instance.StartDemoScene( );
				GameScript.Instance.StartFade( GameScript.Instance.colorSet[3].color, 0.2f );
			}
		}
	}
	
	
	public override bool OnBack( ) {
		AudioScript.Play( "Click" );
		return base.OnBack( );
	}

	public void OnRetry( ) {
		// Taps are ignored while the event system is disabled.
		if( !Lannedex.UI.ViewControllerManager.IsEventSystemEnabled( ) ) return;
		
		AudioScript.Play( "Click" );
		SwapViewController( "Menu/LoadingMenu" );
	}
	
	public void OnOtherGames() {
		if( !Lannedex.UI.ViewControllerManager.IsEventSystemEnabled( ) ) return;
		
		AudioScript.Play( "Click" );
		Application.OpenURL( Config.moreGamesUrl );
	}
	
}
