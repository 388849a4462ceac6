/*
 * Game play HUD that polls the GameScript singleton every frame. On exit it plays the clear sound
 * and swaps to the result menu; on time over it focuses the dynamite and pushes the continue menu
 * when a rewarded video ad is ready, otherwise swaps to the game over menu. While play goes on it
 * mirrors hint and time item counts, the timer texts, the star fill and which navigation buttons
 * show. The playing flag keeps each transition from repeating and is raised again once GameScript
 * reports neither exit nor time over. Button handlers forward to GameScript.
 */
using Lannedex;
using Lannedex.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;

public class GamePlayViewController : TweenViewController {
    /// <summary>
    /// An item focus is backed out of before SetupRoomClear runs.
    /// </summary>
    public override void NotificationStackRemove() {
        if (GameScript.Instance != null) {
            if (GameScript.Instance.isItemFocus) {
                GameScript.Instance.OnBack();
            }
            GameScript.Instance.SetupRoomClear();
        }
    }
    void Start () {
	    playing = true;
        if (GameScript.Instance != null) {
            GameScript.Instance.GameStart();
            hintItemDisp = GameScript.Instance.hintItem;
            timeItemDisp = GameScript.Instance.timeItem;
            hintNumText.text = hintItemDisp.ToString();
            timeNumText.text = timeItemDisp.ToString();
            // A negative gameLevel hides both timer texts.
            if (GameScript.Instance.gameLevel < 0) {
                timeText.gameObject.SetActive(false);
                timeLimmitText.gameObject.SetActive(false);
            }
        }
    }
	
	void Update () {
        if (GameScript.Instance != null) {
            // Only while playing are end states checked, so each transition is triggered once.
            if (playing) {
                if (GameScript.Instance.IsExit()) {
                    AudioScript.Play("Clear");
                    SwapViewController("Menu/ResultMenu");
                    playing = false;
                }
                else if (GameScript.Instance.IsTimeOver()) {
                    GameScript.Instance.FocusDynamite();
                    if (Advertisement.IsReady("rewardedVideo")) {
                        manager.PushViewController("Menu/ContinueMenu");
                    }
                    else {
                        SwapViewController("Menu/OverMenu");
                    }
                    playing = false;
                }
                else {
                    // Only one counter is refreshed and animated per frame; a time item change
                    // waits until the hint count matches. A hint count of zero shows a plus,
                    // matching OnHint opening the earn menu.
                    if (hintItemDisp != GameScript.Instance.hintItem) {
                        hintItemDisp = GameScript.Instance.hintItem;
                        hintNumText.text = hintItemDisp > 0 ? hintItemDisp.ToString() : "＋"; 
                        Tween.TargetPlayLabel(hintNumText.transform.parent.gameObject, "Add", false, true);
                    }
                    else if (timeItemDisp != GameScript.Instance.timeItem) {
                        timeItemDisp = GameScript.Instance.timeItem;
                        timeNumText.text = timeItemDisp.ToString();
                        Tween.TargetPlayLabel(timeNumText.gameObject, "Add", false, true);
                    }

                    if (GameScript.Instance.isTimeEnable) {
                        string limtext = GameScript.Instance.GetTimeText();
                        // The limit text is shown only while GameScript reports a time change, and
                        // hidden otherwise.
                        if (GameScript.Instance.IsTimeChanged()) {
                            if (!timeLimmitText.gameObject.activeSelf) {
                                timeLimmitText.gameObject.SetActive(true);
                            }
                            timeLimmitText.text = limtext;
                        }
                        else {
                            if (timeLimmitText.gameObject.activeSelf) {
                                timeLimmitText.gameObject.SetActive(false);
                            }
                        }
                        timeText.text = limtext;
                        starImage.fillAmount = GameScript.Instance.GetStarValue();
                    }
                    ChangeButton();
                }
            }
            else {
                // Play resumes once neither end state holds, e.g. after continuing from the
                // continue menu.
                if (!GameScript.Instance.IsExit() && !GameScript.Instance.IsTimeOver()) {
                    playing = true;
                }
            }
        }
	}
    public GameObject backButton;			// 戻るボタン
    public GameObject leftButton;			// 左ボタン
    public GameObject rightButton;			// 右ボタン
    public GameObject backImage;			// 戻る画像
    public GameObject closeImage;			// 閉じる画像
    public Text timeText;               // 時間表示
    public Text timeLimmitText;         // リミット時間表示
    public Text hintNumText;            // ヒント数
    public Text timeNumText;            // 時間数
    public Image starImage;                    // スター再生値

    private bool playing = false;

    private int hintItemDisp = 0;
    private int timeItemDisp = 0;

    /// <summary>
    /// Last applied button states, so the objects are toggled only when GameScript's flags change.
    /// </summary>
    private bool backButtonEnable = true;
    private bool closeButtonImage = true;
    public void ChangeButton() {
        bool backFlag = GameScript.Instance.IsBackEnable();
        bool itemFlag = GameScript.Instance.isItemFocus;
        if (backButtonEnable != backFlag || itemFlag != closeButtonImage) {
            backButtonEnable = backFlag;
            closeButtonImage = itemFlag;
            // When back is possible the left and right buttons hide, and the back button shows a
            // close image during item focus or the back image otherwise.
            if (backButtonEnable) {
                leftButton.SetActive(false);
                rightButton.SetActive(false);
                backButton.SetActive(true);
                backImage.SetActive(!closeButtonImage);
                closeImage.SetActive(closeButtonImage);
            }
            else {
                leftButton.SetActive(true);
                rightButton.SetActive(true);
                backButton.SetActive(false);
            }
        }
    }

    public void OnPause() {
        if (!ViewControllerManager.IsEventSystemEnabled()) {
            return;
        }
        AudioScript.Play("Click");
        manager.PushViewController("Menu/PauseMenu");
    }
    public void OnTime() {
        // The click sound plays only when GameScript accepts the 30 added.
        if (GameScript.Instance.SetAddTime(30)) {
            AudioScript.Play("Click");
        }
    }
    public void OnHint() {
        AudioScript.Play("Click");
        // With no hints left the earn menu opens instead of using a hint.
        if (hintItemDisp > 0) {
            GameScript.Instance.OnHint();
        }
        else {
            manager.PushViewController("Menu/EarnMenu");
        }
    }
    public void OnBackButton() {
        GameScript.Instance.OnBack();
    }

    public void OnLeft() {
        GameScript.Instance.OnLeft();
    }
    public void OnRight() {
        GameScript.Instance.OnRight();
    }
    public void OnClick() {
        Debug.Log("OnClick:");
    }
    public void OnPointerClick(BaseEventData eventData) {
        Debug.Log("OnPointerClick:");
    }
    public void OnPointerDown(BaseEventData eventData) {
        Debug.Log("OnPointerDown:");
    }
    public void OnPointerUp(BaseEventData eventData) {
        Debug.Log("OnPointerUp:");
    }
    /// <summary>
    /// When GameScript has nothing to back out of, the pause menu opens; true is always returned,
    /// so the back request counts as handled.
    /// </summary>
    public override bool OnBack() {
        if (!GameScript.Instance.OnBack()) {
            OnPause();
        }
        return true;
    }
}
