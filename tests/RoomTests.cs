using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Dic = System.Collections.Generic.Dictionary<string, object>;

// Room generation (Generater2 over Data/masterJson) and room building (RoomScript over the prefabs).
[Collection("Engine")]
public class RoomTests
{
	static Dic Make(int level, int seed)
	{
		if (Generater2.GetThing("Room") == null) {
			Generater2.LoadMaster(Resources.Load<TextAsset>("Data/masterJson").text);
		}
		// Generation retries for ever on a failure, so each room gets a time limit.
		var task = Task.Run(() => Generater2.MakeRoomDictionary(level, seed));
		Assert.True(task.Wait(TimeSpan.FromSeconds(20)), "level " + level + " did not end");
		Assert.NotNull(task.Result);
		return task.Result;
	}

	static void Walk(Dic d, Dic parent, Dictionary<Dic, Dic> up)
	{
		up[d] = parent;
		foreach (var k in new[] { "Parts", "Entrys", "Locks" }) {
			if (d.ContainsKey(k)) {
				foreach (var c in (List<object>)d[k]) Walk((Dic)c, d, up);
			}
		}
	}

	static int Uid(object d) { return Convert.ToInt32(((Dic)d)["Uid"]); }

	// The uid of the lock on d: a lock thing in its Locks, or d itself when it is its own lock.
	static int LockAt(Dic d)
	{
		if (d.ContainsKey("Locks")) return Uid(((List<object>)d["Locks"])[0]);
		return d.ContainsKey("CodeType") ? Uid(d) : -1;
	}

	// Checks the room's LockKeys: the level's lock count, and a chain from the exit where each
	// lock closes the nearest locked ancestor of its target (the exit, then the previous lock's
	// first key), no key sits behind its own lock or an earlier one, and the last key is free.
	static List<Dic> CheckChain(Dic room, int level)
	{
		var up = new Dictionary<Dic, Dic>();
		Walk(room, null, up);
		var byUid = up.Keys.Where(d => d.ContainsKey("Uid")).ToDictionary(d => Uid(d));
		var uids = (List<object>)room["LockKeys"];
		Assert.All(Enumerable.Range(0, uids.Count), i => Assert.True(byUid.ContainsKey(i), "uid " + i + " not in the room"));
		var locks = Enumerable.Range(0, uids.Count).Where(i => uids[i] is Dic).ToList();
		int expect = level < 5 ? level + 1 : (int)(5.0 + (1 - Math.Pow(1 - level / 100.0, 4)) * 20);
		if (level > 0) Assert.Equal(expect, locks.Count);
		else Assert.InRange(locks.Count, 10, 14);
		Func<Dic, int> lockOf = d => { for (; d != null; d = up[d]) { if (LockAt(d) >= 0) return LockAt(d); } return -1; };
		var target = up.Keys.Single(d => d.ContainsKey("Goal"));
		Assert.Equal("Exit", target["Thing"]);
		foreach (int l in locks) {
			Assert.Equal(l, lockOf(target));
			var keys = (List<object>)((Dic)uids[l])["keys"];
			foreach (var k in keys) {
				for (var a = byUid[Convert.ToInt32(k)]; a != null; a = up[a]) {
					Assert.False(LockAt(a) >= 0 && LockAt(a) <= l, "key " + k + " is behind lock " + LockAt(a));
				}
			}
			target = byUid[Convert.ToInt32(keys[0])];
		}
		Assert.Equal(-1, lockOf(target));
		return locks.Select(i => byUid[i]).ToList();
	}

	[Fact]
	public void RoomsAtEachLevelEndWithTheirChainOfLocks()
	{
		foreach (int level in new[] { -1, 0, 1, 4, 5, 50, 100 }) {
			CheckChain(Make(level, level < 0 ? -1 : 1000 + level), level);
		}
	}

	[Fact]
	public void OneSeedGivesOneRoom()
	{
		string a = Lannedex.Util.JsonPath.objectToJson(Make(30, 4242));
		string b = Lannedex.Util.JsonPath.objectToJson(Make(30, 4242));
		Assert.Equal(a, b);
		Assert.NotEqual(a, Lannedex.Util.JsonPath.objectToJson(Make(30, 4243)));
	}

