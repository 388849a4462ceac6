/*
 * Root manager that claims the static instance and ViewControllerManager.manager on Awake,
 * releases them on OnDestroy, and turns the Escape key into a back action.
 */
using UnityEngine;
using System;

namespace Lannedex.UI
{
  /// <summary>
  /// ルートビューコントローラーマネージャー
  /// </summary>
  [AddComponentMenu("Lannedex/UI/View Controller/Root View Controller Manager")]
  public class RootViewControllerManager : ViewControllerManager
  {
    public static RootViewControllerManager instance { get; private set; }

    public override void Awake()
    {
      base.Awake();

      // Only the first manager to wake claims both statics, and only that one clears them on
      // destroy.
      if (instance == null)
      {
        instance = this;
        ViewControllerManager.manager = this;
      }
    }
    public override void OnDestroy()
    {
      if (instance == this)
      {
        instance = null;
        ViewControllerManager.manager = null;
      }

      base.OnDestroy();
    }

    void Start()
    {
      InstantiateSetup();
    }

    public Action<ViewControllerManager> onBackEvent;

    public override void Update()
    {
      base.Update();

      // 入力受付
      if (IsEventSystemEnabled())
      {
        // A subscribed onBackEvent replaces the default OnBack call rather than running alongside
        // it.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
          // バック通知を送る
          if (onBackEvent != null)
          {
            onBackEvent(this);
          }
          else
          {
            OnBack();
          }
        }
      }
    }
  }
}
