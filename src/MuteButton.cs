/*
 * Toggles global audio mute and saves the choice in PlayerPrefs under "MuteOption", so the saved
 * state is applied again each time the button is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Lannedex.Util;

public class MuteButton : MonoBehaviour {
	
	public Image buttonImage;
	public Sprite muteOnImage;
	public Sprite muteOffImage;
	
	bool isMute = false;
	
	//=========================================================================
	
	void SetMute( ) {
		
		// Icon and listener volume are always set together from isMute, so the button matches the
		// actual volume.
		buttonImage.sprite = isMute ? muteOnImage : muteOffImage;
		AudioListener.volume = isMute ? 0f : 1f;
	}
	
	void OnEnable( ) {
		
		isMute = PlayerPrefs.GetInt( "MuteOption", 0 ) != 0;
		SetMute( );
	}
	
	public void OnMute( ) {
		
		isMute = !isMute;
		PlayerPrefs.SetInt( "MuteOption", isMute ? 1 : 0 );
		SetMute( );
	}
}
