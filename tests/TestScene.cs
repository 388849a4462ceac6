using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Lannedex.UI;
using Xunit;

// The host's scene for the game tests, and a player that taps its way through a room.
public static class TS
{
	public static MainScene scene;
	public static GameScript G { get { return scene.game; } }

	// A new scene on fresh progress (or on the progress kept in the given file), at the title.
	public static MainScene Start(Action<GameScript> setup = null, string prefs = null)
	{
		Frame.Reset();
		// A file named anew is read afresh.
		Environment.SetEnvironmentVariable("GAME_PREFS", Path.Combine(Path.GetTempPath(), "game-tests-prefs.json"));
		PlayerPrefs.DeleteAll();
		if (prefs != null) {
			Environment.SetEnvironmentVariable("GAME_PREFS", prefs);
		}
		Debug.logEnabled = false;
		scene = MainScene.Build(setup);
		Frame.Run(0.5f);
		return scene;
	}

	public static GameObject Find(string path)
	{
		var go = GameObject.Find(path);
		Assert.True(go != null, "not found: " + path);
		return go;
	}

	public static void Tap(string path, float wait = 0.4f) { Tap(Find(path), wait); }
	public static void Tap(GameObject go, float wait = 0.4f)
	{
		EventSystem.Tap(go);
		Frame.Run(wait);
	}
	public static void Key(KeyCode key, float wait = 0.4f)
	{
		Input.PressKey(key);
		Frame.Run(wait);
	}

	public static ViewController Top(bool overlay = true)
	{
		return ViewControllerManager.GetViewControllerManagerWithName("root").GetFocusViewController(overlay);
	}

	// Title -> level select -> loading -> game (level > 0), or title Start (level -1).
	public static void ToGame(int level)
	{
		if (level > 0) {
			Tap("Mission");
			Tap("SelectMenu(Clone)/Scroll/Viewport/Content/" + level);
		} else {
			Tap("TitleMenu(Clone)/Start");
		}
		Frame.Run(3);
		for (int i = 0; i < 40 && !Find("LoadingMenu(Clone)/Start").GetComponent<UnityEngine.UI.Button>().interactable; i++) {
			Frame.Run(0.5f);
		}
		Tap("LoadingMenu(Clone)/Start", 1);
		Assert.IsType<GamePlayViewController>(Top());
	}

	public static T[] Room<T>(bool all = false) { return scene.room.GetComponentsInChildren<T>(all); }
	public static GetableScript[] Carried() { return G.ItemFrameContent.GetComponentsInChildren<GetableScript>(); }
	public static GetableScript Carried(string name) { return Carried().FirstOrDefault(g => g.name == name); }

	// Back to the room view.
	public static void Home()
	{
		for (int i = 0; i < 8 && G.IsBackEnable(); i++) {
			Tap("GameMenu(Clone)/Back");
		}
	}

	// A tap as a finger gives it: while nothing takes it, back to the room view and turn right.
	public static void Reach(GameObject go, float wait = 0.4f)
	{
		for (int turns = 0; !EventSystem.Tap(go) && turns < 8; turns++) {
			Home();
			Tap("GameMenu(Clone)/Right", 0.5f);
		}
		Frame.Run(wait);
	}

	// Taps go until done() holds; a tap that changes nothing is followed by one back.
	public static bool TapUntil(GameObject go, Func<bool> done, int n = 8)
	{
		for (int i = 0; i < n && !done(); i++) {
			if (!go.activeInHierarchy) {
				Home();
				if (!go.activeInHierarchy) return done();
			}
			var focus = FocusableScript.GetCurrent();
			Reach(go);
			if (!done() && focus == FocusableScript.GetCurrent() && G.IsBackEnable()) {
				Tap("GameMenu(Clone)/Back");
			}
		}
		return done();
	}

	// Takes an item, opening the container it waits in first.
	public static bool Take(GetableScript g)
	{
		var owner = g.thing.owner;
		if (!g.gameObject.activeInHierarchy && owner != null) {
			TapUntil(owner.gameObject, owner.IsOpen);
		}
		TapUntil(g.gameObject, () => g.isGet);
		if (G.isItemFocus) {
			Tap("GameMenu(Clone)/Back");
		}
		return g.isGet;
	}

