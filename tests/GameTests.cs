/*
 * Plays the game end to end under xUnit. Each test starts the scene with a chosen room seed and
 * saved progress, drives it by frames, taps, drags and keys, and then asserts on the screen on
 * top, UI texts, camera pose, counters and PlayerPrefs. The tests share one engine and global
 * state (the static game object, PlayerPrefs, AdScript.calls, AudioSource.history), and the Engine
 * collection keeps xUnit from running them in parallel. The helpers look up level buttons, room
 * things and locks by name, and Play fixes the seed and the cleared levels so that each room is
 * the same on every run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;
using Lannedex.UI;
using Lannedex.Util;
using Xunit;
using Dic = System.Collections.Generic.Dictionary<string, object>;

// The game's jobs (JOBS.md 1-17, 25) played through the host's scene by frames, taps, drags and keys.
[Collection("Engine")]
public class GameTests
{
	static GameScript G { get { return TS.G; } }
	static Transform Cam { get { return Camera.main.transform; } }
	static string Text(string path) { return TS.Find(path).GetComponent<Text>().text; }
	/// <summary>
	/// Level buttons sit under the select menu's scroll content, named by their number from 1.
	/// Level(1) shows the first character of the "Clear" save, and Job02 expects 100 of them.
	/// </summary>
	static Transform Level(int n) { return TS.Find("SelectMenu(Clone)/Scroll/Viewport/Content").transform.Find(n.ToString()); }
	/// <summary>
	/// First throws when no thing of that name is in the room, so a wrong name fails the test at
	/// the lookup rather than later at a null.
	/// </summary>
	static ThingScript Thing(string name, bool all = false) { return TS.Room<ThingScript>(all).First(t => t.name == name); }
	/// <summary>
	/// Points within 0.01 units count as equal, which absorbs the float error of the sine and
	/// cosine camera placement checked in Rules_FocusTurning.
	/// </summary>
	static bool Near(Vector3 a, Vector3 b) { return (a - b).magnitude < 0.01f; }
	/// <summary>
	/// First throws when the room has no lock of that type.
	/// </summary>
	static LockScript Lock(LockScript.LockType type) { return TS.Room<LockScript>().First(l => l.Type == type); }

	static string Printed(Action a)
	{
		// Everything written to Console while the action runs is captured, and the tests look for
		// opened links in this text. The finally restores the previous writer even when the action
		// throws, so output after it is not swallowed.
		var old = Console.Out;
		var sw = new StringWriter();
		Console.SetOut(sw);
		try { a(); } finally { Console.SetOut(old); }
		return sw.ToString();
	}

	// Starts at the title with this room seed and the levels before `level` cleared.
	static void Play(int seed, int level)
	{
		// The "Clear" save gets one '1' per earlier level, each a clear without stars (Job12
		// stores a three-star clear as '4'), so Play(7, 3) writes "11". Math.Max keeps level 0 or
		// the no-level -1 from asking for a negative count, which would throw.
		TS.Start(g => { g.genRoomSeed = seed; PlayerPrefs.SetString("Clear", new string('1', Math.Max(0, level - 1))); });
		TS.ToGame(level);
	}

	/// <summary>
	/// The title shows a room whose camera moves each frame at a horizontal distance of 15, checked
	/// to one decimal. Mute switches AudioListener.volume between 0 and 1 and saves MuteOption, and
	/// a room at level -1 runs with no timer and with the dynamite hidden.
	/// </summary>
	[Fact]
	public void Job01_Title()
	{
		TS.Start();
		Assert.IsType<TitleViewController>(TS.Top());
		Assert.NotEmpty(TS.Room<ThingScript>());
		var p = Cam.position;
		Frame.Run(1);
		Assert.NotEqual(p, Cam.position);
		Assert.Equal(15, new Vector2(Cam.position.x, Cam.position.z).magnitude, 1);
		var urls = Printed(() => { TS.Tap("TitleMenu(Clone)/OtherGames"); TS.Tap("TitleMenu(Clone)/Rate"); });
		Assert.Contains(Config.moreGamesUrl, urls);
		Assert.Contains(Config.appUrl, urls);
		TS.Tap("Mute");
		Assert.Equal(0, AudioListener.volume);
		Assert.Equal("MuteOn", TS.Find("Mute").GetComponent<Image>().sprite.name);
		Assert.Equal(1, PlayerPrefs.GetInt("MuteOption"));
		TS.Tap("Mute");
		Assert.Equal(1, AudioListener.volume);
		TS.Tap("Mission");
		Assert.IsType<SelectViewController>(TS.Top());
		TS.Key(KeyCode.Escape);
		TS.ToGame(-1);
		Assert.False(G.isTimeEnable);
		Assert.Null(GameObject.Find("GameMenu(Clone)/Timer"));
		Assert.False(Thing("Dynamite", true).gameObject.activeSelf);
	}

	/// <summary>
	/// With "4211" saved, level 1 reads Gem3 and level 2 Gem1, so a stored digit d shows Gem(d-1).
	/// Level 5, the next to play, pulses and is tinted colorSet[2]. Level 6 is locked, so tapping
	/// it leaves the select screen on top.
	/// </summary>
	[Fact]
	public void Job02_LevelSelect()
	{
		TS.Start(g => PlayerPrefs.SetString("Clear", "4211"));
		TS.Tap("Mission");
		Assert.Equal(100, Level(1).parent.childCount);
		Assert.Equal("Gem3", Level(1).Find("Icon").GetComponent<Image>().sprite.name);
		Assert.Equal("Gem1", Level(2).Find("Icon").GetComponent<Image>().sprite.name);
		Assert.NotNull(Level(5).GetComponent<TweenScale>());
		Assert.Equal(G.colorSet[2].color, Level(5).GetComponent<Image>().color);
		Assert.False(Level(6).GetComponent<Button>().interactable);
		TS.Tap(Level(6).gameObject);
		Assert.IsType<SelectViewController>(TS.Top());
		TS.Tap(Level(5).gameObject);
		Assert.IsType<LoadingViewController>(TS.Top());
		Assert.Equal("LEVEL 5", Text("LoadingMenu(Clone)/Level"));
		// The mode screen: Play starts a room with no level, Mission opens the level select.
		TS.Key(KeyCode.Escape);
		TS.Top().PushViewController("Menu/ModeMenu");
		Frame.Run(0.5f);
		TS.Tap("ModeMenu(Clone)/Mission");
		Assert.IsType<SelectViewController>(TS.Top());
		TS.Key(KeyCode.Escape);
		TS.Tap("ModeMenu(Clone)/Play");
		Assert.IsType<LoadingViewController>(TS.Top());
		Assert.Equal(-1, G.gameLevel);
	}

	/// <summary>
	/// Loading fills the progress bar over frames. The loop stops once Start turns interactable and
	/// gives up after 300 frames, so a load that never ends fails the asserts instead of hanging;
	/// the bar must be seen strictly between 0 and 1 at least once.
	/// </summary>
	[Fact]
	public void Job03_Loading()
	{
		TS.Start(g => g.genRoomSeed = 3);
		TS.Tap("Mission");
		TS.Tap("SelectMenu(Clone)/Scroll/Viewport/Content/1");
		var bar = TS.Find("LoadingMenu(Clone)/Progress/Bar").GetComponent<Image>();
		var start = TS.Find("LoadingMenu(Clone)/Start").GetComponent<Button>();
		Assert.Equal("LEVEL 1", Text("LoadingMenu(Clone)/Level"));
		Assert.False(start.interactable);
		Assert.True(IMobileSdkAdsUnityPlugin.isRunning);
		var seen = new List<float>();
		for (int i = 0; i < 300 && !start.interactable; i++) {
			Frame.Step();
			seen.Add(bar.fillAmount);
		}
		Assert.Contains(seen, f => f > 0 && f < 1);
		Assert.Equal("READY!", Text("LoadingMenu(Clone)/Loading"));
		Assert.False(bar.transform.parent.gameObject.activeSelf);
		TS.Tap(start.gameObject, 1);
		Assert.IsType<GamePlayViewController>(TS.Top());
		// Back while loading aborts it.
		TS.Start(g => g.genRoomSeed = 3);
		TS.Tap("Mission");
		TS.Tap("SelectMenu(Clone)/Scroll/Viewport/Content/1", 1.5f);
		TS.Key(KeyCode.Escape, 1);
		Assert.IsType<SelectViewController>(TS.Top());
		Assert.Equal(1, G.UpdateRoomAsync());
		Assert.False(IMobileSdkAdsUnityPlugin.isRunning); // the ad SDK stops with the screen
	}

	/// <summary>
	/// Seed 7, level 1 must build things of every role (focus, openable, getable, lock) and take
	/// the light intensity and ambient colour from the room dictionary. The dynamite counts down
	/// from 299 s, shown as 04:59, and two seconds later as 04:57.
	/// </summary>
	[Fact]
	public void Job05_Building()
	{
		Play(7, 1);
		var things = TS.Room<ThingScript>(true);
		Assert.Contains(things, t => t.focus != null);
		Assert.Contains(things, t => t.openable != null);
		Assert.Contains(things, t => t.getable != null);
		Assert.Contains(things, t => t.locks != null);
		var painted = things.First(t => t.raw.ContainsKey("Color") && t.GetComponent<Renderer>() != null);
		// Material names need only start with the raw colour plus "Material", which allows any
		// suffix on a material copy; a raw Color of "Red" would match "RedMaterial".
		Assert.Contains(painted.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.materials), m => m.name.StartsWith(painted.raw["Color"] + "Material"));
		var text = things.First(t => t.raw.ContainsKey("String"));
		Assert.Equal(text.raw["String"], text.GetComponentInChildren<Text>(true).text);
		var room = Generater2.roomdic;
		Assert.Equal(JsonPath.getFloat(room, "Intensity", 0), Thing("Light", true).GetComponent<Light>().intensity, 3);
		Assert.Equal(JsonPath.getFloat(room, "Ambient", 0), RenderSettings.ambientSkyColor.r, 3);
		var dynamite = Thing("Dynamite").GetComponentInChildren<Text>();
		Assert.Equal("04:59", dynamite.text);
		Frame.Run(2);
		Assert.Equal("04:57", dynamite.text);
	}

	/// <summary>
	/// Each Left or Right tap turns the view 45 degrees, and a 400-pixel drag across the wall in
	/// view pans by the same step, checked to whole degrees.
	/// </summary>
	[Fact]
	public void Job06_LookingAround()
	{
		Play(7, 1);
		var f0 = Cam.forward;
		TS.Tap("GameMenu(Clone)/Right", 1);
		Assert.Equal(45, Vector3.Angle(f0, Cam.forward), 0);
		TS.Tap("GameMenu(Clone)/Left", 1);
		Assert.Equal(0, Vector3.Angle(f0, Cam.forward), 0);
		// A drag on the wall in view (on its padlock) pans.
		EventSystem.Drag(Thing("Padlock").gameObject, new Vector2(-400, 0));
		Frame.Run(1);
		Assert.Equal(45, Vector3.Angle(f0, Cam.forward), 0);
		// The camera flies to the key's root focusable. The test wants that focusable current, the
		// camera at least 0.5 units nearer than before, and the Left button gone while focused.
		var desk = Thing("Key1").GetRootFocusable();
		var far = (Cam.position - desk.transform.position).magnitude;
		TS.Reach(Thing("Key1").gameObject, 1);
		Assert.True(desk.IsCurrentFocusable());
		Assert.True((Cam.position - desk.transform.position).magnitude < far - 0.5f);
		TS.Find("GameMenu(Clone)/Back/BackImage");
		Assert.Null(GameObject.Find("GameMenu(Clone)/Left"));
		// A thing of another wall that the camera runs into is hidden, and shown again on back.
		var other = TS.Room<ThingScript>().First(t => t.focus != null && t.FindThingInParent("Wall") != desk.thing.FindThingInParent("Wall"));
		// Putting the other thing on the camera's position makes the camera run into it within one
		// frame.
		other.transform.position = Cam.position;
		Frame.Step();
		Assert.False(other.gameObject.activeSelf);
		TS.Tap("GameMenu(Clone)/Back", 1);
		Assert.Null(FocusableScript.GetCurrent());
		Assert.True(other.gameObject.activeSelf);
	}

	/// <summary>
	/// Two drawers that open as a group share a parent, and opening the second closes the first
	/// within half a second. The key lands in the first item slot, tinted colorSet[1]. A gem raises
	/// the hint count from 3 to 4, and the hourglass raises the time count to 4.
	/// </summary>
	[Fact]
	public void Job07_OpenAndTake()
	{
		Play(7, 1);
		var drawers = TS.Room<OpenableScript>().Where(o => o.name == "Drawer" && o.CanGroupOpen()).GroupBy(o => o.transform.parent).First(d => d.Count() > 1).ToArray();
		Assert.True(TS.TapUntil(drawers[0].gameObject, drawers[0].IsOpen));
		Assert.True(TS.TapUntil(drawers[1].gameObject, drawers[1].IsOpen));
		Frame.Run(0.5f);
		Assert.False(drawers[0].IsOpen());
		var key = Thing("Key1").getable;
		// An inactive copy of the key is made before the key is taken, so it sits where the key
		// was; the slot-filling loop below clones it.
		var spare = UnityEngine.Object.Instantiate(key.gameObject, key.transform.parent);
		spare.SetActive(false);
		TS.Home();
		Assert.True(TS.Take(key));
		Assert.Same(G.ItemFrameContent.GetChild(0), key.transform.parent);
		Assert.Equal(G.colorSet[1].color, key.transform.parent.GetComponent<Image>().color);
		// Gems fly to the hint counter, the hourglass to the time counter.
		var gem = Thing("Gem").getable;
		TS.TapUntil(gem.gameObject, () => gem.isGet);
		Assert.True(G.isItemFocus);
		TS.Tap("TouchScreen");
		Assert.Equal(4, G.hintItem);
		Assert.True(gem.gameObject == null);
		Assert.Equal("4", Text("GameMenu(Clone)/Hint/Num"));
		var glass = Thing("Hourglass").getable;
		Assert.True(TS.Take(glass));
		Assert.Equal(4, G.timeItem);
		// Either a destroyed hourglass or one parked at zero scale under G.timePos passes.
		Assert.True(glass == null || (glass.transform.IsChildOf(G.timePos) && glass.transform.localScale == Vector3.zero));
		// 24 slots: past 8 filled ones they scroll; a full set takes no more.
		var scroll = G.itemFrameScroll;
		Assert.False(scroll.enabled);
		// The key already fills one slot, so copies 1 to 23 fill the other 23 and copy 24 is
		// refused. At copy 8, nine slots are full and scrolling turns on; the content is then 9 ×
		// 80 = 720 wide, 80 per slot.
		for (int i = 1; i < 25; i++) {
			var copy = UnityEngine.Object.Instantiate(spare, spare.transform.parent);
			copy.name = "Key" + i + "x";
			var g = copy.GetComponent<GetableScript>();
			g.getable = key.getable;
			g.thing.raw = key.thing.raw;
			copy.SetActive(true);
			Assert.Equal(i < 24, g.DoGet());
			if (i == 8) {
				Assert.True(scroll.enabled && scroll.horizontalScrollbar.gameObject.activeSelf);
				Assert.Equal(9 * 80, G.ItemFrameContent.sizeDelta.x);
			}
		}
	}

	/// <summary>
	/// A first tap on a carried item's slot selects it, tinted colorSet[2]. A second tap lifts the
	/// item onto G.itemBase, where a drag on the touch screen turns it and Back returns it to its
	/// slot. The padlock whose code is Key1 uses up the key and opens its target, after which a tap
	/// on the padlock does nothing.
	/// </summary>
	[Fact]
	public void Job08_UseItems()
	{
		Play(15, 1);
		var key = TS.Room<GetableScript>(true).First(g => g.name == "Key1");
		Assert.True(TS.Take(key));
		var slot = key.transform.parent;
		TS.Tap(slot.gameObject);
		Assert.Equal(G.colorSet[2].color, slot.GetComponent<Image>().color);
		TS.Tap(slot.gameObject);
		Assert.Same(G.itemBase.transform, key.transform.parent);
		Assert.True(TS.Find("GameMenu(Clone)/Back/CloseImage").activeSelf);
		var turn = G.itemBase.transform.rotation;
		EventSystem.Drag(G.touchScreen.gameObject, new Vector2(300, 0));
		Assert.NotEqual(turn, G.itemBase.transform.rotation);
		TS.Tap("GameMenu(Clone)/Back");
		Assert.Same(slot, key.transform.parent);
		var padlock = TS.Room<LockScript>().First(l => l.UnlockCode == "Key1");
		Assert.True(TS.Unlock(padlock));
		// The variable still holds the object, so this passes only through UnityEngine.Object's ==
		// treating a destroyed object as null.
		Assert.True(key == null);
		Assert.True(padlock.target.IsOpen());
		Assert.False(EventSystem.Tap(padlock.gameObject));
		// Marks stack in one slot with a badge, then fill the mark lock's slots.
		var marks = TS.Room<GetableScript>(true).Where(g => g.name == "MarkStar0").ToArray();
		Assert.Equal(3, marks.Length);
		Assert.All(marks, m => Assert.True(TS.Take(m)));
		Assert.Single(TS.Carried().Select(g => g.transform.parent).Distinct());
		// All three marks share one slot whose badge reads "3". After the mark lock they sit in
		// its slots, whose names start with _button.
		Assert.Equal("3", marks[0].transform.parent.Find("Badge/Number").GetComponent<Text>().text);
		var markLock = TS.Room<LockScript>().First(l => l.Type == LockScript.LockType.Mark);
		Assert.True(TS.Unlock(markLock));
		Assert.Empty(TS.Carried());
		Assert.All(marks, m => Assert.StartsWith("_button", m.transform.parent.name));
	}

	// A thing that is its own lock keeps its colliders once open: the Safe opens again and gives its key.
	[Fact]
	public void Rules_SafeOpensAgain()
	{
		Play(35, 1);
		var safe = TS.Room<LockScript>().First(l => l.name == "Safe");
		Assert.True(TS.Unlock(safe));
		Assert.True(TS.TapUntil(safe.gameObject, () => FocusableScript.GetCurrent() == safe.GetComponent<FocusableScript>()));
		TS.Tap("GameMenu(Clone)/Back");
		Assert.False(safe.target.IsOpen());
		Assert.True(TS.Take(safe.GetComponentInChildren<GetableScript>(true)));
		Assert.NotNull(TS.Carried("Key0"));
	}

	/// <summary>
	/// For each of the four lock types, the first one still locked must open. For Number and Code
	/// locks, the texts named _code... spell the unlock code in child order; Color and Slider locks
	/// show no such text.
	/// </summary>
	[Fact]
	public void Job09_CodeLocks()
	{
		TS.Start(g => g.genRoomSeed = 7);
		TS.ToGame(-1);
		foreach (var type in new[] { LockScript.LockType.Number, LockScript.LockType.Code, LockScript.LockType.Color, LockScript.LockType.Slider }) {
			TS.Home();
			var l = TS.Room<LockScript>().First(x => x.Type == type && !x.IsUnlock());
			Assert.True(TS.Unlock(l), type.ToString());
			Assert.True(l.target.IsOpen());
			if (type != LockScript.LockType.Color && type != LockScript.LockType.Slider) {
				Assert.Equal(l.UnlockCode, string.Concat(l.GetComponentsInChildren<Text>(true).Where(t => t.name.StartsWith("_code")).Select(t => t.text)));
			}
		}
		// A Code lock whose code set is only digits is the picture lock, drawn in the yspicfont
		// font.
		var picture = TS.Room<LockScript>(true).First(l => l.Type == LockScript.LockType.Code && l.CodeSet.All(char.IsDigit));
		Assert.Equal("yspicfont", picture.GetComponentInChildren<Text>(true).font.name);
		TS.Home();
		Assert.True(TS.Unlock(picture));
	}

	/// <summary>
	/// Each hint costs one hint item and one star: 3 items become 2, then 1, then 0, while the star
	/// count goes 2, 1, 0. The first hint points at Key1. With none left, the counter shows a
	/// full-width plus, and a tap opens the earn menu above gameplay, which Escape closes.
	/// </summary>
	[Fact]
	public void Job10_Hints()
	{
		Play(7, 1);
		TS.Tap("GameMenu(Clone)/Hint");
		Assert.Equal(2, G.hintItem);
		Assert.Equal(2, G.GetStarCount());
		var marker = TS.scene.uiCanvas.GetComponentInChildren<HintTarget>();
		Assert.Equal("Key1", marker.TargetObject.name);
		TS.Tap("GameMenu(Clone)/Hint");
		Assert.Equal(1, G.GetStarCount());
		TS.Take(Thing("Key1").getable);
		TS.Unlock(Lock(LockScript.LockType.KeyItem));
		TS.Home();
		TS.Tap("GameMenu(Clone)/Hint");
		Assert.Equal(0, G.hintItem);
		Assert.Equal(0, G.GetStarCount());
		Frame.Run(0.5f);
		Assert.Equal("＋", Text("GameMenu(Clone)/Hint/Num"));
		TS.Home();
		TS.Tap("GameMenu(Clone)/Hint");
		Assert.Equal("EarnMenu(Clone)", TS.Top().name);
		Assert.IsType<GamePlayViewController>(TS.Top(false));
		TS.Key(KeyCode.Escape);
		Assert.IsType<GamePlayViewController>(TS.Top());
	}

	/// <summary>
	/// The timer starts at 299 s, and after 270 s the time-limit warning shows the same text as the
	/// timer. The hourglass adds time, checked as 28 to 30 s above the earlier reading. When time
	/// is over, the camera moves to within 2 units of the dynamite, and a second later the
	/// game-over screen is up.
	/// </summary>
	[Fact]
	public void Job11_Timer()
	{
		Play(7, 1);
		Assert.Equal(299, G.GetTime());
		Frame.Run(270);
		Assert.True(TS.Find("GameMenu(Clone)/TimeLimit").activeSelf);
		Assert.Equal(Text("GameMenu(Clone)/Timer"), Text("GameMenu(Clone)/TimeLimit"));
		int t = G.GetTime();
		TS.Tap("GameMenu(Clone)/Time", 1);
		Assert.Equal(2, G.timeItem);
		Assert.InRange(G.GetTime(), t + 28, t + 30);
		Assert.Null(GameObject.Find("GameMenu(Clone)/TimeLimit"));
		// The loop is capped at 3000 frames, so a timer that never runs out ends the loop and
		// fails the assertions that follow.
		for (int i = 0; i < 3000 && !G.IsTimeOver(); i++) {
			Frame.Step();
		}
		Frame.Step();
		Assert.True((Cam.position - Thing("Dynamite").transform.position).magnitude < 2);
		Frame.Run(1);
		Assert.IsType<OverViewController>(TS.Top());
	}

	/// <summary>
	/// Solving level 1 shows the result screen after 2 s with three stars, and the save becomes
	/// "4", one above the stars. Retry reloads level 1, and Next moves on to level 2.
	/// </summary>
	[Fact]
	public void Job12_Exit()
	{
		Play(7, 1);
		Assert.True(TS.Solve());
		Frame.Run(2);
		Assert.IsType<ResultViewController>(TS.Top());
		Assert.Equal("LEVEL 1 CLEARED", Text("ResultMenu(Clone)/Result"));
		Assert.Equal(G.GetElapsedTimeText(), Text("ResultMenu(Clone)/Time"));
		Assert.Equal(3, TS.Find("ResultMenu(Clone)/Stars").GetComponentsInChildren<Image>().Length);
		Assert.Equal("4", PlayerPrefs.GetString("Clear"));
		TS.Tap("ResultMenu(Clone)/Retry");
		Assert.Equal("LEVEL 1", Text("LoadingMenu(Clone)/Level"));
		Frame.Run(5);
		TS.Tap("LoadingMenu(Clone)/Start", 1);
		Assert.True(TS.Solve());
		Frame.Run(2);
		TS.Tap("ResultMenu(Clone)/Next");
		Assert.Equal(2, G.gameLevel);
		Assert.Equal("LEVEL 2", Text("LoadingMenu(Clone)/Level"));
	}

	/// <summary>
	/// Running 302 s outlasts the 299 s timer. The explosion sound is looked for only among sounds
	/// played after the count taken here, and AdScript.calls is cleared first so an interstitial
	/// from an earlier test cannot satisfy the check.
	/// </summary>
	[Fact]
	public void Job13_GameOver()
	{
		Play(7, 1);
		AdScript.calls.Clear();
		int heard = AudioSource.history.Count;
		Frame.Run(302);
		Assert.IsType<OverViewController>(TS.Top());
		Assert.Contains("SE_Explosion", AudioSource.history.Skip(heard));
		Assert.Contains("AdInterstitialShow", AdScript.calls);
		Assert.Contains(Config.moreGamesUrl, Printed(() => TS.Tap("OverMenu(Clone)/OtherGames")));
		TS.Tap("OverMenu(Clone)/Retry");
		Assert.IsType<LoadingViewController>(TS.Top());
		Assert.Equal(1, G.gameLevel);
	}

	/// <summary>
	/// While paused, GetTime stays fixed over 5 s, and the pause screen catches taps, so two taps
	/// on the key leave it untaken. Two seconds after Resume the time has dropped by more than a
	/// second; Restart goes to loading and Exit to the level select.
	/// </summary>
	[Fact]
	public void Job14_Pause()
	{
		Play(7, 1);
		var key = Thing("Key1").getable;
		TS.Reach(key.gameObject);
		TS.Tap("GameMenu(Clone)/Pause");
		Assert.IsType<PauseViewController>(TS.Top());
		Assert.True(TS.Find("GameMenu(Clone)").activeInHierarchy);
		int t = G.GetTime();
		Frame.Run(5);
		Assert.Equal(t, G.GetTime());
		// The pause screen lies over the room: a tap on the key under it takes nothing.
		TS.Tap(key.gameObject);
		TS.Tap(key.gameObject);
		Assert.False(key.isGet);
		TS.Tap("PauseMenu(Clone)/Resume");
		Frame.Run(2);
		Assert.True(G.GetTime() < t - 1);
		TS.Tap("GameMenu(Clone)/Pause");
		TS.Tap("PauseMenu(Clone)/Restart");
		Assert.IsType<LoadingViewController>(TS.Top());
		Frame.Run(5);
		TS.Tap("LoadingMenu(Clone)/Start", 1);
		TS.Tap("GameMenu(Clone)/Pause");
		TS.Tap("PauseMenu(Clone)/Exit");
		Assert.IsType<SelectViewController>(TS.Top());
	}

	/// <summary>
	/// Escape backs out one layer at a time: the focus, then the lifted item, then it opens pause,
	/// then it closes pause. From the level select it returns to the title, and on the title it
	/// does nothing.
	/// </summary>
	[Fact]
	public void Job15_BackKey()
	{
		Play(7, 1);
		var key = Thing("Key1").getable;
		TS.Reach(key.gameObject);
		Assert.NotNull(FocusableScript.GetCurrent());
		TS.Key(KeyCode.Escape);
		Assert.Null(FocusableScript.GetCurrent());
		TS.Take(key);
		TS.Home();
		TS.Tap(key.transform.parent.gameObject);
		TS.Tap(key.transform.parent.gameObject);
		Assert.True(G.isItemFocus);
		TS.Key(KeyCode.Escape);
		Assert.False(G.isItemFocus);
		TS.Key(KeyCode.Escape);
		Assert.IsType<PauseViewController>(TS.Top());
		TS.Key(KeyCode.Escape);
		Assert.IsType<GamePlayViewController>(TS.Top());
		TS.Tap("GameMenu(Clone)/Pause");
		TS.Tap("PauseMenu(Clone)/Exit");
		TS.Key(KeyCode.Escape);
		Assert.IsType<TitleViewController>(TS.Top());
		TS.Key(KeyCode.Escape);
		Assert.IsType<TitleViewController>(TS.Top());
	}

	/// <summary>
	/// Progress goes to a prefs file in the temp folder, deleted first (File.Delete does not throw
	/// when the file is missing) so an earlier run cannot leak in. Volume is forced back to 1
	/// before the restart, so reading 0 afterwards shows the mute came from the file; level 2 is
	/// then open and level 3 still locked.
	/// </summary>
	[Fact]
	public void Job16_SavedProgress()
	{
		var prefs = Path.Combine(Path.GetTempPath(), "game-tests-saved.json");
		File.Delete(prefs);
		TS.Start(g => g.genRoomSeed = 7, prefs);
		TS.Tap("Mute");
		TS.ToGame(1);
		Assert.True(TS.Solve());
		Frame.Run(2);
		AudioListener.volume = 1;
		TS.Start(null, prefs);
		Assert.Equal(0, AudioListener.volume);
		Assert.Equal("MuteOn", TS.Find("Mute").GetComponent<Image>().sprite.name);
		TS.Tap("Mission");
		Assert.Equal("Gem3", Level(1).Find("Icon").GetComponent<Image>().sprite.name);
		Assert.True(Level(2).GetComponent<Button>().interactable);
		Assert.False(Level(3).GetComponent<Button>().interactable);
		File.Delete(prefs);
	}

	/// <summary>
	/// With debugBoot the game starts straight in gameplay at the given level and seed. Level 3
	/// with seed 5 gives a room whose LockKeys list holds four dictionaries and a timer of 311 s,
	/// and with debugThing set to ColorCard the room contains a ColorCard.
	/// </summary>
	[Fact]
	public void Job17_SceneSwitches()
	{
		TS.Start(g => { g.debugBoot = true; g.gameLevel = 3; g.genRoomSeed = 5; });
		Assert.IsType<GamePlayViewController>(TS.Top());
		Assert.Equal(4, ((List<object>)TS.Room<ThingScript>(true)[0].raw["LockKeys"]).Count(k => k is Dic));
		Assert.Equal(311, G.GetTime());
		TS.Start(g => { g.debugBoot = true; g.gameLevel = 2; g.debugThing = "ColorCard"; });
		Assert.Contains(TS.Room<ThingScript>(true), t => t.name == "ColorCard");
		// A saved room is loaded as it was.
		var room = Generater2.MakeRoomDictionary(2, 11);
		// The room file is written under the output folder's Assets/Resources, the first place
		// Resources.Root checks, and is named to loadRoomPath without its .json extension. The
		// finally removes the whole TestRooms folder.
		var dir = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "TestRooms");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "room.json"), JsonPath.objectToJson(room));
		try {
			TS.Start(g => { g.debugBoot = true; g.gameLevel = 2; g.loadRoomPath = "TestRooms/room"; });
			Assert.Equal(JsonPath.objectToJson(room), JsonPath.objectToJson(TS.Room<ThingScript>(true)[0].raw));
		} finally {
			Directory.Delete(dir, true);
		}
	}

	/// <summary>
	/// Ad calls are recorded in AdScript.calls: entering play shows the banner, and a cleared level
	/// the interstitial. The finally turns the rewarded-video flag off again so later tests get no
	/// continue offer.
	/// </summary>
	[Fact]
	public void Job25_Ads()
	{
		AdScript.calls.Clear();
		Play(7, 1);
		Assert.Contains("ShowAdBanner:True", AdScript.calls);
		Assert.True(TS.Solve());
		Frame.Run(2);
		Assert.Contains("AdInterstitialShow", AdScript.calls);
		// The loading screen's ad slot opens the other games when no native ad came.
		TS.Tap("ResultMenu(Clone)/Retry");
		Assert.True(TS.Find("LoadingMenu(Clone)/Ad/PR").activeSelf);
		Assert.Contains(Config.moreGamesUrl, Printed(() => TS.Tap("LoadingMenu(Clone)/Ad")));
		// The continue offer only when a rewarded video is ready.
		Advertisement.SetReadyForTest(true);
		try {
			Frame.Run(5);
			TS.Tap("LoadingMenu(Clone)/Start", 1);
			Frame.Run(302);
			Assert.Equal("ContinueMenu(Clone)", TS.Top().name);
			Assert.IsType<GamePlayViewController>(TS.Top(false));
			TS.Key(KeyCode.Escape);
			Assert.IsType<GamePlayViewController>(TS.Top());
		} finally {
			Advertisement.SetReadyForTest(false);
		}
	}

	// The README's command file, through the host's own command runner.
	[Fact]
	public void Host_Example()
	{
		// The loop walks up from the test output folder until host/example.txt is found, skips
		// blank and # lines, and runs each line on the live scene. No printed line may start with
		// "! ", and the added leading newline lets the very first line be checked too.
		var scene = TS.Start(g => g.genRoomSeed = 7);
		var dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "host", "example.txt"))) {
			dir = Path.GetDirectoryName(dir.TrimEnd('/'));
		}
		var lines = File.ReadAllLines(Path.Combine(dir, "host", "example.txt")).Where(l => l.Trim() != "" && !l.StartsWith("#"));
		var printed = string.Concat(lines.Select(l => Program.Run(scene, l)));
		Assert.DoesNotContain("\n! ", "\n" + printed);
		Assert.Contains("Padlock lock=KeyItem unlocked", printed);
	}

	// The rules the jobs rest on.
	[Fact]
	public void Rules_StarsAndProgress()
	{
		TS.Start();
		Assert.Equal(0, G.GetLevelStars(0));
		Assert.Equal(-1, G.GetLevelStars(1));
		G.SetLevelStars(2, 1);
		Assert.Equal("002", PlayerPrefs.GetString("Clear"));
		Assert.Equal(3, G.GetLastClearLevel());
		Assert.Equal(2, G.GetLevelStars(2));
		Assert.Equal(0, G.GetLevelStars(3));
		Assert.Equal(-1, G.GetLevelStars(4));
		G.SetLevelStars(2, 0);
		Assert.Equal(2, G.GetLevelStars(2));
		G.SetLevelStars(2, 3);
		Assert.Equal("004", PlayerPrefs.GetString("Clear"));
		TS.ToGame(1);
		Assert.Equal(1, G.GetStarValue());
		Frame.Run(120);
		Assert.Equal((180f / 60 - 1) / 3, G.GetStarValue(), 1);
	}

	/// <summary>
	/// The two drawers in Group 1 open and close together while the ungrouped third stays shut.
	/// Once one of the pair has a lock, neither can open as a group, yet the ungrouped drawer still
	/// can.
	/// </summary>
	[Fact]
	public void Rules_GroupOpening()
	{
		TS.Start();
		var parts = new List<object> { new Dic { { "Thing", "Drawer" }, { "Group", 1L } }, new Dic { { "Thing", "Drawer" }, { "Group", 1L } }, new Dic { { "Thing", "Drawer" } } };
		var built = new RoomScript().CreateRoom(new Dic { { "Thing", "Cabinet" }, { "Uid", 0L }, { "Parts", parts } });
		var drawers = built[0].GetComponentsInChildren<OpenableScript>();
		Frame.Step();
		Assert.True(drawers[0].GroupOpen(true));
		Frame.Run(1);
		Assert.True(drawers[0].IsOpen() && drawers[1].IsOpen());
		Assert.False(drawers[2].IsOpen());
		Assert.True(drawers[1].GroupOpen(false));
		Frame.Run(1);
		Assert.False(drawers[0].IsOpen() || drawers[1].IsOpen());
		var lck = drawers[1].gameObject.AddComponent<LockScript>();
		drawers[1].AddLock(lck);
		Assert.False(drawers[0].CanGroupOpen());
		Assert.False(drawers[0].GroupOpen(true));
		Assert.True(drawers[2].CanGroupOpen());
	}

	/// <summary>
	/// After Left, the camera sits at radius 2 and height 1.8, at (2 sin 45°, 1.8, 2 cos 45°) ≈
	/// (1.41, 1.8, 1.41). A pan of 0.6 followed by PanToDir settles on the next 45-degree
	/// direction, (2, 1.8, 0), while a pan of -0.4 settles back on that same one.
	/// </summary>
	[Fact]
	public void Rules_FocusTurning()
	{
		Play(7, 1);
		FocusableScript.Left();
		FocusableScript.SetCamera(Cam, 1);
		Assert.True(Near(new Vector3(Mathf.Sin(Mathf.PI / 4) * 2, 1.8f, Mathf.Cos(Mathf.PI / 4) * 2), Cam.position));
		FocusableScript.Pan(0.6f);
		FocusableScript.PanToDir();
		FocusableScript.SetCamera(Cam, 1);
		Assert.True(Near(new Vector3(2, 1.8f, 0), Cam.position));
		FocusableScript.Pan(-0.4f);
		FocusableScript.PanToDir();
		FocusableScript.SetCamera(Cam, 1);
		Assert.True(Near(new Vector3(2, 1.8f, 0), Cam.position));
		// With a focus, left and right go round the focusable things beside it.
		var wall = Thing("Wall").transform;
		// Only focusables that are direct children of the wall take part, so Left and Right swap
		// between beside[0] and beside[1], and Back clears the focus.
		var beside = wall.GetComponentsInChildren<FocusableScript>().Where(f => f.transform.parent == wall).ToArray();
		beside[0].SetFocus();
		FocusableScript.Left();
		Assert.Same(beside[1], FocusableScript.GetCurrent());
		FocusableScript.Right();
		Assert.Same(beside[0], FocusableScript.GetCurrent());
		Assert.True(FocusableScript.Back());
		Assert.Null(FocusableScript.GetCurrent());
	}
}
