/*
 * Drives the tween, binding, touch-particle, riddle, randomizer and resource classes through the
 * Frame harness, then checks how JsonPath looks up, defaults, converts, copies and merges values.
 * Frame.Run advances by a span of seconds and Frame.Step by one frame. Frame.exceptions is
 * expected to stay empty after those updates. Every test starts from a reset Frame. The "Engine"
 * collection stops xUnit from running these tests in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lannedex.UI;
using Lannedex.Util;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 18, 19, 21, 22, 24 through the first commit's classes, then JsonPath's rules.
[Collection("Engine")]
public class LogicTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so this reset runs before every test and frame
	/// state from one test does not carry into the next.
	/// </summary>
	public LogicTests() { Frame.Reset(); }

	[Fact]
	public void TweenWaitsItsDelayReachesToAndFiresOnFinished()
	{
		var go = new GameObject("T");
		var tw = go.AddComponent<TweenPosition>();
		tw.to = new Vector3(10, 0, 0);
		tw.duration = 0.5f;
		tw.startDelay = 0.2f;
		tw.easing = Tween.Easing.CubicInOut;
		int finished = 0;
		tw.onFinished.AddListener(() => finished++);
		// 0.15 s is still inside the 0.2 s startDelay, so the position has not moved yet.
		Frame.Run(0.15f);
		Assert.Equal(0f, go.transform.localPosition.x);
		// One more second covers the rest of the delay and the 0.5 s duration, so the tween lands
		// on to.x, fires onFinished once and turns itself off.
		Frame.Run(1f);
		Assert.Equal(10f, go.transform.localPosition.x, 3);
		Assert.Equal(1, finished);
		Assert.False(tw.enabled);
		// GotoAndPlay(0) restarts and re-enables the finished tween, and the count reaching 2
		// shows the listener stays attached.
		tw.GotoAndPlay(0);
		Frame.Run(1f);
		Assert.Equal(2, finished);
		// A reset tween under a turned parent brings the child back to its own start pose.
		var turned = new GameObject("Turned").transform;
		turned.localRotation = Quaternion.Euler(0, 90, 0);
		var child = new GameObject("Child").transform;
		child.SetParent(turned, false);
		child.localRotation = Quaternion.Euler(30, 0, 0);
		var reset = child.gameObject.AddComponent<TweenReset>();
		reset.target = TweenReset.Target.rotation;
		reset.duration = 0.2f;
		// Moving the child after the reset tween is added takes it away from its 30° start pose.
		// The check compares forward vectors within 0.01 rather than quaternions, because q and -q
		// are the same rotation.
		child.localRotation = Quaternion.Euler(0, 0, 45);
		Frame.Run(0.5f);
		Assert.True((Quaternion.Euler(30, 0, 0) * Vector3.forward - child.localRotation * Vector3.forward).magnitude < 0.01f);
		Assert.Empty(Frame.exceptions);
	}

	[Fact]
	public void PingPongLoopGoesToAndReturns()
	{
		var go = new GameObject("P");
		var tw = go.AddComponent<TweenScale>();
		tw.to = Vector3.one * 2;
		tw.duration = 0.5f;
		tw.style = Tween.Style.PingPongLoop;
		float max = 0;
		// The largest scale seen over these single frames must reach the to value of 2 to two
		// decimals, so ping-pong touches its far end.
		for (int i = 0; i < 16; i++) {
			Frame.Step();
			max = Math.Max(max, go.transform.localScale.x);
		}
		Assert.Equal(2f, max, 2);
		// Half a second later the scale is back near 1, and the looping style keeps the tween
		// enabled, unlike the once tween above.
		Frame.Run(0.5f);
		Assert.Equal(1f, go.transform.localScale.x, 2);
		Assert.True(tw.enabled);
	}

	[Fact]
	public void TargetPlayLabelAndIsPlayingFindTweensByLabel()
	{
		var root = new GameObject("Root");
		var child = new GameObject("Child");
		child.transform.SetParent(root.transform);
		var a = child.AddComponent<TweenEvent>();
		a.label = "In";
		a.duration = 0.2f;
		a.enabled = false;
		var b = child.AddComponent<TweenEvent>();
		b.label = "Out";
		b.enabled = false;
		// The tweens sit on the child, not on root.
		Assert.False(Tween.TargetIsPlaying(root, "In", true));
		// With the last argument false the child's tween stays off. With true it is started, and
		// TargetIsPlaying likewise reports it only when its last argument is true.
		Tween.TargetPlayLabel(root, "In", false);
		Assert.False(a.enabled);
		Tween.TargetPlayLabel(root, "In", true);
		Assert.True(Tween.TargetIsPlaying(root, "In", true));
		Assert.False(Tween.TargetIsPlaying(root, "In", false));
		// "Out" was never started, and a playing "In" does not count for another label.
		Assert.False(Tween.TargetIsPlaying(root, "Out", true));
		// The 0.2 s tween has ended within 0.5 s, so it no longer counts as playing.
		Frame.Run(0.5f);
		Assert.False(Tween.TargetIsPlaying(root, "In", true));
	}

	[Fact]
	public void TweenSerializerExportThenImportGivesTheSameTween()
	{
		var go = new GameObject("S");
		var pos = go.AddComponent<TweenPosition>();
		pos.from = new Vector3(1, 2, 3);
		pos.to = new Vector3(4, 5, 6);
		pos.easing = Tween.Easing.CubicInOut;
		pos.style = Tween.Style.PingPongLoop;
		pos.startDelay = 0.25f;
		pos.duration = 2;
		pos.enabled = false;
		var col = go.AddComponent<TweenColor>();
		col.from = new Color(1, 0, 0, 1);
		col.to = new Color(0, 0.5f, 1, 0.25f);
		var dst = new GameObject("D");
		foreach (var tween in new Tween[] { pos, col }) {
			// Each tween is exported to text and imported onto a separate object. Re-exporting the
			// import must give identical text, so every exported field survives the trip.
			string text = Json.Serialize(TweenSerializer.ExportTweenToJson(tween));
			var back = TweenSerializer.ImportTweenFromJson(dst, (Dictionary<string, object>)Json.Deserialize(text));
			Assert.IsType(tween.GetType(), back);
			Assert.Equal(text, Json.Serialize(TweenSerializer.ExportTweenToJson(back)));
		}
		Assert.Equal(col.to, dst.GetComponent<TweenColor>().to);
		Assert.False(dst.GetComponent<TweenPosition>().enabled);
	}

	[Fact]
	public void TweenDeserializeBuildsTweensFromAJsonList()
	{
		var go = new GameObject("D", typeof(RectTransform));
		// The list mixes two valid entries with an unknown tween name, an entry without "tween"
		// and a bare number. Only two components result, so those three are skipped without
		// throwing.
		var list = (List<object>)Json.Deserialize(@"[
			{""tween"":""scale"",""to"":[2,2,2],""label"":""Pop"",""duration"":0.5,""easing"":""CubicInOut"",""style"":""PingPongLoop""},
			{""tween"":""colorTo"",""to"":""#FF0000"",""play"":false},
			{""tween"":""unknown""}, {""label"":""no tween""}, 5]");
		TweenDeserialize.Deserialize(go, list);
		Assert.Equal(2, go.GetComponents<Tween>().Length);
		var scale = go.GetComponent<TweenScale>();
		Assert.Equal("Pop", scale.label);
		// The JSON gives no "from", and from comes out as Vector3.one.
		Assert.Equal(Vector3.one, scale.from);
		Assert.Equal(2f, scale.to.x);
		Assert.Equal(0.5f, scale.duration);
		Assert.Equal(Tween.Easing.CubicInOut, scale.easing);
		Assert.Equal(Tween.Style.PingPongLoop, scale.style);
		Assert.True(scale.enabled);
		var color = go.GetComponent<TweenColorTo>();
		// "#FF0000" reads as Color.red, and "play":false leaves this tween disabled, while the
		// scale entry with no "play" is enabled.
		Assert.Equal(Color.red, color.to);
		Assert.False(color.enabled);
	}

	[Fact]
	public void Binding3DPositionPutsAUiElementOverAWorldObject()
	{
		var cam = new GameObject("Cam").AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 0, -10);
		var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
		var marker = new GameObject("Marker", typeof(RectTransform));
		marker.transform.SetParent(canvas.transform, false);
		var target = new GameObject("Target").transform;
		var bind = marker.AddComponent<Binding3DPosition>();
		bind.TargetCamera = cam;
		bind.TargetObject = target;
		// After one step, the marker's position must equal the camera's screen point for each
		// target to one decimal, whether the target is at depth 0 or depth 5.
		foreach (var at in new[] { new Vector3(2, 1, 0), new Vector3(-3, -2, 5) }) {
			target.position = at;
			Frame.Step();
			var sp = cam.WorldToScreenPoint(at);
			Assert.Equal(sp.x, marker.transform.position.x, 1);
			Assert.Equal(sp.y, marker.transform.position.y, 1);
		}
		// In OneTime mode the marker still moves once after the switch, since it differs from
		// placed. After that it stays put when the target moves.
		bind.mode = Binding.Mode.OneTime;
		var placed = marker.transform.position;
		target.position = Vector3.zero;
		Frame.Step();
		Frame.Step();
		Assert.NotEqual(placed.x, marker.transform.position.x);
		placed = marker.transform.position;
		target.position = new Vector3(1, 1, 0);
		Frame.Step();
		Assert.Equal(placed, marker.transform.position);
	}

	[Fact]
	public void BindingLocalizationTextPicksTheSystemLanguagesText()
	{
		// The language is saved and restored in finally so later tests see the old value even if
		// an assert fails.
		var old = Application.systemLanguage;
		try {
			Application.systemLanguage = SystemLanguage.Japanese;
			var go = new GameObject("L", typeof(RectTransform));
			var text = go.AddComponent<Text>();
			text.text = "Hello";
			var bind = go.AddComponent<BindingLocalizationText>();
			// French comes first in the array, so getting the Japanese text shows the match is by
			// language, not by position.
			bind.localizationTexts = new[] {
				new BindingLocalizationText.ReplaceText { lang = SystemLanguage.French, text = "Bonjour" },
				new BindingLocalizationText.ReplaceText { lang = SystemLanguage.Japanese, text = "こんにちは" },
			};
			Frame.Step();
			Assert.Equal("こんにちは", text.text);
		} finally {
			Application.systemLanguage = old;
		}
	}

	[Fact]
	public void APressOnTouchParticleRingAddsParticlesToItsMesh()
	{
		var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
		var go = new GameObject("Ring", typeof(RectTransform), typeof(CanvasRenderer));
		go.transform.SetParent(canvas.transform, false);
		var rt = (RectTransform)go.transform;
		// Stretched anchors with a zero sizeDelta make the ring fill the canvas, so the press
		// point lies inside it.
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
		var ring = go.AddComponent<TouchParticleRing>();
		Frame.Step();
		Assert.Empty(ring.BuildMesh());
		Input.SetMouse(true, new Vector2(100, 200));
		Frame.Step();
		var mesh = ring.BuildMesh();
		Assert.Equal(12, mesh.Count); // two particles, one quad (two triangles) each
		// The first six vertices are the first particle's quad, and their average must sit on the
		// press point (100, 200).
		var centre = mesh.Take(6).Aggregate(Vector3.zero, (s, v) => s + v.position) / 6;
		Assert.Equal(100f, centre.x, 1);
		Assert.Equal(200f, centre.y, 1);
		Input.SetMouse(false, new Vector2(100, 200));
		// A second after release the particles have expired and the mesh is empty again.
		Frame.Run(1f);
		Assert.Empty(ring.BuildMesh());
		Assert.Empty(Frame.exceptions);
	}

	[Fact]
	public void GeneraterMathRiddlesAddUpToTheCodeInEachBranch()
	{
		var seen = new HashSet<int>();
		int n = 0;
		// Seeds are tried, up to 300, until all four riddle shapes have been seen. The counter n
		// gives every hint name generated across calls a distinct "V" name.
		for (int seed = 0; seed < 300 && seen.Count < 4; seed++) {
			var r = GeneraterMath.MakeMath(new Randomizer(seed), 4, 1f, () => "V" + n++);
			Assert.Equal(4, r[0].Length);
			// The plain shape returns only the code twice. Other shapes return the code, an
			// "expression=????" line and "name=value" hints.
			if (r.Length == 2) {
				Assert.Equal(r[0], r[1]);
				seen.Add(0);
				continue;
			}
			var hints = r.Skip(2).ToDictionary(h => h.Split('=')[0], h => int.Parse(h.Split('=')[1]));
			// An operand is a hint name or a literal. For {"0520","V3-80=????","V3=600"}, 600 - 80
			// = 520 equals int.Parse("0520").
			Func<string, int> val = s => hints.ContainsKey(s) ? hints[s] : int.Parse(s);
			var q = r[1].Split('=');
			Assert.Equal("????", q[1]);
			int sum;
			if (q[0].Contains('-')) {
				var p = q[0].Split('-');
				sum = val(p[0]) - val(p[1]);
				seen.Add(2);
			} else {
				var p = q[0].Split('+');
				sum = p.Sum(val);
				// A two-term sum is shape 1 and a longer sum is shape 3. Subtraction (shape 2)
				// splits into exactly two terms.
				seen.Add(p.Length == 2 ? 1 : 3);
			}
			Assert.Equal(int.Parse(r[0]), sum);
		}
		Assert.Equal(4, seen.Count);
	}

	[Fact]
	public void EachRandomizerStaysInRangeAndRepeatsForOneSeed()
	{
		// Two instances built from seed 7 are called in the same order, so their outputs must
		// match step for step. Range(3, 9) never returns 9, doubles stay in [-1.5, 2.5) and Value
		// stays in [0, 1).
		var makers = new Func<int, IRandomizer>[] { s => new Randomizer(s), s => new RandomizerXorshift(s), s => new RandomizerLinear(s) };
		foreach (var make in makers) {
			IRandomizer a = make(7), b = make(7);
			for (int i = 0; i < 300; i++) {
				int x = a.Range(3, 9);
				Assert.InRange(x, 3, 8);
				Assert.Equal(x, b.Range(3, 9));
				double d = a.Range(-1.5, 2.5);
				Assert.True(d >= -1.5 && d < 2.5);
				Assert.Equal(d, b.Range(-1.5, 2.5));
				double v = a.Value();
				Assert.True(v >= 0 && v < 1);
				Assert.Equal(v, b.Value());
			}
		}
	}

	[Fact]
	public void ResourceManagerLoadsReportsAndUnloads()
	{
		const string path = "Sounds/Click";
		Assert.False(ResourceManager.IsDone(path));
		ResourceManager.LoadImmediate(path);
		Assert.True(ResourceManager.IsDone(path));
		Assert.IsType<AudioClip>(ResourceManager.GetAsset(path));
		ResourceManager.Unload(path);
		// After Unload the path reads as not done again, and GetAsset throws KeyNotFoundException
		// instead of returning null.
		Assert.False(ResourceManager.IsDone(path));
		Assert.Throws<KeyNotFoundException>(() => ResourceManager.GetAsset(path));
	}

	[Fact]
	public void JsonPathReadsThePathsAndDefaultsItsCallersUse()
	{
		// A room as the generator leaves it: LockKeys holds "Room", then each lock's code and key uids.
		var raw = Json.Deserialize(@"{""Thing"":""Box"",""IsGem"":true,""SlotNum"":3,""Scale"":0.5,
			""Pos"":[1,2.5,3],""LockKeys"":[""Room"",{""keys"":[4,5]}]}");
		Assert.Equal("Box", raw.getString("Thing"));
		// A missing key gives null, or the default when one is passed. getBool gives false for a
		// missing key.
		Assert.Null(raw.getString("Event"));
		Assert.Equal(string.Empty, raw.getString("Event", string.Empty));
		Assert.True(raw.getBool("IsGem"));
		Assert.False(raw.getBool("Goal"));
		Assert.True(raw.getBool("play", true));
		// JSON numbers arrive as long, and getInt still reads 3.
		Assert.Equal(3, JsonPath.getInt(raw, "SlotNum", 0));
		Assert.Equal(-1, raw.getInt("Uid", -1));
		Assert.Equal(0.5f, raw.getFloat("Scale"));
		Assert.Equal(0.5f, raw.getFloat("Ambient", 0.5f));
		Assert.Equal(new Vector3(1, 2.5f, 3), raw.getVector3("Pos", Vector3.zero));
		// getVector2 takes the first two items of a three-item list.
		Assert.Equal(new Vector2(1, 2.5f), raw.getVector2("Pos", Vector2.zero));
		Assert.Equal(Vector3.one, raw.getVector3("RandRot", Vector3.one));
		// Dots walk the path: list index 1, then key "keys".
		Assert.Equal(new List<object> { 4L, 5L }, raw.getList("LockKeys.1.keys"));
		Assert.Equal(5, JsonPath.objectToInt(raw.getList("LockKeys.1.keys")[1], 0));
		// An index past the list's end gives null rather than throwing.
		Assert.Null(raw.getList("LockKeys.5.keys"));
		Assert.Null(raw.getList("Parts", null));
		Assert.Null(raw.getDictionary("ThingSets", null));
		// Values that code stores: int uids, float light levels.
		var stored = new Dictionary<string, object> { { "Uid", 7 }, { "Ambient", 0.25f } };
		// Values stored as int and float, not long and double, read back just the same.
		Assert.Equal(7, stored.getInt("Uid", -1));
		Assert.Equal(0.25f, stored.getFloat("Ambient", 0.5f));
		// A tween's colour goes out through objectToJson and comes back through objectToColor.
		var c = new Color(1, 0.5f, 0.1f, 0.75f);
		Assert.Equal(c, JsonPath.objectToColor(JsonPath.objectToJson(c)));
		// A thing of a class is a copy of the class's raw data with its own body merged over it.
		var src = Json.Deserialize("{\"G\":{\"Scale\":1,\"Se\":\"a\"},\"L\":[1]}");
		// copyObject copies deeply, so adding to the copy's list leaves the source list with one
		// item.
		var copy = (Dictionary<string, object>)JsonPath.copyObject(src);
		copy.getList("L").Add(2L);
		Assert.Single(src.getList("L"));
		// The merge is nested: G.Scale is replaced, G.Se is kept, New is added, and the source
		// keeps Scale 1.
		JsonPath.mergeDictionary(copy, (Dictionary<string, object>)Json.Deserialize("{\"G\":{\"Scale\":2},\"New\":true}"));
		Assert.Equal(2, copy.getInt("G.Scale"));
		Assert.Equal("a", copy.getString("G.Se"));
		Assert.True(copy.getBool("New"));
		Assert.Equal(1, src.getInt("G.Scale"));
	}
}