	// A thing that is its own lock (a Safe) always gets its code: at the outermost level no
	// further lock follows, so no mark is a primary key that only such a thing could hold.
	[Fact]
	public void SelfLockingThingsAlwaysHaveTheirCode()
	{
		// Level 1 with seed 9, 27 or 30 and level 2 with 19 or 24 left a Safe with no code.
		for (int level = 1; level <= 5; level++) {
			foreach (int seed in new[] { 9, 19, 24, 27, 30 }) {
				var up = new Dictionary<Dic, Dic>();
				Walk(Make(level, seed), null, up);
				foreach (var d in up.Keys.Where(d => d.ContainsKey("Thing") && Generater2.GetThing(d["Thing"].ToString()) != null)) {
					var info = Generater2.GetThing(d["Thing"].ToString());
					if (info.entrys != null && info.raw.ContainsKey("Unlocks")) {
						Assert.True(d.ContainsKey("UnlockCode"), d["Thing"] + " at level " + level + " has no code");
					}
				}
			}
		}
	}

	[Fact]
	public void EveryKindOfLockAppearsAcrossLevels()
	{
		var kinds = new HashSet<string>();
		for (int level = 1; level <= 40; level += 3) {
			foreach (var l in CheckChain(Make(level, level * 7), level)) {
				string type = l["CodeType"].ToString();
				kinds.Add(type.StartsWith("Mark") ? "Mark" : type);
				if (l.ContainsKey("Font")) kinds.Add("Pict");
				if (Generater2.GetThing(l["Thing"].ToString()).entrys != null) kinds.Add("Container");
			}
		}
		Assert.Superset(new HashSet<string> { "Number", "Code", "Pict", "Color", "Slider", "Mark", "Item", "Container" }, kinds);
	}

	[Fact]
	public void CreateRoomBuildsLocksWithTheirCodesShown()
	{
		Frame.Reset();
		var room = Make(100, 77);
		var host = new GameObject("GameScript");
		host.SetActive(false);
		GameScript.Instance = host.AddComponent<GameScript>();
		var uiddb = new RoomScript().CreateRoom(room);

		int count = ((List<object>)room["LockKeys"]).Count;
		Assert.Equal(Enumerable.Range(0, count), uiddb.Keys.OrderBy(k => k));
		Assert.All(uiddb, p => Assert.Equal(p.Key, p.Value.uid));
		var light = uiddb[0].transform.Find("Light").GetComponent<Light>();
		Assert.Equal(Convert.ToSingle(room["Intensity"]), light.intensity, 4);

		var locks = uiddb.Values.Where(t => t.locks != null).Select(t => t.locks).ToList();
		Assert.Equal(25, locks.Count);
		foreach (var ls in locks) {
			var kids = ls.GetComponentsInChildren<Transform>(true);
			Func<string, IEnumerable<Transform>> named = p => kids.Where(t => t.name.StartsWith(p));
			switch (ls.Type) {
			case LockScript.LockType.Number:
			case LockScript.LockType.Code:
				Assert.Equal(ls.UnlockCode.Length, named("_code").Count());
				Assert.All(named("_code"), t => Assert.Equal(ls.CodeSet.Substring(0, 1), t.GetComponent<Text>().text));
				break;
			case LockScript.LockType.Color:
				Assert.Equal(6, ls.CodeColor.Length);
				Assert.All(named("_code"), t => Assert.Equal(ls.CodeColor[0], t.GetComponent<Image>().color));
				break;
			case LockScript.LockType.Slider:
				Assert.All(named("_slider"), t => Assert.Equal(-0.03f, t.localPosition.y, 4));
				break;
			case LockScript.LockType.Mark:
				Assert.All(named("_button"), t => Assert.Equal(1, t.childCount));
				break;
			default:
				Assert.StartsWith("Key", ls.UnlockCode);
				break;
			}
		}
		Frame.Reset();
	}
}
