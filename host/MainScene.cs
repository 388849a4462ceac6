/*
 * Builds the main scene's object tree in code. It makes a world camera with a trigger body, a UI
 * camera that draws only layer 5, a world-space room canvas, a screen-space UI canvas holding the
 * item strip, panels and markers, an event system, audio and a GameScript. Each top-level object
 * is made by Top and kept in roots, so Destroy can remove the scene; children made by UI go with
 * their parent. GameScript is added to an inactive object, wired to the built parts and to the
 * caller's setup, and only then activated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Lannedex;
using Lannedex.UI;
using YgomGame.Syetem;

// The host's part: builds the game's main scene as the engine would load it.
public class MainScene
{
	public GameScript game;
	public Canvas uiCanvas;
	public GameObject room;
	public Camera mainCamera;
	/// <summary>
	/// Each object made by Top, in creation order; Destroy walks this list.
	/// </summary>
	public readonly List<GameObject> roots = new List<GameObject>();

	// Builds the scene; setup sees GameScript before it wakes (genRoomSeed, debugBoot, ...).
	public static MainScene Build(Action<GameScript> setup = null)
	{
		var s = new MainScene();
		// Runs before Screen.width is read for the UI scale factor; with a width of 1080 that
		// factor is 1080 / 640 = 1.6875.
		Screen.SetSize(1080, 1920, 480);

		var cam = s.Top("Main Camera", false);
		cam.tag = "MainCamera";
		s.mainCamera = cam.AddComponent<Camera>();
		s.mainCamera.fieldOfView = 60;
		// The camera's body (a 0.5 m trigger box): things it runs into on other walls are hidden. It
		// is small enough to pass over the furniture under a focused thing (locks are focused from 0.5 m).
		var body = cam.AddComponent<BoxCollider>();
		body.isTrigger = true;
		body.size = new Vector3(0.5f, 0.5f, 0.5f);
		cam.AddComponent<TriggerEvent>();

		var uiCamObj = s.Top("UI Camera", false);
		uiCamObj.layer = 5;
		var uiCam = uiCamObj.AddComponent<Camera>();
		uiCam.clearFlags = CameraClearFlags.Depth;
		// Layer 5 is Unity's UI layer, so this camera draws only the UI objects. Depth clearing
		// keeps the image of the lower-depth camera underneath.
		uiCam.cullingMask = 1 << 5;
		uiCam.depth = 1;

		s.room = s.Top("Canvas", false);
		var roomCanvas = s.room.AddComponent<Canvas>();
		roomCanvas.renderMode = RenderMode.WorldSpace;
		roomCanvas.worldCamera = s.mainCamera;

		var ui = s.Top("UICanvas", true);
		s.uiCanvas = ui.AddComponent<Canvas>();
		s.uiCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		s.uiCanvas.worldCamera = uiCam;
		s.uiCanvas.planeDistance = 100;
		// As a canvas scaler matching a 640 wide layout would (8 item slots of 80 fill the width).
		s.uiCanvas.scaleFactor = Screen.width / 640f;

		// Anchors 0..1 on both axes with a zero size make the rect fill its parent exactly.
		var screen = Rect(UI("Screen", ui), 0, 0, 1, 1, 0, 0, 0, 0);
		var touch = UI("TouchScreen", ui).AddComponent<Image>();
		Rect(touch.gameObject, 0, 0, 1, 1, 0, 0, 0, 0);
		var itemBase = UI("ItemBase", ui);
		Rect(itemBase, 0.5f, 0.5f, 0.5f, 0.5f, 0, 60, 0, 0).anchoredPosition3D = new Vector3(0, 60, -200);
		var panel = UI("Panel", ui).AddComponent<Image>();
		// Stretched along the bottom edge, centred 70 up with a height of 140, so the panel spans
		// y 0 to 140.
		Rect(panel.gameObject, 0, 0, 1, 0, 0, 70, 0, 140);
		// Centred at y 140 with a height of 8, the shadow spans y 136 to 144 along the panel's top
		// edge.
		var shadow = Rect(UI("FrameShadow", ui), 0, 0, 1, 0, 0, 140, 0, 8);
		shadow.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.3f);

		var scrollObj = UI("ItemFrameScroll", ui);
		// Spans y 10 to 110, inside the panel.
		Rect(scrollObj, 0, 0, 1, 0, 0, 60, 0, 100);
		var scroll = scrollObj.AddComponent<ScrollRect>();
		var viewport = Rect(UI("Viewport", scrollObj), 0, 0, 1, 1, 0, 0, 0, 0);
		viewport.gameObject.AddComponent<Image>();
		// Anchored to the left edge with a pivot x of 0, so a width of 640 extends rightward from
		// the left edge while the height follows the viewport.
		var content = Rect(UI("Content", viewport.gameObject), 0, 0, 0, 1, 0, 0, 640, 0);
		content.pivot = new Vector2(0, 0.5f);
		var barObj = UI("Scrollbar", scrollObj);
		// Centred 4 below the strip's bottom with a height of 8, so the scrollbar sits just under
		// it, spanning y -8 to 0.
		Rect(barObj, 0, 0, 1, 0, 0, -4, 0, 8);
		var bar = barObj.AddComponent<Scrollbar>();
		scroll.viewport = viewport;
		scroll.content = content;
		scroll.horizontal = true;
		scroll.vertical = false;
		scroll.horizontalScrollbar = bar;

		var gemEffect = UI("GemEffect", ui);
		Rect(gemEffect, 0.5f, 0.5f, 0.5f, 0.5f, 0, 60, 400, 400);
		// Not a raycast target, so the effect never takes touches meant for what lies under it.
		gemEffect.AddComponent<Image>().raycastTarget = false;
		gemEffect.SetActive(false);
		// Each marker sits 60 in from its corner: hints at the top right, time at the top left.
		var hintPos = Rect(UI("HintPos", ui), 1, 1, 1, 1, -60, -60, 0, 0);
		var timePos = Rect(UI("TimePos", ui), 0, 1, 0, 1, 60, -60, 0, 0);

		var rootObj = UI("root", ui);
		Rect(rootObj, 0, 0, 1, 1, 0, 0, 0, 0);
		rootObj.AddComponent<RootViewControllerManager>();

		var es = s.Top("EventSystem", false);
		es.AddComponent<EventSystem>();
		es.AddComponent<EventSystemDpiDragThreshold>();

		s.Top("GeneraterScript2", false).AddComponent<GeneraterScript2>();
		var audio = s.Top("Audio", false);
		audio.AddComponent<AudioSource>();
		audio.AddComponent<AudioScript>();

		// GameScript's Awake reads its fields: they are set while its object is inactive.
		var gameObj = s.Top("GameScript", false);
		gameObj.SetActive(false);
		var g = s.game = gameObj.AddComponent<GameScript>();
		g.defaultCanvas = s.room;
		g.uiCanvas = s.uiCanvas;
		g.itemBase = itemBase;
		g.touchScreen = touch;
		g.itemFramePrefab = Resources.Load<GameObject>("UI/ItemFrame");
		g.hintTargetPrefab = Resources.Load<GameObject>("UI/HintTarget");
		g.hintKeyPrefab = Resources.Load<GameObject>("UI/HintKey");
		g.ItemFrameContent = content;
		g.uiScreen = screen;
		g.frameShadow = shadow;
		g.gemEffect = gemEffect;
		g.hintPos = hintPos;
		g.timePos = timePos;
		g.colorSet = new BindingColorScriptableObject[4];
		string[] colors = { "EmptySlot", "FilledSlot", "SelectedSlot", "Background" };
		for (int i = 0; i < 4; i++) {
			g.colorSet[i] = Resources.Load<BindingColorScriptableObject>("UI/" + colors[i]);
		}
		g.panels = new Image[] { panel };
		g.itemFrameScroll = scroll;
		// The touch surface takes the colour at index 3, the Background asset, so that asset must
		// load.
		touch.color = g.colorSet[3].color;

		// The focused item turns and closes by drags and taps on the item and on the dimmed screen.
		foreach (var target in new GameObject[] { itemBase, touch.gameObject }) {
			var et = target.AddComponent<EventTrigger>();
			Hook(et, EventTriggerType.Drag, g.OnFocusDrag);
			Hook(et, EventTriggerType.Drop, g.OnFocusDrop);
			Hook(et, EventTriggerType.PointerClick, g.OnFocusClick);
		}
		// Runs after all the wiring, so setup can override any field, and still before GameScript
		// wakes.
		if (setup != null) {
			setup(g);
		}
		// Activating the object runs GameScript's Awake with every field already set.
		gameObj.SetActive(true);
		return s;
	}

	/// <summary>
	/// Each call adds a separate entry for the event type.
	/// </summary>
	static void Hook(EventTrigger et, EventTriggerType type, UnityEngine.Events.UnityAction<BaseEventData> call)
	{
		var entry = new EventTrigger.Entry();
		entry.eventID = type;
		entry.callback.AddListener(call);
		et.triggers.Add(entry);
	}

	/// <summary>
	/// A UI root gets a RectTransform and layer 5; every object made here is recorded in roots.
	/// </summary>
	GameObject Top(string name, bool ui)
	{
		var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (ui) {
			go.layer = 5;
		}
		roots.Add(go);
		return go;
	}

	/// <summary>
	/// Not recorded in roots; the object is destroyed along with its parent. Passing false to
	/// SetParent keeps the local values, so anchors set later apply within the parent.
	/// </summary>
	static GameObject UI(string name, GameObject parent)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.layer = 5;
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// anchors min/max, anchored position, size
	static RectTransform Rect(GameObject go, float x0, float y0, float x1, float y1, float px, float py, float w, float h)
	{
		var rt = (RectTransform)go.transform;
		rt.anchorMin = new Vector2(x0, y0);
		rt.anchorMax = new Vector2(x1, y1);
		rt.anchoredPosition = new Vector2(px, py);
		rt.sizeDelta = new Vector2(w, h);
		return rt;
	}

	// Destroys the scene (tests call it between runs).
	public void Destroy()
	{
		foreach (var go in roots) {
			// Objects that have already been destroyed compare equal to null and are skipped.
			if (go != null) {
				UnityEngine.Object.DestroyImmediate(go);
			}
		}
	}
}
