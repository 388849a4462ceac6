/*
 * Pause screen. GameScript is paused when this view enters the stack and resumed, with a switch
 * sound, when it leaves. Restart and Exit act on the controller returned by
 * manager.GetFocusViewController(false), not on this view: they swap it for the loading menu or
 * pop it.
 */
using UnityEngine;
using UnityEngine.UI;
using Lannedex.UI;

/**
 * ポーズ画面
 */
public class PauseViewController : TweenViewController {
	
	public override void NotificationStackEntry() {
		
		GameScript.Instance.GamePause(true);
		base.NotificationStackEntry();
	}

	public override void NotificationStackRemove() {

		AudioScript.Play( "SE_Switch" );
		GameScript.Instance.GamePause(false);
		base.NotificationStackRemove();
	}
	
	//-------------------------------------------------------------------------

	public void OnRestart() {
		// Taps are ignored while the event system is disabled.
		if( !Lannedex.UI.ViewControllerManager.IsEventSystemEnabled( ) ) return;
		
		AudioScript.Play( "Click" );
		manager.GetFocusViewController( false ).SwapViewController( "Menu/LoadingMenu" );
	}
	
	public void OnExit() {
		if( !Lannedex.UI.ViewControllerManager.IsEventSystemEnabled( ) ) return;
		
		AudioScript.Play( "Click" );
		manager.GetFocusViewController( false ).PopViewController( );
	}

}
