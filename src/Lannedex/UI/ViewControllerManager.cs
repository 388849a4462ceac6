using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Lannedex.UI
{
  /// <summary>
  /// ビューコントローラーマネージャー
  /// A stack of screens (ViewController) loaded as prefabs from Resources and instantiated under
  /// this object. Push, swap and pop run as transitions: the event system is turned off, the
  /// screen fades out, the stack is switched, the screens run their transitions, the screen fades
  /// in and the event system is turned back on. Requests made meanwhile wait their turn.
  /// </summary>
  [AddComponentMenu("Lannedex/UI/View Controller/View Controller Manager")]
  public class ViewControllerManager : MonoBehaviour
  {
    /// <summary>
    /// The state of a subclass's fade. FadeOuting and FadeInning hold a transition; FadeOut is a
    /// finished fade-out (the screen is covered).
    /// </summary>
    public enum FadeState
    {
      None,
      FadeInning,
      FadeOuting,
      FadeOut,
    }

    /// <summary>
    /// The root manager (set by RootViewControllerManager).
    /// </summary>
    public static ViewControllerManager manager;

    private static List<ViewControllerManager> managers = new List<ViewControllerManager>();
    private static EventSystem disabledEventSystem;

    private enum Operation
    {
      Push,
      Swap,
      Pop,
    }

    private enum Phase
    {
      Idle,
      FadeOut,
      Transition,
      FadeIn,
    }

    private class Request
    {
      public Operation operation;
      public string path;
      public ViewController target;
    }

    private List<ViewController> stack = new List<ViewController>();
    private List<Request> requestQueue = new List<Request>();
    private Phase phase = Phase.Idle;
    private Request current;
    private ViewController hideView;
    private ViewController dispView;
    private ViewController.TransitionType hideTrans;
    private ViewController.TransitionType dispTrans;
    private List<ViewController> removedViews = new List<ViewController>();
    private List<ViewController> movingViews = new List<ViewController>();
    private List<ViewController.TransitionType> movingTypes = new List<ViewController.TransitionType>();

    /// <summary>
    /// The screens, bottom first.
    /// </summary>
    public List<ViewController> viewStack
    {
      get { return stack; }
    }

    /// <summary>
    /// The live manager registered under the name (its GameObject's name), the latest one when
    /// several share it.
    /// </summary>
    public static ViewControllerManager GetViewControllerManagerWithName(string name)
    {
      for (int i = managers.Count - 1; i >= 0; i--)
      {
        if (managers[i] != null && managers[i].gameObject.name == name)
        {
          return managers[i];
        }
      }
      return null;
    }

    /// <summary>
    /// False while any manager runs a transition.
    /// </summary>
    public static bool IsEventSystemEnabled()
    {
      foreach (ViewControllerManager m in managers)
      {
        if (m != null && m.phase != Phase.Idle)
        {
          return false;
        }
      }
      return true;
    }

    public virtual void Awake()
    {
      managers.RemoveAll(m => m == null);
      if (!managers.Contains(this))
      {
        managers.Add(this);
      }
    }

    public virtual void OnDestroy()
    {
      managers.Remove(this);
      if (phase != Phase.Idle)
      {
        phase = Phase.Idle;
        if (IsEventSystemEnabled())
        {
          SetEventSystem(true);
        }
      }
    }

    public virtual void Update()
    {
      viewStack.RemoveAll(vc => vc == null);
      Advance();
    }

    /// <summary>
    /// The top screen; with overlay false, the top screen that is not an overlay. Null when empty.
    /// </summary>
    public ViewController GetFocusViewController(bool overlay = true)
    {
      for (int i = viewStack.Count - 1; i >= 0; i--)
      {
        ViewController vc = viewStack[i];
        if (vc != null && (overlay || !vc.isOverlay))
        {
          return vc;
        }
      }
      return null;
    }

    public int GetStackCount()
    {
      int count = 0;
      foreach (ViewController vc in viewStack)
      {
        if (vc != null)
        {
          count++;
        }
      }
      return count;
    }

    /// <summary>
    /// The top-most manager among this one and the managers above it in the hierarchy.
    /// </summary>
    public ViewControllerManager GetRootManager()
    {
      ViewControllerManager root = this;
      ViewControllerManager up = GetParentManager();
      while (up != null)
      {
        root = up;
        up = up.GetParentManager();
      }
      return root;
    }

    private ViewControllerManager GetParentManager()
    {
      Transform t = transform.parent;
      while (t != null)
      {
        ViewControllerManager m = t.GetComponent<ViewControllerManager>();
        if (m != null)
        {
          return m;
        }
        t = t.parent;
      }
      return null;
    }

    /// <summary>
    /// The back key: the managers just below this one in the hierarchy (dialogs) are asked
    /// first, then the top screen. Returns true when it was handled.
    /// </summary>
    public virtual bool OnBack()
    {
      for (int i = managers.Count - 1; i >= 0; i--)
      {
        ViewControllerManager child = managers[i];
        if (child != null && child != this && child.gameObject.activeInHierarchy && child.GetParentManager() == this)
        {
          if (child.OnBack())
          {
            return true;
          }
        }
      }

      ViewController top = GetFocusViewController();
      return top != null && top.OnBack();
    }

    /// <summary>
    /// Pushes the screen at the Resources path on top of the stack.
    /// </summary>
    public void PushViewController(string path)
    {
      AddRequest(Operation.Push, path, null);
    }

    /// <summary>
    /// Pushes the screen at the Resources path on top of the stack, as a child of this manager.
    /// </summary>
    public void PushChildViewController(string path)
    {
      PushViewController(path);
    }

    /// <summary>
    /// Replaces the screen and every screen above it with the screen at the Resources path.
    /// </summary>
    public void SwapViewController(ViewController target, string path)
    {
      AddRequest(Operation.Swap, path, target);
    }

    /// <summary>
    /// Removes the screen and every screen above it.
    /// </summary>
    public void PopViewController(ViewController target)
    {
      AddRequest(Operation.Pop, null, target);
    }

    /// <summary>
    /// Takes the screens already placed under this manager onto the bottom of the stack, in
    /// sibling order, with no transition.
    /// </summary>
    public void InstantiateSetup()
    {
      ViewController oldTop = GetFocusViewController();
      List<ViewController> found = new List<ViewController>();
      foreach (Transform child in transform)
      {
        ViewController vc = child.GetComponent<ViewController>();
        if (vc != null && !viewStack.Contains(vc))
        {
          found.Add(vc);
        }
      }
      if (found.Count == 0)
      {
        return;
      }

      viewStack.InsertRange(0, found);
      foreach (ViewController vc in found)
      {
        vc.manager = this;
        vc.NotificationStackEntry();
      }
      ChangeFocus(oldTop);
      UpdateVisibility(true);
      UpdateVisibility(false);
    }

    protected virtual void FadeIn(ViewController hideView, ViewController.TransitionType hideTrans, ViewController dispView, ViewController.TransitionType dispTrans)
    {
    }

    protected virtual void FadeOut(ViewController hideView, ViewController.TransitionType hideTrans, ViewController dispView, ViewController.TransitionType dispTrans)
    {
    }

    protected virtual FadeState GetFadeState()
    {
      return FadeState.None;
    }

    private void AddRequest(Operation operation, string path, ViewController target)
    {
      Request request = new Request();
      request.operation = operation;
      request.path = path;
      request.target = target;
      requestQueue.Add(request);

      // Started at once when idle, so the event system is off from this moment.
      StartNext();
    }

    private void StartNext()
    {
      while (phase == Phase.Idle && requestQueue.Count > 0)
      {
        Request request = requestQueue[0];
        requestQueue.RemoveAt(0);
        Begin(request);
      }
    }

    private void Begin(Request request)
    {
      int index = request.operation == Operation.Push ? viewStack.Count : viewStack.IndexOf(request.target);
      if (index < 0)
      {
        // The screen has left the stack already.
        return;
      }

      current = request;
      hideView = GetFocusViewController();
      dispView = null;
      switch (request.operation)
      {
        case Operation.Push:
          hideTrans = ViewController.TransitionType.None;
          dispTrans = ViewController.TransitionType.Push;
          break;

        case Operation.Swap:
          hideTrans = ViewController.TransitionType.SwapOut;
          dispTrans = ViewController.TransitionType.SwapIn;
          break;

        default:
          hideTrans = ViewController.TransitionType.Pop;
          dispTrans = ViewController.TransitionType.None;
          dispView = index > 0 ? viewStack[index - 1] : null;
          break;
      }

      phase = Phase.FadeOut;
      SetEventSystem(false);
      FadeOut(hideView, hideTrans, dispView, dispTrans);
    }

    private void Advance()
    {
      while (true)
      {
        switch (phase)
        {
          case Phase.Idle:
            if (requestQueue.Count == 0)
            {
              return;
            }
            StartNext();
            break;

          case Phase.FadeOut:
            if (GetFadeState() == FadeState.FadeOuting)
            {
              return;
            }
            SwitchViews();
            phase = Phase.Transition;
            break;

          case Phase.Transition:
            if (!IsTransitionDone())
            {
              return;
            }
            foreach (ViewController vc in removedViews)
            {
              if (vc != null)
              {
                Destroy(vc.gameObject);
              }
            }
            removedViews.Clear();
            movingViews.Clear();
            movingTypes.Clear();
            UpdateVisibility(false);
            phase = Phase.FadeIn;
            FadeIn(hideView, hideTrans, dispView, dispTrans);
            break;

          case Phase.FadeIn:
            if (GetFadeState() == FadeState.FadeInning)
            {
              return;
            }
            phase = Phase.Idle;
            current = null;
            hideView = null;
            dispView = null;
            if (IsEventSystemEnabled())
            {
              SetEventSystem(true);
            }
            break;
        }
      }
    }

    /// <summary>
    /// Changes the stack for the current request, tells the screens, and starts their
    /// transitions.
    /// </summary>
    private void SwitchViews()
    {
      ViewController oldTop = GetFocusViewController();
      ViewController added = null;

      int index = current.operation == Operation.Push ? viewStack.Count : viewStack.IndexOf(current.target);
      if (index >= 0)
      {
        for (int i = viewStack.Count - 1; i >= index; i--)
        {
          removedViews.Add(viewStack[i]);
          viewStack.RemoveAt(i);
        }
        if (current.operation != Operation.Pop)
        {
          added = LoadView(current.path);
        }
      }

      ViewController newTop = GetFocusViewController();
      if (oldTop != newTop && oldTop != null)
      {
        oldTop.OnFocusChanged(false);
      }
      foreach (ViewController vc in removedViews)
      {
        if (vc != null)
        {
          vc.NotificationStackRemove();
        }
      }
      if (added != null)
      {
        added.NotificationStackEntry();
      }
      if (newTop != oldTop && newTop != null)
      {
        newTop.OnFocusChanged(true);
      }

      if (current.operation != Operation.Pop)
      {
        dispView = added;
      }
      else
      {
        dispView = newTop;
      }

      UpdateVisibility(true);

      foreach (ViewController vc in removedViews)
      {
        // A hidden screen has nothing to show; it is only destroyed.
        if (vc != null && vc.gameObject.activeInHierarchy)
        {
          movingViews.Add(vc);
          movingTypes.Add(hideTrans);
        }
      }
      if (added != null)
      {
        movingViews.Add(added);
        movingTypes.Add(dispTrans);
      }
      for (int i = 0; i < movingViews.Count; i++)
      {
        movingViews[i].TransitionStart(movingTypes[i]);
      }
    }

    private void ChangeFocus(ViewController oldTop)
    {
      ViewController newTop = GetFocusViewController();
      if (oldTop != newTop)
      {
        if (oldTop != null)
        {
          oldTop.OnFocusChanged(false);
        }
        if (newTop != null)
        {
          newTop.OnFocusChanged(true);
        }
      }
    }

    private ViewController LoadView(string path)
    {
      GameObject prefab = Resources.Load<GameObject>(path);
      if (prefab == null)
      {
        Debug.LogError("ViewControllerManager: no screen prefab at " + path);
        return null;
      }

      GameObject go = Instantiate(prefab, transform, false);
      ViewController vc = go.GetComponent<ViewController>();
      if (vc == null)
      {
        Debug.LogError("ViewControllerManager: no ViewController on " + path);
        Destroy(go);
        return null;
      }

      vc.manager = this;
      viewStack.Add(vc);
      return vc;
    }

    private bool IsTransitionDone()
    {
      bool done = true;
      for (int i = 0; i < movingViews.Count; i++)
      {
        if (movingViews[i] != null && !movingViews[i].TransitionUpdate(movingTypes[i]))
        {
          done = false;
        }
      }
      return done;
    }

    /// <summary>
    /// Screens are shown from the top down to the first one that is not an overlay; the rest are
    /// hidden. show true only shows, false only hides (after the transitions).
    /// </summary>
    private void UpdateVisibility(bool show)
    {
      bool covered = false;
      for (int i = viewStack.Count - 1; i >= 0; i--)
      {
        ViewController vc = viewStack[i];
        if (vc == null)
        {
          continue;
        }

        if (covered)
        {
          if (!show && vc.gameObject.activeSelf)
          {
            vc.gameObject.SetActive(false);
          }
        }
        else
        {
          if (show && !vc.gameObject.activeSelf)
          {
            vc.gameObject.SetActive(true);
          }
          if (!vc.isOverlay)
          {
            covered = true;
          }
        }
      }
    }

    private static void SetEventSystem(bool on)
    {
      if (!on)
      {
        if (disabledEventSystem == null && EventSystem.current != null && EventSystem.current.enabled)
        {
          disabledEventSystem = EventSystem.current;
          disabledEventSystem.enabled = false;
        }
      }
      else if (disabledEventSystem != null)
      {
        disabledEventSystem.enabled = true;
        disabledEventSystem = null;
      }
    }
  }
}
