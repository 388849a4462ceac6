using UnityEngine;
using UnityEngine.Events;

namespace Lannedex.UI
{
  /// <summary>
  /// Called with a tween's progress (TweenCallBack).
  /// </summary>
  public delegate void _tweenCallback(float par);

  /// <summary>
  /// Base of the tweens: plays while enabled. A run starts when the tween is enabled (or by
  /// GotoAndPlay): CaptureFrom is called on its first frame, then OnSetValue every frame with the
  /// eased progress, 0 while the start delay lasts, then 0 to 1 over duration. A Once run ends at 1,
  /// disables the tween and fires onFinished; a PingPongLoop run goes 0 to 1 to 0 for ever.
  /// </summary>
  public abstract class Tween : MonoBehaviour
  {
    public enum Easing
    {
      Linear,
      CubicInOut,
    }

    public enum Style
    {
      Once,
      PingPongLoop,
    }

    /// <summary>
    /// The name that TargetPlayLabel and TargetIsPlaying look for.
    /// </summary>
    [SerializeField]
    public string label = string.Empty;
    [SerializeField]
    public float duration = 1.0f;
    [SerializeField]
    public float startDelay = 0.0f;
    [SerializeField]
    public Easing easing = Easing.Linear;
    [SerializeField]
    public Style style = Style.Once;
    [SerializeField]
    public UnityEvent onFinished = new UnityEvent();

    // Seconds into the run, the start delay included.
    float time;
    // False until the run's first frame has called CaptureFrom.
    bool captured;

    protected virtual void OnEnable()
    {
      time = 0.0f;
      captured = false;
    }

    /// <summary>
    /// Starts a run at time seconds in (the start delay counts first), whether the tween was
    /// playing or not.
    /// </summary>
    public void GotoAndPlay(float time)
    {
      enabled = true;
      this.time = time;
      captured = false;
    }

    protected virtual void Update()
    {
      if (!captured)
      {
        captured = true;
        CaptureFrom();
      }
      else
      {
        time += Time.deltaTime;
      }

      float t = time - startDelay;
      if (t <= 0.0f)
      {
        OnSetValue(Ease(0.0f));
        return;
      }

      float par = duration > 0.0f ? t / duration : 1.0f;
      if (style == Style.PingPongLoop)
      {
        // 0 to 1 and back again in two durations.
        par = par % 2.0f;
        OnSetValue(Ease(par <= 1.0f ? par : 2.0f - par));
      }
      else if (par < 1.0f)
      {
        OnSetValue(Ease(par));
      }
      else
      {
        OnSetValue(Ease(1.0f));
        // Disabled before the event, so a listener may start the tween again.
        enabled = false;
        if (onFinished != null)
        {
          onFinished.Invoke();
        }
      }
    }

    float Ease(float par)
    {
      switch (easing)
      {
        case Easing.CubicInOut:
          if (par < 0.5f)
          {
            return 4.0f * par * par * par;
          }
          float f = 2.0f - 2.0f * par;
          return 1.0f - f * f * f * 0.5f;

        default:
          return par;
      }
    }

    /// <summary>
    /// Reads what the run starts from; called on the first frame of each run.
    /// </summary>
    protected virtual void CaptureFrom()
    {
    }

    /// <summary>
    /// Applies the eased progress, 0 at the start and 1 at the end.
    /// </summary>
    protected abstract void OnSetValue(float par);

    /// <summary>
    /// True while the tween runs: enabled on an active object.
    /// </summary>
    bool IsPlaying()
    {
      return enabled && gameObject.activeInHierarchy;
    }

    static Tween[] LabelTargets(GameObject target, bool children)
    {
      if (target == null)
      {
        return new Tween[0];
      }
      return children ? target.GetComponentsInChildren<Tween>() : target.GetComponents<Tween>();
    }

    /// <summary>
    /// Plays the tweens labelled label on target (and its active children when children is set).
    /// One that is playing already goes on unless restart is set, which starts it over.
    /// </summary>
    public static void TargetPlayLabel(GameObject target, string label, bool children = true, bool restart = false)
    {
      foreach (var tween in LabelTargets(target, children))
      {
        if (tween.label == label && (restart || !tween.IsPlaying()))
        {
          tween.GotoAndPlay(0.0f);
        }
      }
    }

    /// <summary>
    /// True while any tween labelled label on target (and its active children when children is set)
    /// is playing.
    /// </summary>
    public static bool TargetIsPlaying(GameObject target, string label, bool children = true)
    {
      foreach (var tween in LabelTargets(target, children))
      {
        if (tween.label == label && tween.IsPlaying())
        {
          return true;
        }
      }
      return false;
    }
  }
}
