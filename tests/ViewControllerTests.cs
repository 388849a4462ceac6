/*
 * Tests the view-controller managers: the stack of screens, transitions between them, and when
 * input is allowed. Scene builds a canvas, an event system and a root manager, and Recorder
 * screens placed under it become the starting stack. Screens are pushed, swapped and popped by
 * prefab path, and frames are run until the transition tweens finish. Recorder logs each manager
 * callback, so the order of entry, focus and remove notifications is asserted. Further tests cover
 * the fade, dialog and drawer managers.
 */
using System.Collections.Generic;
using Lannedex.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Jobs 15 and 20: the screen managers, through the first commit's managers and the menu prefabs.
[Collection("Engine")]
public class ViewControllerTests
{
	// A screen built in code that writes down what its manager tells it.
	public class Recorder : TweenViewController
	{
		/// <summary>
		/// Holds callbacks in the order they arrived, e.g. "entry" then "focus True" for a starting
		/// screen.
		/// </summary>
		public List<string> log = new List<string>();
		public override void NotificationStackEntry() { log.Add("entry"); }
		public override void NotificationStackRemove() { log.Add("remove"); }
		public override void OnFocusChanged(bool setfocus) { log.Add("focus " + setfocus); }
	}

	/// <summary>
	/// Zero anchors to one with zero sizeDelta stretch the object over its whole parent.
	/// </summary>
	static GameObject UI(string name, Transform parent)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		var rt = (RectTransform)go.transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
		return go;
	}

	// A canvas, an event system and the root manager; recorders are placed under root.
	static RootViewControllerManager Scene(params string[] recorders)
	{
		// Resets first so objects from an earlier test cannot leak into this scene. The Step at
		// the end lets the manager's start-up code collect the recorders.
		Frame.Reset();
		new GameObject("EventSystem").AddComponent<EventSystem>();
		var canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.AddComponent<Canvas>();
		var root = UI("root", canvas.transform).AddComponent<RootViewControllerManager>();
		// Recorders are created in argument order, and the last one ends up focused, as the drawer
		// test shows with "B".
		foreach (var r in recorders) UI(r, root.transform).AddComponent<Recorder>();
		Frame.Step();
		return root;
	}

	static T Top<T>(ViewControllerManager m) where T : ViewController
	{
		// The cast throws if the focused screen is another type, so it doubles as a type check.
		return (T)m.GetFocusViewController();
	}

	[Fact]
	public void PushSwapPopLeaveTheRightScreens()
	{
		var root = Scene("A");
		// The manager is found by its GameObject name and is also the static current manager.
		Assert.Same(root, ViewControllerManager.GetViewControllerManagerWithName("root"));
		Assert.Same(root, ViewControllerManager.manager);
		var a = Top<Recorder>(root);
		Assert.Equal(new[] { "entry", "focus True" }, a.log);

		a.PushViewController("Menu/ModeMenu");
		// Input turns off at the moment of the push and stays off until the tweens have run.
		Assert.False(ViewControllerManager.IsEventSystemEnabled());
		Frame.Step();
		Assert.IsType<ModeViewController>(root.GetFocusViewController());
		Assert.True(a.gameObject.activeSelf);     // hidden once the Push tweens have ended
		Assert.False(ViewControllerManager.IsEventSystemEnabled());
		Frame.Run(0.5f);
		Assert.True(ViewControllerManager.IsEventSystemEnabled());
		var mode = Top<ModeViewController>(root);
		Assert.Same(root, mode.manager);
		Assert.Same(root.transform, mode.transform.parent);
		Assert.Equal(2, root.GetStackCount());
		Assert.False(a.gameObject.activeSelf);
		// a's third entry is its loss of focus; it gets no "remove", because it stays on the
		// stack.
		Assert.Equal("focus False", a.log[2]);

		mode.SwapViewController("Menu/OverMenu");
		Frame.Run(0.5f);
		var over = Top<OverViewController>(root);
		// A destroyed Unity object compares equal to null, so this checks that the swapped-out
		// screen was destroyed.
		Assert.True(mode == null);
		Assert.Equal(new ViewController[] { a, over }, root.viewStack);

		over.PopViewController();
		Frame.Run(0.5f);
		Assert.True(over == null);
		Assert.True(a.gameObject.activeSelf);
		// Popping gives focus back to a without a new "entry".
		Assert.Equal(new[] { "entry", "focus True", "focus False", "focus True" }, a.log);

		// Swapping a lower screen replaces it and everything above it.
		a.PushViewController("Menu/ModeMenu");
		Frame.Run(0.5f);
		a.SwapViewController("Menu/OverMenu");
		Frame.Run(0.5f);
		Assert.Single(root.viewStack);
		Assert.IsType<OverViewController>(root.viewStack[0]);
		Assert.True(a == null);
		// The destroyed recorder's log is still readable, because it is an ordinary managed list.
		Assert.Equal("remove", a.log[a.log.Count - 1]);
		Assert.Empty(Frame.exceptions);
	}

	[Fact]
	public void AnOverlayLeavesTheScreenUnderItShown()
	{
		var root = Scene("A");
		var a = Top<Recorder>(root);
		root.PushViewController("Menu/EarnMenu");
		Frame.Run(0.5f);
		var earn = root.GetFocusViewController();
		Assert.True(earn.isOverlay);
		// Passing false skips the overlay and returns the screen beneath it.
		Assert.Same(a, root.GetFocusViewController(false));
		Assert.True(a.gameObject.activeSelf);

		// Popping the screen under the overlay takes the overlay with it.
		root.GetFocusViewController(false).PopViewController();
		Frame.Run(0.5f);
		Assert.Equal(0, root.GetStackCount());
		Assert.True(earn == null);
		// a gets "remove" but no second focus, because it leaves along with the overlay.
		Assert.Equal(new[] { "entry", "focus True", "focus False", "remove" }, a.log);
	}

	[Fact]
	public void FadeManagerTurnsEventsOffWhileItFades()
	{
		Frame.Reset();
		var es = new GameObject("EventSystem").AddComponent<EventSystem>();
		var go = new GameObject("fader", typeof(RectTransform));
		var fade = new GameObject("FadeScreen");
		foreach (var label in new[] { "FadeOut", "FadeIn" })
		{
			var t = fade.AddComponent<TweenScale>();
			t.label = label;
			t.duration = 0.3f;
			// Both tweens start disabled, and each lasts 0.3 s.
			t.enabled = false;
		}
		var m = go.AddComponent<FadeViewControllerManager>();
		m.FadeScreen = fade;
		Frame.Step();
		Assert.False(fade.activeSelf);

		m.PushViewController("Menu/ModeMenu");
		Assert.False(ViewControllerManager.IsEventSystemEnabled());
		Assert.False(es.enabled);
		Frame.Run(0.2f);
		Assert.True(fade.activeSelf);
		// At 0.2 s the 0.3 s fade-out is still running, so no screen has been pushed yet.
		Assert.Equal(0, m.GetStackCount());     // still fading out
		Frame.Run(0.2f);
		Assert.IsType<ModeViewController>(m.GetFocusViewController());
		Assert.False(ViewControllerManager.IsEventSystemEnabled());
		Frame.Run(1f);
		Assert.True(ViewControllerManager.IsEventSystemEnabled());
		Assert.True(es.enabled);
		// After both fades, input is back on and the fade screen is hidden again.
		Assert.False(fade.activeSelf);
	}

	[Fact]
	public void DialogFadesItsBackdropAndClosesOnATap()
	{
		var root = Scene("A");
		var d = UI("dialog", root.transform).AddComponent<SimpleDialogViewControllerManager>();
		d.fillImage = d.gameObject.AddComponent<Image>();
		Frame.Step();
		Assert.Same(d, SimpleDialogViewControllerManager.Instance);

		d.PushViewController("Menu/EarnMenu");
		Frame.Run(0.1f);
		Assert.True(d.fillImage.enabled);
		float half = d.fillImage.color.a;
		// Partway through the fade-in, the backdrop alpha is between 0 and its final 0.6.
		Assert.InRange(half, 0.01f, 0.59f);
		Frame.Run(0.5f);
		Assert.Equal(0.6f, d.fillImage.color.a, 3);

		Assert.True(EventSystem.Tap(d.gameObject));
		Frame.Run(0.5f);
		Assert.Equal(0, d.GetStackCount());
		Assert.False(d.fillImage.enabled);
		// The tap pops only the dialog's own screen; the root keeps A.
		Assert.Equal(1, root.GetStackCount());
		Assert.Empty(Frame.exceptions);
	}

	[Fact]
	public void DrawerReleasedUnderHalfPopsItsScreen()
	{
		var root = Scene("A", "B");
		var b = Top<Recorder>(root);
		Assert.Equal("B", b.name);
		var drawerObj = UI("Drawer", b.transform);
		var rt = (RectTransform)drawerObj.transform;
		// The drawer covers the left half of B; hidePosition of -360 is where it slides out to.
		rt.anchorMax = new Vector2(0.5f, 1f);
		var drawer = drawerObj.AddComponent<DrawerMenu>();
		drawer.BaseViewController = b;
		drawer.hidePosition = new Vector3(-360, 0, 0);
		Frame.Run(1f);
		Assert.Equal(0f, rt.anchoredPosition.x, 3);

		// A small drag springs back.
		EventSystem.Drag(drawerObj, new Vector2(-100, 0));
		Frame.Run(1f);
		// A 100-unit drag is released under half, so both screens remain.
		Assert.Equal(2, root.GetStackCount());

		EventSystem.Drag(drawerObj, new Vector2(-300, 0));
		Frame.Step();
		Assert.Single(root.viewStack);
		// After one frame the screen has already left the stack while the drawer keeps sliding
		// out; B is destroyed only later.
		Assert.True(rt.anchoredPosition.x < -200);   // slides out, then the screen goes
		Frame.Run(1f);
		Assert.True(b == null);
		Assert.Equal("A", root.GetFocusViewController().name);
		Assert.Empty(Frame.exceptions);
	}
}
