/*
 * Runs the level-select screen. Each time it gains focus it rebuilds a five-column grid of level
 * buttons and colors each one from the star count GameScript reports. The first level with zero
 * stars is scrolled into view and pulsed. Clicking an open level stores it in GameScript.gameLevel
 * and pushes the loading menu.
 */
using UnityEngine;
using Lannedex.UI;
using UnityEngine.UI;

public class SelectViewController : TweenViewController
{
	public GameObject buttonPrefab;
	public RectTransform content;
	public ScrollRect scrollrect;
	public Sprite lockImage;
	public Sprite[] gemImage;
	public SelectViewController ()
	{
	}

	public override void OnFocusChanged (bool setfocus)
	{
		if (setfocus) {
			
			if(GameScript.Instance!=null){
				GameScript.Instance.StartDemoScene();
				GameScript.Instance.StartFade(Color.clear, 0.2f);
			}
			foreach (Transform child in content.transform)
			{
				// Destroy takes effect only at the end of the frame, so DetachChildren clears
				// content right away and the old buttons do not mix with the new ones.
				Destroy(child.gameObject);
			}
			content.transform.DetachChildren ();
			
			var num = GameScript.LEVEL_MAX;
			var column = 5;
			var icon_ratio = 0.75f;
			// Integer division counts rows; for example, a width of 500 with 20 levels gives box_w
			// 100 and box_h 100*(4+0.75) = 475 as the content height.
			var box_w = (int)(content.rect.width/column);
			var box_h = (int)(box_w * (num/column + icon_ratio));
			content.sizeDelta = new Vector2(0, box_h);
			for (var i=0; i<num; i++) {
				var level = i + 1;
				var block = GameObject.Instantiate (buttonPrefab);
				block.name = level.ToString ();
				block.transform.SetParent (content, false);
				// x is the center of the column and y is measured down from the top; for example,
				// i=6 gives (1*100+50, 475-(100+75)) = (150, 300).
				block.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2 (
					i % column * box_w + box_w / 2,
					box_h - (i / column * box_w + box_w * icon_ratio)
				);
				block.transform.FindChild("Text").GetComponent<Text> ().text = level.ToString ();
				// A negative count is locked, 0 is open but not cleared, and a positive count
				// picks gemImage[stars-1]. Without a GameScript the count is 1.
				var stars = GameScript.Instance!=null? GameScript.Instance.GetLevelStars(level-1):1;
				if(stars >= 0){
					if(stars == 0){
						// Scrolls so this row sits in the middle of the viewport; a normalized y
						// of 1 is the top, which is why pos is subtracted.
						var height = scrollrect.viewport.transform.GetComponent<RectTransform>().rect.height;
						var offset = (i / column * box_w + box_w / 2) - height/2;
						var pos = offset / (box_h - height);
						scrollrect.normalizedPosition = new Vector2(0, 1-pos);
						block.GetComponent<Image> ().color = GameScript.Instance.colorSet [2].color;
						var tween = block.AddComponent<Lannedex.UI.TweenScale>();
						tween.duration = 0.5f;
						tween.style = Lannedex.UI.Tween.Style.PingPongLoop;
						tween.easing = Tween.Easing.CubicInOut;
						tween.to = Vector3.one * 1.1f;
					}else{
						block.GetComponent<Image> ().color = GameScript.Instance.colorSet [1].color;
						var icon = block.transform.FindChild("Icon").GetComponent<Image> ();
						icon.gameObject.SetActive(true);
						icon.sprite = gemImage[stars - 1];
					}
					// level is declared inside the loop, so each listener keeps its own level
					// number.
					block.GetComponent<Button> ().onClick.AddListener (() => {
						OnStart (level);
					});
				}else{
					block.GetComponent<Image> ().color = GameScript.Instance.colorSet [0].color;
					block.GetComponent<Button>().interactable = false;
				}
			}
		}
		base.OnFocusChanged (setfocus);
	}

	public override bool OnBack ()
	{
		AudioScript.Play ("Click");
		return base.OnBack ();
	}

	public void OnStart(int level)
	{
		if(!ViewControllerManager.IsEventSystemEnabled())
		{
			return;
		}
		AudioScript.Play ("Click");
		Debug.Log ("LEVEL:" + level);
		GameScript.Instance.gameLevel = level;
		PushViewController("Menu/LoadingMenu");
	}
}
