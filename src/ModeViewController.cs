/*
 * Mode selection screen. On start it runs the demo scene and fades from clear. Mode 0 sets the
 * level to -1 and goes straight to loading; any other mode opens the select menu.
 */
using UnityEngine;
using Lannedex.UI;

/**
 * モード選択画面
 */
public class ModeViewController : TweenViewController {
	
	void Start( ) {
		if( GameScript.Instance != null ) {
			GameScript.Instance.StartDemoScene( );
			GameScript.Instance.StartFade( Color.clear, 0.2f );
		}
	}
	
	public void OnPlay( int mode ) {
		AudioScript.Play( "Click" );
		if( mode == 0 ) {
			// The result screen shows a level number and advances the level only when gameLevel is
			// positive, so -1 gets plain clear text and a replay on Next.
			GameScript.Instance.gameLevel = -1;
			PushViewController( "Menu/LoadingMenu" );
		} else	{
			PushViewController( "Menu/SelectMenu" );
		}
	}
	
	public override bool OnBack( ) {
		AudioScript.Play( "Click" );
		return base.OnBack( );
	}
}
