/*
 * Drives a full-screen fade overlay for view transitions by playing labelled tweens on FadeScreen
 * and reporting progress to the base manager through GetFadeState. FadeIn and FadeOut show the
 * overlay, start the matching tween and set fadeState. Update then polls that tween each frame
 * before calling base.Update. A finished fade-in hides the overlay and returns to None, while a
 * finished fade-out leaves it shown and stays at FadeOut.
 */
using UnityEngine;

namespace Lannedex.UI
{
  /// <summary>
  /// フェード処理込みの簡単なビューコントローラーマネージャー
  /// </summary>
  [AddComponentMenu("Lannedex/UI/View Controller/Fade View Controller Manager")]
  public class FadeViewControllerManager : ViewControllerManager
  {
    public GameObject FadeScreen;

    private FadeState fadeState;

    void Start()
    {
      // The overlay starts hidden and is only enabled again by FadeIn or FadeOut.
      FadeScreen.SetActive(false);
    }
    
    protected override void FadeIn(ViewController hideView, ViewController.TransitionType hideTrans, ViewController dispView, ViewController.TransitionType dispTrans)
    {
      FadeScreen.SetActive(true);
      Tween.TargetPlayLabel(FadeScreen, "FadeIn");
      fadeState = FadeState.FadeInning;
    }

    protected override void FadeOut(ViewController hideView, ViewController.TransitionType hideTrans, ViewController dispView, ViewController.TransitionType dispTrans)
    {
      FadeScreen.SetActive(true);
      Tween.TargetPlayLabel(FadeScreen, "FadeOut");
      fadeState = FadeState.FadeOuting;
    }

    protected override FadeState GetFadeState()
    {
      return fadeState;
    }


    public override void Update()
    {
      switch (fadeState)
      {
        case FadeState.FadeInning:
          if (!Tween.TargetIsPlaying(FadeScreen, "FadeIn"))
          {
            // フェードイン完了、表示状態へ
            FadeScreen.SetActive(false);
            fadeState = FadeState.None;
          }
          break;

        case FadeState.FadeOuting:
          if (!Tween.TargetIsPlaying(FadeScreen, "FadeOut"))
          {
            // フェードアウト完了
            fadeState = FadeState.FadeOut;
          }
          break;
      }

      base.Update();
    }
  }
}
