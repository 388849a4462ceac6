/*
 * Dialog manager that dims the screen behind its views and backs out on a click on the mask.
 * Update shows fillImage while the view stack is non-empty, then eases disp toward 0.2 while a
 * view has focus and toward 0 otherwise. It tints the mask with defaultFadeColor scaled by
 * disp/0.2.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
  /// <summary>
  /// ダイアログ用簡単ビューコントローラーマネージャー
  /// 表示中は、フルスクリーンタッチイベントに指定した色で表示しています。
  /// ダイアログ表示中にやりたい場合は、FullScreenTouchButtonでそちらで処理してくだされ
  /// </summary>
  [AddComponentMenu("Lannedex/UI/View Controller/Simple Dialog View Controller Manager")]
  public class SimpleDialogViewControllerManager : ViewControllerManager, UnityEngine.EventSystems.IPointerClickHandler
  {
    private const float FADESPEED = 0.2f;
    public static SimpleDialogViewControllerManager Instance;

    public UnityEngine.UI.Image fillImage;
    public Color defaultFadeColor = new Color(0f, 0f, 0f, 0.6f);
    
    float disp;

    bool touchMask = false;

    public override void Awake()
    {
      base.Awake();
      if (Instance == null)
      {
        Instance = this;
      }
    }

    public override void OnDestroy()
    {
      if (Instance == this)
      {
        Instance = null;
      }

      base.OnDestroy();
    }

    public override void Update()
    {
      base.Update();

      // This runs only when the stack switches between empty and non-empty, and the colour is
      // reset to clear so the dimming fades in from zero.
      if (touchMask != (viewStack.Count > 0))
      {
        touchMask = viewStack.Count > 0;
        fillImage.enabled = touchMask;
        fillImage.color = Color.clear;
      }

      float target = GetFocusViewController() != null
        ? FADESPEED : 0f;
      
      if (disp != target)
      {
        if (disp < target)
        {
          disp += Time.deltaTime;
          if (disp > target)
          {
            disp = target;
          }
        }
        else
        {
          disp -= Time.deltaTime;
          if (disp < target)
          {
            disp = target;
          }
        }

        // disp moves by Time.deltaTime, so a full fade takes 0.2 s. At disp 0.1 every channel,
        // alpha included, is halved, so the default alpha becomes 0.3.
        fillImage.color = defaultFadeColor * (disp / FADESPEED);
      }
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
      // When multi-touch is on and more than one finger is down, only pointer 0 triggers the back.
      if (!Input.multiTouchEnabled || Input.touchCount <= 1 || eventData.pointerId == 0)
      {
        if (IsEventSystemEnabled())
        {
          // マルチタッチ無効もしくはタッチ数が1以下もしくはポインターIDが０ならばバックする
          GetRootManager().OnBack();
        }
      }
    }

    /// <summary>
    /// With views on the stack this returns true whatever base.OnBack reports, so the back stops
    /// here; only an empty stack returns the base result.
    /// </summary>
    public override bool OnBack()
    {
      if (GetStackCount() > 0)
      {
        if (base.OnBack())
        {
          // ダイアログは0になったら閉じる
        }

        return true;
      }

      return base.OnBack();
    }
  }
}
