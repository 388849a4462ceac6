using UnityEngine;

namespace Lannedex.UI
{
  /// <summary>
  /// One screen on a ViewControllerManager's stack. It is loaded as a prefab from Resources and
  /// instantiated under its manager; the manager tells it when it enters or leaves the stack and
  /// when it gains or loses the top.
  /// </summary>
  [AddComponentMenu("Lannedex/UI/View Controller/View Controller")]
  public class ViewController : MonoBehaviour
  {
    /// <summary>
    /// How a screen moves in a transition. Push: pushed on top. Pop: popped off. SwapIn: replaces
    /// screens. SwapOut: replaced. None: stays where it is (covered or uncovered).
    /// </summary>
    public enum TransitionType
    {
      None,
      Push,
      Pop,
      SwapIn,
      SwapOut,
    }

    /// <summary>
    /// An overlay (the pause menu) leaves the screen under it shown, and
    /// GetFocusViewController(false) passes over it.
    /// </summary>
    public bool isOverlay;

    /// <summary>
    /// The manager whose stack holds this screen.
    /// </summary>
    public ViewControllerManager manager { get; internal set; }

    /// <summary>
    /// Called when the screen has been put on the stack.
    /// </summary>
    public virtual void NotificationStackEntry()
    {
    }

    /// <summary>
    /// Called when the screen has been taken off the stack; it is destroyed after its transition.
    /// </summary>
    public virtual void NotificationStackRemove()
    {
    }

    /// <summary>
    /// Called with true when the screen becomes the top of the stack, with false when it stops
    /// being the top.
    /// </summary>
    public virtual void OnFocusChanged(bool setfocus)
    {
    }

    /// <summary>
    /// The back key. By default the screen pops itself, unless it is the last screen of a manager
    /// with no manager above it. Returns true when the back was handled.
    /// </summary>
    public virtual bool OnBack()
    {
      if (manager == null)
      {
        return false;
      }
      if (manager.GetStackCount() <= 1 && manager.GetRootManager() == manager)
      {
        return false;
      }

      PopViewController();
      return true;
    }

    /// <summary>
    /// Pushes the screen at the Resources path on top of the stack.
    /// </summary>
    public void PushViewController(string path)
    {
      if (manager != null)
      {
        manager.PushViewController(path);
      }
    }

    /// <summary>
    /// Replaces this screen and every screen above it with the screen at the Resources path.
    /// </summary>
    public void SwapViewController(string path)
    {
      if (manager != null)
      {
        manager.SwapViewController(this, path);
      }
    }

    /// <summary>
    /// Removes this screen and every screen above it.
    /// </summary>
    public void PopViewController()
    {
      if (manager != null)
      {
        manager.PopViewController(this);
      }
    }

    /// <summary>
    /// Starts this screen's part of a transition: the drawer menus in it are started.
    /// </summary>
    public virtual void TransitionStart(TransitionType type)
    {
      foreach (DrawerMenu drawer in GetComponentsInChildren<DrawerMenu>())
      {
        drawer.TransitionStart(type);
      }
    }

    /// <summary>
    /// True once this screen's part of a transition has ended.
    /// </summary>
    public virtual bool TransitionUpdate(TransitionType type)
    {
      bool done = true;
      foreach (DrawerMenu drawer in GetComponentsInChildren<DrawerMenu>())
      {
        if (!drawer.TransitionUpdate(type))
        {
          done = false;
        }
      }
      return done;
    }
  }
}