	static void Select(GetableScript item)
	{
		if (G.GetUseItem() != item) {
			Tap(item.transform.parent.gameObject);
		}
	}

	public static bool CanSolve(LockScript l)
	{
		return (l.Type != LockScript.LockType.KeyItem && l.Type != LockScript.LockType.Mark) || Carried(l.UnlockCode) != null;
	}

	// Solves a lock by taps: the key or the marks, or each code symbol cycled to its place.
	public static bool Unlock(LockScript l)
	{
		var kids = l.GetComponentsInChildren<Transform>(true);
		Func<string, GameObject> child = n => kids.FirstOrDefault(t => t.name == n)?.gameObject;
		if (l.Type == LockScript.LockType.KeyItem) {
			Select(Carried(l.UnlockCode));
			return TapUntil(l.gameObject, l.IsUnlock);
		}
		if (l.Type == LockScript.LockType.Mark) {
			for (int i = 0; child("_button" + i) != null; i++) {
				var b = child("_button" + i);
				if (b.GetComponentInChildren<GetableScript>() == null && Carried(l.UnlockCode) != null) {
					Select(Carried(l.UnlockCode));
					TapUntil(b, () => b.GetComponentInChildren<GetableScript>() != null);
				}
			}
			Frame.Run(1);
			return l.IsUnlock();
		}
		TapUntil(l.gameObject, () => FocusableScript.GetCurrent() == l.GetComponent<FocusableScript>());
		var slider = l.Type == LockScript.LockType.Slider;
		var submit = child("_buttonx");
		for (int i = 0; i < l.UnlockCode.Length; i++) {
			int presses = slider || l.Type == LockScript.LockType.Color ? l.UnlockCode[i] - '0' : l.CodeSet.IndexOf(l.UnlockCode[i]);
			if (presses == 0 && i == 0 && submit == null && l.UnlockCode.All(c => c == l.UnlockCode[0])) {
				presses = slider ? 5 : l.CodeSet.Length;
			}
			for (int p = 0; p < presses; p++) {
				Tap(child((slider ? "_frame" : "_button") + i), 0.1f);
			}
		}
		if (submit != null) {
			Tap(submit);
		}
		Frame.Run(1);
		return l.IsUnlock();
	}

	// A thing waits on an openable when it is (or is inside) one of its dependents or children.
	static bool Inside(ThingScript t, OpenableScript o)
	{
		for (var x = t; x != null; x = x.transform.parent != null ? x.transform.parent.GetComponentInParent<ThingScript>(true) : null) {
			if (x.owner == o || x.transform.parent == o.transform) return true;
		}
		return false;
	}

	static bool Pending(ThingScript t)
	{
		return (t.getable != null && !t.getable.isGet) || (t.locks != null && !t.locks.IsUnlock() && CanSolve(t.locks)) || t.name == "Exit";
	}

	// One move of a player who knows the codes: exit, take, unlock or open.
	public static bool Move(HashSet<OpenableScript> tried)
	{
		var exit = Room<ThingScript>().FirstOrDefault(t => t.name == "Exit");
		if (exit != null) {
			return TapUntil(exit.gameObject, G.IsExit);
		}
		var item = Room<GetableScript>().FirstOrDefault(g => !g.isGet);
		if (item != null) {
			return Take(item);
		}
		var l = Room<LockScript>().FirstOrDefault(x => !x.IsUnlock() && CanSolve(x));
		if (l != null) {
			return Unlock(l);
		}
		var all = Room<ThingScript>(true);
		var o = Room<OpenableScript>().FirstOrDefault(x => !x.IsOpen() && x.CanGroupOpen() && (!tried.Contains(x) || all.Any(t => Pending(t) && Inside(t, x))));
		if (o != null) {
			tried.Add(o);
			return TapUntil(o.gameObject, o.IsOpen);
		}
		return false;
	}

	// Plays the room to its exit.
	public static bool Solve(int moves = 200)
	{
		var tried = new HashSet<OpenableScript>();
		for (int i = 0, stuck = 0; i < moves && !G.IsExit() && stuck < 3; i++) {
			if (Move(tried)) {
				stuck = 0;
			} else {
				stuck++;
				Home();
			}
		}
		return G.IsExit();
	}
}
