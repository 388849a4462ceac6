/*
 * Drives UI components through the engine frame loop. Each test builds GameObjects in code, adds
 * the component under test, and advances with Frame.Step. It then checks the resulting positions,
 * colours, meshes, camera settings or scales. Meshes are read straight from BuildMesh, so vertex
 * counts and vertex order are asserted exactly. Every test starts from a reset Frame, and most end
 * by asserting that no exception was recorded during the frames they ran.
 */
using System.Linq;
using Lannedex;
using Lannedex.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using YgomGame.Syetem;
using Xunit;

// Jobs 21, 22, 23 through the first commit's classes (the rest of 21 and 22 is in LogicTests).
[Collection("Engine")]
public class UiTests
{
	/// <summary>
	/// xUnit makes a new instance for every test, so this reset runs before each one and clears the
	/// scene left by the previous test.
	/// </summary>
	public UiTests() { Frame.Reset(); }

	/// <summary>
	/// Always adds a RectTransform ahead of the extra types. SetParent with false keeps local
	/// values rather than world position, and a null parent leaves the object at the scene root.
	/// </summary>
	static RectTransform Ui(string name, Transform parent, params System.Type[] t)
	{
		var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(t).ToArray());
		go.transform.SetParent(parent, false);
		return (RectTransform)go.transform;
	}

	static void Near(Vector3 want, Vector3 got)
	{
		// Compares by distance with a 0.01 tolerance, so rounding from the scale and rotation
		// maths does not fail the check.
		Assert.True((want - got).magnitude < 0.01f, "want " + want + " got " + got);
	}

	[Fact]
	public void Binding2DPositionTakesTheCanvasCameraAndBindingColorPaintsItsGraphic()
	{
		var cam = new GameObject("Cam").AddComponent<Camera>();
		var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = cam;
		var target = Ui("Target", canvas.transform);
		// This binding is given no camera, so after a frame it must pick up the target canvas's
		// worldCamera; "kept" is given one and must keep it.
		var free = new GameObject("B").AddComponent<Binding2DPosition>();
		free.TargetObject = target;
		var other = new GameObject("Other").AddComponent<Camera>();
		var kept = new GameObject("K").AddComponent<Binding2DPosition>();
		kept.TargetObject = target;
		kept.TargetCamera = other;
		Frame.Step();
		Assert.Same(cam, free.TargetCamera);
		Assert.Same(other, kept.TargetCamera);

		var asset = ScriptableObject.CreateInstance<BindingColorScriptableObject>();
		asset.color = new Color(1f, 0.5f, 0.25f, 1f);
		var go = new GameObject("Slot", typeof(RectTransform));
		// The object is inactive while BindingColor and its asset are added, so the colour is
		// expected to be applied when it is activated, not when the component is added.
		go.SetActive(false);
		var image = go.AddComponent<Image>();
		go.AddComponent<BindingColor>().color = asset;
		go.SetActive(true);
		Assert.Equal(asset.color, image.color);
		asset.color = Color.red;
		// A frame alone must not pick up the changed asset; the colour only follows after an
		// explicit RefreshColor.
		Frame.Step();
		Assert.NotEqual(Color.red, image.color);
		go.GetComponent<BindingColor>().RefreshColor();
		Assert.Equal(Color.red, image.color);
		Assert.Empty(Frame.exceptions);
	}

	[Fact]
	public void OutlineXAndForceRaycasterShapeAGraphicsMesh()
	{
		var img = Ui("Img", null, typeof(Image)).GetComponent<Image>();
		// The plain quad is the baseline: two triangles, 6 vertices.
		var quad = img.BuildMesh();
		var outline = img.gameObject.AddComponent<OutlineX>();
		outline.count = 4;
		outline.offset = 2;
		outline.effectDistance = new Vector2(1, -1);
		outline.effectColor = Color.red;
		var mesh = img.BuildMesh();
		// Four outline copies plus the original give 5 passes of 6 vertices.
		Assert.Equal(6 * 5, mesh.Count);
		// These are the copies spread offset 2 around effectDistance (1,-1): up (0,2), right
		// (2,0), down (0,-2) and left (-2,0).
		var ring = new[] { new Vector3(1, 1), new Vector3(3, -1), new Vector3(1, -3), new Vector3(-1, -1) };
		for (int i = 0; i < 30; i++) {
			int pass = i / 6;
			// For example, i = 13 is pass 2, quad vertex 1, shifted by (1,-3). The first four
			// passes are red copies, and the last pass is the untouched white original, drawn over
			// them.
			Near(quad[i % 6].position + (pass < 4 ? ring[pass] : Vector3.zero), mesh[i].position);
			Assert.Equal(pass < 4 ? Color.red : Color.white, (Color)mesh[i].color);
		}
		outline.enabled = false;
		// Disabling the effect must bring back the bare 6-vertex quad.
		Assert.Equal(6, img.BuildMesh().Count);

		var ray = Ui("Ray", null, typeof(ForceRaycaster)).GetComponent<ForceRaycaster>();
		// ForceRaycaster is expected to emit no vertices at all.
		Assert.Empty(ray.BuildMesh());
	}

	[Fact]
	public void TextVertexDecorationAndTextureUvOverrideMoveGlyphsAndUvs()
	{
		var text = Ui("T", null, typeof(Text)).GetComponent<Text>();
		text.text = "AB";
		text.fontSize = 20;
		var deco = text.gameObject.AddComponent<TextVertexDecoration>();
		deco.offsets = new[] { new Vector3(5, 0, 0) };
		// Only rotates has two entries; per the traces below, the one-entry offsets and scales
		// still reach glyph B.
		deco.rotates = new[] { Vector3.zero, new Vector3(0, 0, 90) };
		deco.scales = new[] { new Vector3(2, 2, 1) };
		var m = text.BuildMesh();
		// Two glyphs of 6 vertices each.
		Assert.Equal(12, m.Count);
		// Glyph A (-50..-40, 30..50) doubled about its centre, moved right 5.
		Near(new Vector3(-50, 60), m[0].position);
		// Centre (-45,40); doubling gives x -55..-35 and y 20..60, and the shift of 5 gives x
		// -50..-30. So vertex 0 is the top-left corner and vertex 2 the bottom-right.
		Near(new Vector3(-30, 20), m[2].position);
		// Glyph B (-40..-30, 30..50) doubled, turned a quarter left about its centre, moved right 5.
		Near(new Vector3(-50, 30), m[6].position);
		// Centre (-35,40); doubling gives half-sizes 10 and 20. A quarter turn maps an offset
		// (dx,dy) to (-dy,dx). Top-left (-10,20) becomes (-20,-10), which is (-55,30), plus 5 is
		// (-50,30). Bottom-right (10,-20) becomes (20,10), which is (-10,50).
		Near(new Vector3(-10, 50), m[8].position);

		var raw = Ui("R", null, typeof(RawImage)).GetComponent<RawImage>();
		// Sets U to run 0.25..0.75 before the override is added.
		raw.uvRect = new Rect(0.25f, 0, 0.5f, 1);
		var before = raw.BuildMesh();
		var uv = raw.gameObject.AddComponent<TextureUvOverride>();
		uv.u0 = 0.2f; uv.u1 = 0.6f; uv.v0 = 0.5f; uv.v1 = 1f;
		var after = raw.BuildMesh();
		for (int i = 0; i < 6; i++) {
			Assert.Equal(before[i].position, after[i].position);
			// Positions stay put, and corner UVs are replaced outright, ignoring uvRect. For
			// example, a vertex at u 0.25 becomes 0.2 and one at 0.75 becomes 0.6.
			Assert.Equal(before[i].uv0.x < 0.5f ? 0.2f : 0.6f, after[i].uv0.x, 4);
			Assert.Equal(before[i].uv0.y < 0.5f ? 0.5f : 1f, after[i].uv0.y, 4);
		}
	}

	[Fact]
	public void BannerCameraRectAndDragThresholdFollowTheScreen()
	{
		try {
			// At 480 dpi, 3 pixels make one dp: 1920 px is 640 dp.
			Screen.SetSize(1080, 1920, 480);
			var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
			canvas.scaleFactor = 2;
			var banner = Ui("Banner", canvas.transform).gameObject.AddComponent<AdMobSmartBannerSize>();
			var panel = Ui("Panel", canvas.transform).gameObject.AddComponent<AdMobSmartBannerSize>();
			panel.noBannerSize = true;
			var cam = new GameObject("Cam").AddComponent<Camera>();
			var view = Ui("View", canvas.transform);
			view.anchorMin = new Vector2(0.25f, 0.5f);
			view.anchorMax = new Vector2(0.75f, 1f);
			view.sizeDelta = Vector2.zero;
			var rtc = cam.gameObject.AddComponent<RectTransformCamera>();
			rtc.targetRectTransform = view;
			rtc.isHorizontalFOV = true;
			Frame.Step();
			// 1920 px at 480 dpi is 640 dp tall: a 50 dp = 150 px banner at the top, the panel below it.
			Near(new Vector3(540, 1845), RectTransformUtility.ScreenPositionOf(banner.gameObject));
			// The banner centre is 1920 − 150/2 = 1845. The panel takes the 1770 px left below it,
			// so its centre is 885. Both are centred at x 540.
			Near(new Vector3(540, 885), RectTransformUtility.ScreenPositionOf(panel.gameObject));
			// With zero sizeDelta the rect is just the anchors: x 0.25, y 0.5, and width and
			// height 0.5.
			Assert.Equal(new Rect(0.25f, 0.5f, 0.5f, 0.5f), cam.rect);
			// The view is 540 px wide and 960 px tall, so the expected value is 60 × 960 / 540 ≈
			// 106.67.
			Assert.Equal(60f * 960 / 540, cam.fieldOfView, 2);
			Screen.SetSize(100, 320, 0);
			Assert.Equal(32, AdMobSmartBannerSize.CalculateBannerHeight());
			Screen.SetSize(720, 2000, 320);
			// At 320 dpi, 2000 px is 1000 dp, and the expected 180 px is 90 dp at two pixels per
			// dp.
			Assert.Equal(180, AdMobSmartBannerSize.CalculateBannerHeight());

			var es = new GameObject("ES").AddComponent<EventSystem>();
			Screen.SetSize(1080, 1920, 480);
			es.gameObject.AddComponent<EventSystemDpiDragThreshold>();
			Assert.Equal(24, es.pixelDragThreshold);
			Frame.Step();
			Assert.Null(es.GetComponent<EventSystemDpiDragThreshold>());
			Screen.SetSize(1080, 1920, 0);
			es.gameObject.AddComponent<EventSystemDpiDragThreshold>();
			Assert.Equal(16, es.pixelDragThreshold);
			Assert.Empty(Frame.exceptions);
		} finally {
			// Screen is shared by every test, so the size is restored even when an assertion
			// throws.
			Screen.SetSize(720, 1280, 320);
		}
	}

	[Fact]
	public void DepthAdjusterForceScaleAndTriggerEventActAfterAFrame()
	{
		var cam = new GameObject("Cam").AddComponent<Camera>();
		var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = cam;
		var deep = Ui("Deep", canvas.transform);
		// Pushed 500 units away from the camera, the element would look smaller on screen unless
		// the adjuster scales it.
		deep.localPosition = new Vector3(0, 0, 500);
		var adj = deep.gameObject.AddComponent<RectTransformDepthAdjuster>();
		// Under an overlay canvas, which has no camera, it leaves the scale alone.
		var overlay = Ui("Flat", new GameObject("Overlay", typeof(RectTransform)).AddComponent<Canvas>().transform);
		var flat = overlay.gameObject.AddComponent<RectTransformDepthAdjuster>();
		var parent = new GameObject("P").transform;
		parent.localScale = new Vector3(2, 4, 0.5f);
		var child = new GameObject("C").transform;
		child.SetParent(parent, false);
		child.localScale = new Vector3(4, 4, 4);
		// Without ForceScale, lossy scale would be (8,16,2); forcing (3,3,3) needs a local scale
		// of (1.5,0.75,6).
		child.gameObject.AddComponent<ForceScale>().absoluteScale = new Vector3(3, 3, 3);
		Frame.Step();
		// Pushed back, the 100-unit element still spans 100 pixels.
		var c = new Vector3[4];
		deep.GetWorldCorners(c);
		// A new RectTransform is 100 units wide, so the check is that it still covers 100 screen
		// pixels.
		Assert.Equal(100f, cam.WorldToScreenPoint(c[2]).x - cam.WorldToScreenPoint(c[0]).x, 1);
		Assert.True(deep.localScale.x > 1.4f);
		Assert.False(adj.enabled);
		// Both adjusters switch themselves off after one frame, and the overlay one leaves its
		// scale at one.
		Assert.False(flat.enabled);
		Assert.Equal(Vector3.one, overlay.localScale);
		Near(new Vector3(3, 3, 3), child.lossyScale);

		// FocusableScript keeps static state, so it is cleared before the test and again in
		// finally.
		FocusableScript.Clear();
		try {
			var box = new BoxCollider[3];
			var thing = new ThingScript[4];
			for (int i = 0; i < 4; i++) {
				thing[i] = new GameObject("N" + i).AddComponent<ThingScript>();
				thing[i].raw = new System.Collections.Generic.Dictionary<string, object> { { "Thing", i < 2 ? "Wall" : "Box" } };
				thing[i].uid = -1;
				// N0 and N1 are walls; the boxes N2 and N3 hang under N0 and N1.
				if (i >= 2) thing[i].transform.SetParent(thing[i - 2].transform);
			}
			box[0] = cam.gameObject.AddComponent<BoxCollider>();
			box[0].isTrigger = true;
			cam.gameObject.AddComponent<TriggerEvent>();
			box[1] = thing[3].gameObject.AddComponent<BoxCollider>();
			box[2] = new GameObject("Plain").AddComponent<BoxCollider>();
			// Both colliders start 50 units away, so nothing touches the camera's trigger until
			// they are moved.
			box[1].transform.position = box[2].transform.position = new Vector3(50, 0, 0);
			var focus = thing[2].gameObject.AddComponent<FocusableScript>();
			focus.thing = thing[2];
			focus.transform.position = new Vector3(0, 0, 5);
			focus.FocusLength = 1;
			focus.SetFocus();
			Frame.Step();
			box[1].transform.position = cam.transform.position;
			Frame.Step();
			Assert.False(thing[3].gameObject.activeSelf); // on the other wall: hidden
			FocusableScript.SetCamera(cam.transform, 1f);
			// Focus is at z 5 with FocusLength 1, which gives the expected z of 6.
			Near(new Vector3(0, 0, 6), cam.transform.position);
			box[2].transform.position = cam.transform.position;
			Frame.Step();
			cam.transform.position = Vector3.zero;
			FocusableScript.SetCamera(cam.transform, 1f);
			// After the camera's trigger has met a collider with no ThingScript, SetCamera must
			// leave the camera at the origin and must not hide that collider's object.
			Assert.Equal(Vector3.zero, cam.transform.position); // blocked
			Assert.True(box[2].gameObject.activeSelf);
		} finally {
			FocusableScript.Clear();
		}
		Assert.Empty(Frame.exceptions);
	}
}
