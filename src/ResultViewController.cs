/*
 * Level-clear screen. It restarts the demo scene and writes a localized clear title, with the
 * level number when gameLevel is positive. It shows the elapsed time and reveals as many star
 * objects as GetStarCount returns, each with a delayed sound. At LEVEL_MAX or above, the next
 * image is replaced by the star image, and Next opens Config.appUrl instead of advancing.
 */
using UnityEngine;
using UnityEngine.UI;
using Lannedex.UI;

/**
 * リザルト画面
 */
public class ResultViewController : TweenViewController {
	
	public Text resultText;
	public Text timeText;

	public GameObject nextImage;
	public GameObject starImage;
	
	public GameObject[] stars;
	
	void Start( ) {
		
		GameScript.Instance.StartDemoScene( );
		
		
		//-------------------------------------
		// トップ表示
		//
		
		// レベル
		if( GameScript.Instance.gameLevel > 0 ) {
			// A Japanese system language gets Japanese text; every other language gets English.
			if( Application.systemLanguage == SystemLanguage.Japanese ) {
				resultText.text = string.Format( "レベル {0} クリア" ,GameScript.Instance.gameLevel.ToString( ) );
			}
			else {
				resultText.text = string.Format( "LEVEL {0} CLEARED" ,GameScript.Instance.gameLevel.ToString( ) );
			}
			
			if( GameScript.Instance.gameLevel >= GameScript.LEVEL_MAX ) {
				nextImage.SetActive( false );
				starImage.SetActive( true );
			}
		}
		else {
			if( Application.systemLanguage == SystemLanguage.Japanese ) {
				resultText.text = string.Format( "クリア" );
			}
			else {
				resultText.text = string.Format( "CLEARED" );
			}
		}
		
		
		// タイム
		timeText.text = GameScript.Instance.GetElapsedTimeText( );
		
		
		//-------------------------------------
		// スターの表示
		//
		int count = GameScript.Instance.GetStarCount( );
		
		for( int i = 0; i < stars.Length; i++ ) {
			if( i < count ) {
				stars[i].SetActive( true );
				// Sounds start at 0.75 s and follow every 0.5 s, so three stars chime at 0.75,
				// 1.25 and 1.75 s.
				Invoke( "OnStarSound", 0.75f + 0.5f*i );
			}
			else {
				stars[i].SetActive( false );
			}
		}
		Invoke ("OnAdShow", 0.5f);
	}

	public void OnAdShow( ) {
		AdScript.AdInterstitialShow( );
	}
	
	public void OnStarSound() {
		AudioScript.Play( "GemGet" );
	}

	public void OnRetry( ) {
		// Taps are ignored while the event system is disabled.
		if( !Lannedex.UI.ViewControllerManager.IsEventSystemEnabled( ) ) return;
		
		AudioScript.Play( "Click" );
		SwapViewController( "Menu/LoadingMenu" );
	}

	public override bool OnBack( ) {
		AudioScript.Play( "Click" );
		return base.OnBack( );
	}
	
	public void OnNext() {
		if( !Lannedex.UI.ViewControllerManager.IsEventSystemEnabled( ) ) return;
		
		AudioScript.Play( "Click" );
		if( GameScript.Instance.gameLevel >= GameScript.LEVEL_MAX ) {
			Application.OpenURL( Config.appUrl );
		}
		else {
			// Positive levels go up by one before reloading; gameLevel -1 reloads unchanged.
			if( GameScript.Instance.gameLevel > 0 ) {
				GameScript.Instance.gameLevel++;
			}
			SwapViewController( "Menu/LoadingMenu" );
		}
	}			

	public void OnOtherGames() {
		if( !Lannedex.UI.ViewControllerManager.IsEventSystemEnabled( ) ) return;
		
		AudioScript.Play( "Click" );
		Application.OpenURL( Config.moreGamesUrl );
	}
}
