using UnityEngine;

namespace Lannedex.UI
{
  /// <summary>
  /// A screen whose transitions play its tweens labelled with the transition's name ("Push",
  /// "Pop", "SwapIn", "SwapOut"), on itself and its children, and wait for them to end.
  /// </summary>
  [AddComponentMenu("Lannedex/UI/View Controller/Tween View Controller")]
  public class TweenViewController : ViewController
  {
    public override void TransitionStart(TransitionType type)
    {
      base.TransitionStart(type);

      if (type != TransitionType.None)
      {
        Tween.TargetPlayLabel(gameObject, type.ToString(), true, true);
      }
    }

    public override bool TransitionUpdate(TransitionType type)
    {
      bool done = base.TransitionUpdate(type);

      if (type != TransitionType.None && Tween.TargetIsPlaying(gameObject, type.ToString(), true))
      {
        done = false;
      }
      return done;
    }
  }
}
