/*
 * Runs the title menu: on focus it starts the demo scene and fades in. Its buttons play a click
 * sound and start the game with gameLevel -1, open level select, or open a URL from Config. Every
 * handler does nothing while ViewControllerManager reports the event system as disabled.
 */
using UnityEngine;
using Lannedex.UI;
using UnityEngine.Advertisements;

public class TitleViewController : TweenViewController
{
	public TitleViewController ()
	{
		
	}

	public override void OnFocusChanged (bool setfocus)
	{
		if(setfocus && GameScript.Instance!=null){
			GameScript.Instance.StartDemoScene();
			GameScript.Instance.StartFade(Color.clear, 0.2f);
		}
	}

	public void OnStart()
	{
		if(!ViewControllerManager.IsEventSystemEnabled())
		{
			return;
		}
		AudioScript.Play ("Click");
		GameScript.Instance.gameLevel = -1;
		PushViewController("Menu/LoadingMenu");
	}
	
	public void OnMission()
	{
		if(!ViewControllerManager.IsEventSystemEnabled())
		{
			return;
		}
		AudioScript.Play ("Click");
		PushViewController("Menu/SelectMenu");
	}
	
	public void OnOtherGames()
	{
		if(!ViewControllerManager.IsEventSystemEnabled())
		{
			return;
		}
		AudioScript.Play ("Click");
		Application.OpenURL(Config.moreGamesUrl);
	}

	public void OnRate()
	{
		if(!ViewControllerManager.IsEventSystemEnabled())
		{
			return;
		}
		AudioScript.Play ("Click");
		Application.OpenURL (Config.appUrl);
	}

}
