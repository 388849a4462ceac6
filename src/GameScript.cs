/*
 * Runs one session of a room-escape puzzle: it builds the room, runs the countdown and star
 * rating, handles swipe and tap input, and manages a strip of item frames that hold picked-up
 * objects. A room comes from a generator, a debug builder or a JSON file, and its things are
 * indexed by uid in keylockarr, with a parallel keylockarrbit list tracking each key or lock's
 * progress. Picking up, using and discarding items advance that progress, which drives the hint
 * system and hint markers. Update ticks the screen fade, the timer and the camera, and skips
 * gameplay while asynchronous room generation is running. Cleared levels and their stars are kept
 * as a digit string in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using MiniJSON;
using Lannedex.Util;
using Lannedex.UI;

/// <summary>
/// Set as the static Instance in Awake, so other scripts reach this one component through it.
/// </summary>
public class GameScript : MonoBehaviour {
    public bool debugBoot = false;
	public string loadRoomPath = null;
    public string debugThing = null;
    public GameObject defaultCanvas;
    public Canvas uiCanvas;
    public GameObject itemBase;
	public Image touchScreen;
    public GameObject itemFramePrefab;
    public GameObject hintTargetPrefab;
    public GameObject hintKeyPrefab;
	/// <summary>
	/// Passed unchanged to the room generator calls.
	/// </summary>
	public int genRoomSeed = -1;
    /// <summary>
    /// Zero turns the timer off (see isTimeEnable); otherwise it sets the starting time and which
    /// star slot is saved on exit.
    /// </summary>
    public int gameLevel = 10;
    public const int LEVEL_MAX = 100;
    public int hintItem = 3;
    public int timeItem = 3;
    public RectTransform ItemFrameContent;
    public RectTransform uiScreen;
    public RectTransform frameShadow;
    public GameObject gemEffect;
    public RectTransform hintPos;
    public RectTransform timePos;
    /// <summary>
    /// Index 0 colours an empty frame, 1 a filled frame, 2 the frame selected for use, and 3 the
    /// background and fade tint.
    /// </summary>
    public BindingColorScriptableObject[] colorSet;
    public Image[] panels;
    public ScrollRect itemFrameScroll;
    /// <summary>
    /// Frames visible without scrolling; each frame is 80 units wide, so the strip content is 640
    /// wide until a later frame is filled.
    /// </summary>
    private const int FRAME_DISP_MAX = 8;
    private const int FRAME_MAX = 24;
    private GameObject[] ItemFrames = new GameObject[FRAME_MAX];
    /// <summary>
    /// Parallel to ItemFrames: each frame keeps a stack of items, and the item at index 0 is the
    /// one shown, used and focused.
    /// </summary>
    private List<GetableScript>[] items = new List<GetableScript>[FRAME_MAX];
    public static GameScript Instance;

    private Color fadeFrom, fadeTo;
    private float fadeTime, fadeTotal, safeCloseTime;
    private int starNum = 3;
    /// <summary>
    /// Frame indexes, or -1 for none: focusItem is the frame shown enlarged, useItem the frame
    /// highlighted for use.
    /// </summary>
    private int focusItem = -1;
    private int useItem = -1;
    private GetableScript focusGem = null;
    /// <summary>
    /// Maps a thing's uid to its ThingScript; entry 0 is the room root, which is reparented on load
    /// and destroyed on the next load. keylockarrbit and hintTargets use the same uid as index or
    /// key.
    /// </summary>
    private Dictionary<int,ThingScript> keylockarr = null;
    private enum KeyLockStates{ Key, Lock, Done, Unlock };
    private List<KeyLockStates> keylockarrbit = new List<KeyLockStates>();
    private Dictionary<int,HintTarget> hintTargets = new Dictionary<int, HintTarget>();

    private Vector2 totalDrag;
    private bool isExit = false;
    private bool isTimeOver = false;
    private bool isPause = false;
    private bool isDragging = false;
    private bool isDemo = false;
    private int addTime = 0;
    /// <summary>
    /// Countdown that turns pending addTime into real time at one second per 0.01 s of frame time.
    /// </summary>
    private float addTimeCount = 0;
    private float time = 0;
    private float maxTime = 0;
    private float elapsedTime = 0;
    private float demoCameraRot = 0;
    private Text timeText = null;
    /// <summary>
    /// Non-null while a room is being generated step by step; Update freezes gameplay until it is
    /// cleared.
    /// </summary>
    private IEnumerator<float> roomEnumerator = null;
    private string clearState;

    /// <summary>
    /// Gameplay input and the timer run only in this state; a time-over, exit, pause or demo all
    /// stop them.
    /// </summary>
    private bool isPlaying{ get { return !isExit && !isPause && !isTimeOver && !isDemo; } }
	public bool isItemFocus{ get { return focusItem >= 0 || focusGem != null; } }
	public bool isTimeEnable{ get { return gameLevel > 0; } }

    /// <summary>
    /// With debugBoot the room is built synchronously here; otherwise it must already exist. The
    /// time limit grows 6 s per level from 300 s: level 10 gives 300 + 9 * 6 = 354 s, shown as
    /// 05:54.
    /// </summary>
    public void GameStart(){
        if (debugBoot) {
            SetupRoomAll();
        }
        roomEnumerator = null;
        SetBgColor(colorSet[3].color);
        ShowGameUI(true);
        StartFade( Color.clear, 0.4f );
		hintItem = 3;
		starNum = 3;
		isDemo = false;
		isPause = isExit = isTimeOver = false;
		if (isTimeEnable) {
			maxTime = time  = (300 + (gameLevel - 1) * 6);
		} else {
			maxTime = time = 0;
		}
		elapsedTime = 0;
        safeCloseTime = 0;
        // A factor of 1 snaps the camera to its target, where Update uses a smaller per-frame
        // factor to ease toward it.
        FocusableScript.SetCamera( Camera.main.transform, 1 );
    }

    public void GamePause( bool pause ){
        isPause = pause;
    }
    
    /// <summary>
    /// Runs before any new room is built. Dropping timeText means the countdown text stays unbound
    /// until the new room raises a "Dynamite" event.
    /// </summary>
    public void SetupRoomClear(){
        timeText = null;
        FocusableScript.Clear();
        OpenableScript.Clear();
        foreach( var v in hintTargets ){
            Destroy( v.Value.gameObject );
        }
        hintTargets.Clear();
        HintTarget.defaultCamera = Camera.main;
        HintTarget.uiCamera = uiCanvas.worldCamera;
    }
    /// <summary>
    /// Every held item must be returned before keylockarrbit is cleared, because PutItem with no
    /// parent destroys the item and advances the old key/lock states by uid. The new dictionary
    /// must hold keys 0 to Count-1, since the loop indexes it by position; an entry becomes Lock
    /// when it has locks, Key otherwise, and Done when its Thing is "Exit".
    /// </summary>
    private void KeyLockStandby( Dictionary<int,ThingScript> uiddb ){
        if (keylockarr != null) {
            if (keylockarr.Count > 0){
                if (keylockarr[0] != null && keylockarr[0].gameObject != null) {
                    Destroy (keylockarr [0].gameObject);
                }
            }
            for( int i=0; i<items.Length; i++){
                while (items[i].Count > 0) {
                    PutItem (items [i] [0],null);
                }
            }
        }
        keylockarrbit.Clear ();
        keylockarr = uiddb;
        keylockarr[0].transform.SetParent( defaultCanvas.transform, false );
        for (int i = 0; i < keylockarr.Count; i++) {
            if (keylockarr[i].raw.getString( "Thing" )=="Exit") {
                keylockarrbit.Add( KeyLockStates.Done );
            }else{
				keylockarrbit.Add( (keylockarr[i].locks != null) ? KeyLockStates.Lock : KeyLockStates.Key );
            }
        }
    }
    /// <summary>
    /// Relays the generator's progress values; when one reaches 1 the generated room is
    /// instantiated before that value is yielded, so the caller sees 1 only once the room exists.
    /// </summary>
    private IEnumerable<float> SetupRoomEnumerable(){
        SetupRoomClear ();
        RoomScript rs = new RoomScript ();
        foreach (float lv in Generater2.MakeRoomDictionaryAsync(gameLevel,genRoomSeed)) {
            if (lv >= 1) {
                KeyLockStandby( rs.CreateRoom (Generater2.roomdic));
            }
            yield return lv;
        }
    }
    /// <summary>
    /// Polled by callers for a progress value: 1 when no generation is pending, otherwise the
    /// latest step. If the sequence ends without reaching 1, generation restarts and 0 is returned.
    /// </summary>
    public float UpdateRoomAsync(){
        if (roomEnumerator != null) {
            if (roomEnumerator.MoveNext ()) {
                float f = roomEnumerator.Current;
                if (f >= 1) {
                    roomEnumerator = null;
                }
                return f;
            }
            SetupRoomAsync ();
            return 0;
        }
        return 1;
    }
    /// <summary>
    /// Closes any focused item without a tween and fades to the background colour before generation
    /// starts; UpdateRoomAsync then drives the steps.
    /// </summary>
    public void SetupRoomAsync(){
        if (focusItem >= 0) {
            setItemFocus (null, false);
        }
        StartFade (colorSet [3].color, 0.5f);
        roomEnumerator = SetupRoomEnumerable ().GetEnumerator ();
    }
    public void AbortRoomAsync(){
        if (roomEnumerator != null) {
            roomEnumerator = null;
        }
    }
    /// <summary>
    /// Builds the whole room in one call. debugThing takes priority over loadRoomPath, and the
    /// random generator is used only when both are empty.
    /// </summary>
    public void SetupRoomAll(){
		SetupRoomClear ();
		RoomScript rs = new RoomScript ();
        Dictionary<string, object> roomdata;
        if (!string.IsNullOrEmpty (debugThing)) {
            roomdata = Generater2.MakeDebugRoomDictionary (debugThing, gameLevel, genRoomSeed);
        }else if (!string.IsNullOrEmpty (loadRoomPath)) {
			string strRoom = rs.LoadJson (loadRoomPath);
			roomdata = Json.Deserialize (strRoom) as Dictionary<string, object>;
		} else {
			roomdata = Generater2.MakeRoomDictionary (gameLevel,genRoomSeed);
        }
        KeyLockStandby( rs.CreateRoom (roomdata));
        FocusableScript.SetCamera( Camera.main.transform, 1 );
    }
	/// <summary>
	/// Creates all 24 frames in a row, the first centred at x=40 and each later one 80 further on,
	/// each with an empty list and its index set in ItemFrame.
	/// </summary>
	private void Awake() {
		Instance = this;
        itemFrameScroll.enabled = false;
		itemFrameScroll.normalizedPosition = Vector2.zero;
		itemFrameScroll.horizontalScrollbar.gameObject.SetActive( false );
        ItemFrameContent.sizeDelta = new Vector2(FRAME_DISP_MAX*80,0);
		for( int i=0; i<ItemFrames.Length; i++ ){
			ItemFrames [i] = Instantiate (itemFramePrefab);
            ItemFrames [i].transform.SetParent( ItemFrameContent, false );
            ItemFrames [i].GetComponent<RectTransform>().anchoredPosition = new Vector2(40+i*80,0);
            ItemFrames [i].GetComponent<Image>().color = colorSet[0].color;
			var frame = ItemFrames [i].GetComponent<ItemFrame> ();
			frame.index = i;
			items [i] = new List<GetableScript>();
		}
        // Loads the saved clear string read by GetLevelStars and GetLastClearLevel.
        clearState = PlayerPrefs.GetString ("Clear", string.Empty );
        Debug.Log ("clearState:"+clearState);
	}

    private void Start () {
        if (debugBoot) {
            ViewControllerManager.GetViewControllerManagerWithName ("root").PushChildViewController ("Menu/GameMenu");
        } else {
            ViewControllerManager.GetViewControllerManagerWithName ("root").PushChildViewController ("Menu/TitleMenu");
        }
    }

    /// <summary>
    /// The fade keeps running during room generation, but everything after the early return waits
    /// for it to finish.
    /// </summary>
    private void Update () {
        if( fadeTime > 0 ){
            fadeTime -= Time.deltaTime;
            if( fadeTime <= 0 ){
                fadeTime = 0;
                if( fadeTo.a == 0 ){
                    touchScreen.enabled = false;
                }
            }
            // fadeTime/fadeTotal falls from 1 to 0, so the colour moves from fadeFrom to fadeTo;
            // the touch blocker is disabled only when the final colour is transparent.
            touchScreen.color = Color.Lerp( fadeTo, fadeFrom, fadeTime/fadeTotal );
        }
		if( roomEnumerator != null ){
			return;
		}
        if( focusGem != null ){
            if( !isDragging ){
                // A focused gem turns slowly on its own (100 degrees per second) until the player
                // drags it.
                itemBase.transform.localRotation = Quaternion.AngleAxis( Time.deltaTime * 100, Vector3.down ) * itemBase.transform.localRotation;
			}
        }else if( isPlaying ){
            if( OpenableScript.IsBusy ){
                // If an openable stays busy for over 3 seconds its close is aborted, so it cannot
                // stall play.
                safeCloseTime += Time.deltaTime;
                if (safeCloseTime > 3) {
                    OpenableScript.AbortClose ();
                }
            } else {
                safeCloseTime = 0;
            }
			elapsedTime += Time.deltaTime;
			if (maxTime > 0) {
				if (addTime > 0) {
					addTimeCount -= Time.deltaTime;
					// Pending bonus time is paid out at one second per 0.01 s of frame time, so a
					// 0.016 s frame adds 2 s; the countdown pauses until all of it is paid.
					while (addTimeCount < 0 && addTime > 0) {
						addTimeCount += 0.01f;
						time += 1.00f;
						addTime--;
					}
				} else {
					time -= Time.deltaTime;
					// Running out sets isTimeOver, which leaves isPlaying false, and removes every
					// hint marker.
					if (time < 0) {
						isTimeOver = true;
						time = 0;
						foreach( var v in hintTargets ){
							Destroy( v.Value.gameObject );
						}
						hintTargets.Clear();
					}
				}
				if (timeText != null) {
					timeText.text = GetTimeText ();
				}
			}
            FocusableScript.SetCamera( Camera.main.transform, Time.deltaTime * 15 );
            foreach( var v in hintTargets ){
                v.Value.UpdatePosition();
            }
        } else if( isDemo && !isPause ){
            UpdateDemoScene ();
        }
    }
    /// <summary>
    /// A zero duration applies the colour at once. Starting from a transparent screen uses the
    /// background colour at alpha 0 as the start, and fading to a transparent colour keeps the
    /// current tint at alpha 0, so neither fade passes through another colour.
    /// </summary>
    public void StartFade( Color fadeColor, float fadeTweenTime ){
        if( fadeTweenTime == 0 ){
            touchScreen.color = fadeColor;
			touchScreen.enabled = fadeColor.a > 0;
            fadeTime = 0;
        }else{
            touchScreen.enabled = true;
            Color col = touchScreen.color;
            if (col.a == 0) {
                fadeFrom = new Color (colorSet [3].color.r, colorSet [3].color.g, colorSet [3].color.b, 0);
            } else {
                fadeFrom = touchScreen.color;
            }
			if (fadeColor.a == 0) {
				fadeTo = new Color( fadeFrom.r, fadeFrom.g, fadeFrom.b,0);
			} else {
				fadeTo = fadeColor;
			}
            fadeTime = fadeTotal = fadeTweenTime;
        }
    }
    /// <summary>
    /// When no room has been built yet, an untimed level-0 room is made synchronously to show
    /// behind the menu.
    /// </summary>
    public void StartDemoScene(){
		if( keylockarr == null ){
			gameLevel = 0;
			SetupRoomAll ();
		}
		OpenableScript.CloseExceptFocusable (null);
        SetBgColor( Instance.colorSet[3].color );
        ShowGameUI( false );
        isDemo = true;
        isPause = false;
    }
    private void UpdateDemoScene(){
        // Orbits at radius 15 and height 10, 0.25 rad per second, so a full circle takes about 25
        // s.
        demoCameraRot += Time.deltaTime * 0.25f;
        Camera.main.transform.position = new Vector3( Mathf.Sin( demoCameraRot ) * 15, 10, Mathf.Cos( demoCameraRot ) * 15 );
        Camera.main.transform.LookAt( new Vector3( 0, 2, 0 ) );
    }
    public void SetBgColor( Color col ){
        Camera.main.backgroundColor = col;
		foreach( Image panel in panels ){
			panel.color = col;
		}
    }
    public void ShowGameUI( bool show ){
		frameShadow.gameObject.SetActive( show );
        ItemFrameContent.gameObject.SetActive( show );
		itemFrameScroll.gameObject.SetActive (show);
    }
	/// <summary>
	/// Requires timeText to have been bound by a timed "Dynamite" event; it focuses the focusable
	/// that contains that text.
	/// </summary>
	public void FocusDynamite(){
		OnBack ();
		FocusableScript FC = timeText.GetComponentInParent<FocusableScript> ();
		if( FC != null ){
			FC.SetFocus ();
			FocusableScript.SetCamera( Camera.main.transform, 1 );
		}
	}
    /// <summary>
    /// Fades to white over 2 s with the item strip hidden but its shadow still shown.
    /// </summary>
    public void StartOver(){
        StartFade( Color.white, 2 );
        ShowGameUI( false );
        frameShadow.gameObject.SetActive( true );
    }
    /// <summary>
    /// While something is focused or zoomed (IsBackEnable), this only marks a drag in progress;
    /// otherwise the accumulated horizontal drag pans the view live.
    /// </summary>
    public void Dragging( Vector2 delta ){
        if( isPlaying ){
            if( !isDragging ){
                isDragging = true;
                totalDrag = Vector2.zero;
            }
			if (!IsBackEnable()) {
				totalDrag += delta;
				OnPan (-totalDrag.x);
			}
        }
    }
	/// <summary>
	/// vec is the last pointer movement and vec2 the whole press-to-release travel, both as
	/// fractions of screen width. On a 1000 px screen, a last move of -12 px after travelling from
	/// x=500 to x=400 gives 0.012*1000 &gt; 5 and 0.1 &gt; 0.05, so it pans by 1. When zoomed, a
	/// mostly vertical upward flick with over 5% travel goes back instead.
	/// </summary>
	public bool Drop( PointerEventData pd ){
		if (isPlaying && isDragging) {
			isDragging = false;
			if (pd != null) {
				var vec = pd.delta / Screen.width;
				var vec2 = (pd.pressPosition - pd.position) / Screen.width;
				if (IsBackEnable ()) {
					if (!isItemFocus && Math.Abs (vec.x) < Math.Abs (vec.y)) {
						if ((vec * 1000).y > 5 && Math.Abs (vec2.y) > 0.05f) {
							OnBack ();
							return true;
						}
					}
				} else {
					bool res = false;
					if (Math.Abs (vec.x) > Math.Abs (vec.y)) {
						if (Math.Abs ((vec * 1000).x) > 5 && Math.Abs (vec2.x) > 0.05f) {
							OnPan (vec.x < 0 ? 1 : -1);
							res = true;
						}
					}
					// Runs after every horizontal release, swipe or not, so a partial live pan is
					// settled.
					OnPanClear ();
					return res;
				}
			}
		} else if( isPlaying && focusGem != null ){
			OnBack();
			return true;
		}
		return false;
	}

    public void OnFocusDrag( BaseEventData ev ){
        if (isPlaying) {
            var pd = ev as PointerEventData;
            if (pd != null) {
                var vec = pd.delta / Screen.width;
                // Dragging across the full screen width turns the focused object 360 degrees; the
                // doubled vector then reaches Dragging, which only marks a drag because an object
                // is focused.
                itemBase.transform.localRotation = Quaternion.AngleAxis (vec.y * 360, Vector3.right) * Quaternion.AngleAxis (vec.x * 360, Vector3.down) * itemBase.transform.localRotation;
                Dragging (vec * 2);
            }
        }
    }
	public void OnFocusDrop( BaseEventData ev ){
		var pd = ev as PointerEventData;
		Drop (pd);
	}
    public void OnFocusClick( BaseEventData ev ){
		var pd = ev as PointerEventData;
		Drop (pd);
    }
	public int GetTime(){
		return (int)time;
	}
	public string GetTimeText(){
		var minute = ((int)time) / 60;
		var sec = ((int)time) % 60;
		return string.Format ("{0:D2}:{1:D2}", minute,sec);
	}
	public string GetElapsedTimeText(){
		var minute = ((int)elapsedTime) / 60;
		var sec = ((int)elapsedTime) % 60;
		return string.Format ("{0:D2}:{1:D2}", minute,sec);
	}
	/// <summary>
	/// One fifth of the limit is the step: with maxTime 300, 300 s left gives (5-1)/3, clamped to
	/// 1, 120 s gives 0.33 and 60 s or less gives 0.
	/// </summary>
	public float GetStarValue(){
		float value = maxTime / 5;
		float res = (time / value - 1) / 3;
		return Mathf.Min (1, Mathf.Max (0, res));
	}
	/// <summary>
	/// starNum drops by one per hint used, starting at 3; the result is kept in 0..3.
	/// </summary>
	public int GetStarCount(){
		int n = starNum;
		if (n < 0) {
			n = 0;
		}
		if (n > 3) {
			n = 3;
		}
		return n;
	}
	public bool IsTimeChanged(){
		return (int)time< 30 && addTime <= 0;
	}
	/// <summary>
	/// Consumes one time item; clearing isTimeOver lets Update resume and pay out the added seconds
	/// even after the time ran out.
	/// </summary>
	public bool SetAddTime( int sec ){
		if (timeItem > 0) {
			timeItem--;
			addTime += sec;
            addTimeCount = 0;
			isTimeOver = false;
			return true;
		}
		return false;
    }
    /// <summary>
    /// Uses up one hint item and one star (not below zero). The marker points at the average
    /// BoxCollider centre under the target, each scaled by its lossy scale magnitude, falling back
    /// to the focusable's CenterOffset. The view is moved only when the target's root focusable
    /// lies under the room root, not in an item frame.
    /// </summary>
    private bool SetHint( int targuiid, bool istarget ){
        if (hintItem > 0) {
            hintItem--;
            if (starNum > 0) {
                starNum--;
            }
            Debug.Log ("Hint:" + keylockarr [targuiid].gameObject.name);
            var obj = Instantiate ( istarget ? hintTargetPrefab : hintKeyPrefab );
            obj.transform.SetParent( uiCanvas.transform, false );
            var ht = obj.GetComponent<HintTarget> ();
            ht.TargetObject = keylockarr [targuiid].transform;
            hintTargets [targuiid] = ht;
            var offsets = Vector3.zero;
            var count = 0;
            var colliders = ht.TargetObject.GetComponentsInChildren<BoxCollider> ();
			for (var i = 0; i < colliders.Length; i++) {
				var c = colliders [i];
				offsets += c.center * c.transform.lossyScale.magnitude;
                count++;
            }
            if (count > 0) {
                ht.TargetOffset = offsets / count;
            } else {
                var focusable = ht.TargetObject.GetComponent<FocusableScript>();
                if (focusable != null) {
                    ht.TargetOffset = focusable.CenterOffset;
                }
            }
            var fs = keylockarr [targuiid].GetRootFocusable ();
            if (fs != null && fs.transform.IsChildOf (keylockarr [0].transform)) {
                var root = keylockarr [targuiid].GetPartsRoot();
                if (root != null && root.getable != null) {
                    FocusableScript.PanTarget( keylockarr [targuiid].transform );
                }else{
                    fs.SetFocus ();
                }
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// When zoomed this just backs out. Otherwise it scans down for the highest Lock and the
    /// nearest Unlock above it; for states [Key, Key, Lock, Key, Unlock, Key] that gives the range
    /// 2..4, and index 3, a Key, is hinted. Index 0 is never chosen, and with no Lock above it no
    /// hint is given.
    /// </summary>
    public bool OnHint(){
        if (isItemFocus) {
            OnBack ();
            return true;
        } else {
            var last = keylockarrbit.Count - 1;
            var first = -1;
            for (first = keylockarrbit.Count - 1; first > 0; first--) {
                if (keylockarrbit [first] == KeyLockStates.Unlock) {
                    last = first;
                } else if (keylockarrbit [first] == KeyLockStates.Lock) {
                    break;
                }
            }
            if (first > 0) {
                for (int i = last; first <= i; i--) {
                    if (keylockarrbit [i] == KeyLockStates.Key || keylockarrbit [i] == KeyLockStates.Lock) {
                        if (!hintTargets.ContainsKey (i)) {
                            return SetHint (i, keylockarrbit [i]== KeyLockStates.Lock);
                        }
                    }
                }
                // When every key and lock in range is hinted or finished, a Done, non-Goal entry
                // that is the top item of a frame, or lies inside it, gets a key-style hint.
                for (int i = last; first <= i; i--) {
					if (keylockarrbit [i] == KeyLockStates.Done && !hintTargets.ContainsKey (i)&&!keylockarr[i].raw.getBool("Goal")) {
						for (var j = 0; j < items.Length; j++) {
							if (items [j].Count > 0) {
								if (keylockarr [i].transform == items [j] [items [j].Count - 1].transform || keylockarr [i].transform.IsChildOf (items [j] [items [j].Count - 1].transform)) {
                                    return SetHint (i, false);
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
	/// <summary>
	/// Backs out of one level at a time: a gem first, then a focused item, then the focus stack.
	/// </summary>
	public bool OnBack(){
        AudioScript.Play ("Change");
		if (focusGem != null) {
			setGemFocus (null);
			return true;
		} else if (focusItem >= 0) {
			OpenableScript.CloseItem ();
			setItemFocus (null);
			return true;
		} else {
            return FocusableScript.Back ();
		}
	}
	public void OnPan(float value){
		FocusableScript.Pan (value);
	}
	public void OnPanClear(){
		FocusableScript.PanToDir ();
    }
    public void OnLeft(){
        AudioScript.Play ("Change");
        FocusableScript.Left ();
    }
    public void OnRight(){
        AudioScript.Play ("Change");
        FocusableScript.Right ();
    }
    public bool IsBackEnable(){
		return focusItem >= 0 || focusGem != null || FocusableScript.GetCurrent() != null;
    }
	/// <summary>
	/// Tapping an unselected filled frame selects it for use; tapping the selected frame again
	/// opens it enlarged and clears the selection; tapping the enlarged frame closes it. An empty
	/// frame only clears the selection.
	/// </summary>
	public void OnItem( int id ){
		if (focusGem != null) {
			OnBack ();
		} else if( this.items[id].Count > 0 ){
			AudioScript.Play ("Click");
			if (focusItem < 0) {
				if( useItem == id ){
					setItemFocus( this.items[id].Count > 0?this.items[id][0]:null );
					setItemUse( -1 );
				}else{
					setItemUse( id );
				}
			} else if( useItem == id ){
				setItemFocus( this.items[id].Count > 0?this.items[id][0]:null );
				setItemUse( -1 );
			} else if (focusItem == id) {
				setItemFocus( null );
				setItemUse( -1 );
			} else {
				setItemUse( id );
			}
		} else {
			setItemUse( -1 );
		}
    }
	public GetableScript GetUseItem(){
        if (useItem>=0 && items [useItem].Count > 0) {
            return items [useItem] [0];
        }
       return null;
    }
    public GetableScript GetFocusItem(){
        if (focusItem>=0 && items [focusItem].Count > 0) {
            return items [focusItem] [0];
        }
       return null;
    }
	public bool IsInItemSlot( ThingScript ts ){
		return ts.transform.IsChildOf (uiCanvas.transform);
	}
	/// <summary>
	/// The frame being deselected goes back to the filled colour.
	/// </summary>
	private void setItemUse( int id ){
		if (useItem >= 0) {
            ItemFrames [useItem].GetComponent<Image>().color = colorSet[1].color;
		}
        useItem = id;
		if (useItem >= 0) {
            ItemFrames [id].GetComponent<Image>().color = colorSet[2].color;
		}
    }
	/// <summary>
	/// The item shown before is first returned to its frame. A new item is placed under itemBase at
	/// scale 1000 behind a 75% black fade, with its colliders on so it can be clicked, and
	/// focusItem is found by matching the front of each frame.
	/// </summary>
	private void setItemFocus( GetableScript item, bool tween=true ){
		if (focusItem >= 0) {
			setItemFrame (items[focusItem].Count>0?items[focusItem][0]:null, focusItem, tween);
		}
        if (item == null) {
            StartFade( Color.clear, 0.2f );
            focusItem = -1;
        } else {
            StartFade( new Color(0,0,0,0.75f), 0.2f );
            itemBase.transform.localRotation = Quaternion.Euler( item.Rotation );
            itemBase.transform.localScale = Vector3.one*1000;
			item.transform.SetParent( itemBase.transform, true );
			item.transform.localRotation = Quaternion.identity;
            if (tween) {
                var to_pos = item.gameObject.GetComponent<TweenPositionTo> ();
                var to_scale = item.gameObject.GetComponent<TweenScaleTo> ();
                to_pos.to = item.Center * item.ZoomScale;
                to_scale.to = Vector3.one * item.ZoomScale;
                to_pos.duration = 0.2f;
                to_scale.duration = 0.2f;
                to_pos.GotoAndPlay (0);
                to_scale.GotoAndPlay (0);
            } else {
                item.transform.localPosition = item.Center * item.ZoomScale;
                item.transform.localScale = Vector3.one * item.ZoomScale;
            }
			var cs = item.GetComponentsInChildren<Collider>( true );
			foreach( var c in cs ){
				c.enabled = true;
			}
            for (int i = 0; i < items.Length; i++) {
				if (items [i].Count > 0 && items [i] [0] == item) {
                    focusItem = i;
                    break;
                }
            }
        }
	}

	/// <summary>
	/// The count badge shows only when a frame holds more than one item.
	/// </summary>
	private void setItemFrameNumber( int id, int num ){
		var badge = ItemFrames [id].transform.FindChild ("Badge").gameObject;
		if (num > 1) {
            badge.transform.FindChild ("Number").gameObject.GetComponent<Text> ().text = num.ToString ();
			badge.SetActive (true);
		} else {
			badge.SetActive (false);
		}
	}
	public void AddHintItem( int num ){
        hintItem += num;
	}

    /// <summary>
    /// Dismissing a gem credits one time item for a "Hourglass" thing and one hint item for
    /// anything else, then flies it to the counter and shrinks it to zero over 0.25 s. The gem is
    /// held in a local because focusGem is cleared before the finish callback destroys it.
    /// </summary>
    private void setGemFocus( GetableScript item ){
        if (item == null) {
            StartFade( Color.clear, 0.2f );
            var gem = focusGem;
			bool timegem = gem.thing.raw.getString("Thing")=="Hourglass";
            focusGem = null;
			if (timegem) {
				timeItem++;
			} else {
				hintItem++;
			}
			gem.gameObject.transform.SetParent( timegem?timePos.transform:hintPos, true );
            var p = gem.gameObject.AddComponent<TweenPositionTo> ();
            var s = gem.gameObject.AddComponent<TweenScaleTo> ();
            p.to = Vector2.zero;
            p.duration = 0.25f;
            s.to = Vector2.zero;
            s.duration = 0.25f;
            s.onFinished = new UnityEvent ();
            s.onFinished.AddListener (() => {
                Destroy(gem.gameObject);
            });
            gemEffect.SetActive (false);
        } else {
            item.PlayGetSound ();
            itemBase.transform.localRotation = Quaternion.AngleAxis (-12.5f, Vector3.right) * itemBase.transform.localRotation;
            itemBase.transform.localScale = Vector3.one*1000;
			item.transform.SetParent( itemBase.transform, true );
            // Only one of gem focus and item focus can be active, so an open item is closed first.
            if (focusItem >= 0) {
                Debug.Log("ItemFocus to GemFocus...");
                OpenableScript.CloseItem ();
                setItemFocus (null);
            }
            StartFade( new Color(0,0,0,0.75f), 0.2f );
            item.transform.localRotation = Quaternion.Euler( item.Rotation );
            item.transform.localPosition = item.Center * item.Scale;
            item.transform.localScale = Vector3.zero;
            var to_pos = item.gameObject.GetComponent<TweenPositionTo> ();
            var to_scale = item.gameObject.GetComponent<TweenScaleTo> ();
            to_pos.to = item.Center * item.Scale;
            to_scale.to = Vector3.one * item.Scale;
            to_pos.duration = 0.2f;
            to_scale.duration = 0.2f;
            to_pos.GotoAndPlay (0);
            to_scale.GotoAndPlay (0);
            focusGem = item;
            isDragging = false;
            gemEffect.SetActive (true);
        }
    }

	/// <summary>
	/// A removable item is destroyed instead of stored, which also advances its key/lock state.
	/// Otherwise it is stacked in the frame at 175 times its Scale, placed at z -80 in front of the
	/// frame, with its openables shut and colliders off so it cannot be clicked in the strip.
	/// </summary>
	private void setItemFrame( GetableScript item, int id,bool tween=true ){
		List<GetableScript> itemList = items [id];
        if (item.IsRemovable ()) {
            Debug.Log("DELETE USELESS ITEM:"+item.name);
            RemoveItem(item);
            if (itemList.Count == 0) {
                ItemFrames [id].GetComponent<Image> ().color = colorSet [0].color;
            }
        } else {
            item.PlayGetSound ();
            float scale = 175 * item.Scale;
			item.thing.SetAllOpenable(false);
            if (itemList.IndexOf (item) < 0) {
                itemList.Add (item);
            }
			setItemFrameNumber ( id, itemList.Count );
			ItemFrames [id].GetComponent<Image>().color = colorSet[1].color;
			item.transform.SetParent( ItemFrames [id].transform, true );
            TweenPositionTo to_pos = null;
            TweenScaleTo to_scale = null;
            if (tween) {
                to_pos = item.gameObject.GetComponent<TweenPositionTo> ();
                to_scale = item.gameObject.GetComponent<TweenScaleTo> ();
            }
            item.transform.localRotation = Quaternion.Euler( item.Rotation );
            if (tween) {
                to_pos.to = new Vector3 (0, 0, -80) + item.Center * scale + item.FrameOffset;
                to_scale.to = Vector3.one * scale;
                to_pos.duration = 0.2f;
                to_scale.duration = 0.2f;
                to_pos.GotoAndPlay (0);
                to_scale.GotoAndPlay (0);
            } else {
                item.transform.localPosition = new Vector3 (0, 0, -80) + item.Center * scale + item.FrameOffset;
                item.transform.localScale = Vector3.one * scale;
            }
			var cs = item.GetComponentsInChildren<Collider>( true );
			foreach( var c in cs ){
				c.enabled = false;
			}
        }
		CalcItemScroll ();
    }

	/// <summary>
	/// With the highest filled frame below 8 the strip keeps its fixed width and does not scroll; a
	/// filled frame 10 gives a width of (10+1)*80 = 880 and turns scrolling on.
	/// </summary>
	private void CalcItemScroll(){
		var lastid = 0;
		for (var id = 0; id < items.Length; id++) {
			if( items [id].Count > 0 )lastid = id;
		}
		if (lastid < FRAME_DISP_MAX) {
            ItemFrameContent.sizeDelta = new Vector2 (FRAME_DISP_MAX*80,0);
			itemFrameScroll.enabled = false;
			itemFrameScroll.normalizedPosition = Vector2.zero;
			itemFrameScroll.horizontalScrollbar.gameObject.SetActive(false);
		} else {
            ItemFrameContent.sizeDelta = new Vector2 ((lastid+1)*80,0);
			itemFrameScroll.enabled = true;
			itemFrameScroll.horizontalScrollbar.gameObject.SetActive(true);
		}
	}
    /// <summary>
    /// A non-gem item with a uid joins the first frame whose front item has the same name,
    /// otherwise the first empty frame; with neither it is not taken and false is returned. Gems
    /// always go to gem focus.
    /// </summary>
    public bool GetItem( GetableScript item,bool isSwap ){
        var isGem = item.getable.raw.getBool( "IsGem" );
        var swapNum = -1;
        var newNum = -1;
        if (!isGem) {
            for (int k = 0; k < ItemFrames.Length; k++) {
                if (item.thing.uid>=0 && items[k].Count > 0 && items [k] [0].name == item.name) {
					swapNum = k;
					break;
				}
				if (newNum < 0 && items[k].Count == 0) {
					newNum = k;
				}
            }
        }
        var putNum = (swapNum >= 0) ? swapNum : ((newNum >= 0) ? newNum : -1);
        if (isGem || putNum >= 0) {
            item.GetComponent<ThingScript> ().ShowShadow( false );
            var to_pos = item.gameObject.AddComponent<TweenPositionTo>();
            var to_scale = item.gameObject.AddComponent<TweenScaleTo> ();
            to_pos.easing = Tween.Easing.CubicInOut;
            to_scale.easing = Tween.Easing.CubicInOut;
            to_pos.enabled = false;
            to_scale.enabled = false;
            // Layer 5 is Unity's UI layer. The item's screen point is mapped into uiScreen units
            // so it starts where it was seen: on a 1000x2000 screen with a 750x1500 rect, the
            // point (750,1500) maps to x=187.5 and y=375.
            if (item.gameObject.layer != 5) {
                var itemts = item.GetComponentsInChildren<Transform> (true);
                foreach (var itemt in itemts) {
                    itemt.gameObject.layer = 5;
                }
                itemBase.transform.localRotation = Quaternion.identity;
                itemBase.transform.localScale = Vector3.one;
                var sp = item.gameObject.GetComponentInParent<Canvas> ().worldCamera.WorldToScreenPoint (item.transform.position);
                var itemoffx = (sp.x / Screen.width - 0.5f) * uiScreen.rect.width;
                var itemoffy = (sp.y / Screen.height - 0.5f) * uiScreen.rect.height * uiScreen.rect.width / uiScreen.rect.height / ((float)Screen.width / (float)Screen.height);
                item.transform.SetParent( itemBase.transform, true);
                item.transform.localPosition = new Vector3 (itemoffx, itemoffy, item.Center.z * item.Scale * 0.2f);
                item.transform.localScale = Vector3.one*item.Scale*(2/itemBase.transform.lossyScale.x);
            }
            if( isGem ){
                setGemFocus (item);
            } else if( isSwap ){
                var tempQ = itemBase.transform.localRotation;
                setItemFrame (item, putNum, false);
                setItemFocus (items[putNum][0], false);
                setItemUse (-1);
                itemBase.transform.localRotation = tempQ;
            } else {
                setItemFrame (item, putNum);
            }
			// Each picked-up thing with a uid turns from Key to Done.
			var thgs = item.GetComponentsInChildren<ThingScript>();
			foreach( var thg in thgs ){
				if( thg.uid >= 0 ){
					ProgressKeyLockArr (thg.uid, false);
				}
			}
            return true;
        }
        return false;
    }
	/// <summary>
	/// Removes the item from the front of any frame that shows it; the use selection is cleared
	/// only when that was the frame's last item. With a parent the item is moved into the scene
	/// under that parent's layer, keeping its local transform; without one it is destroyed.
	/// </summary>
	public void PutItem( GetableScript item, Transform putParent = null){
        for (int k = 0; k < ItemFrames.Length; k++) {
            if (items [k].Count > 0 && items [k] [0] == item) {
                if(useItem == k && items[k].Count == 1){
                    setItemUse (-1);
                }
                if( focusItem == k ){
                    setItemFocus (null);
                }
                items [k].RemoveAt (0);
                setItemFrameNumber (k, items[k].Count);
                if( items[k].Count == 0 ){
                    ItemFrames [k].GetComponent<Image> ().color = colorSet [0].color;
                }
            }
        }
		item.isGet = false;
		if (putParent != null) {
			if (putParent.gameObject.layer != item.gameObject.layer) {
				var tfs = item.GetComponentsInChildren<Transform> (true);
				foreach (var tf in tfs) {
					tf.gameObject.layer = putParent.gameObject.layer;
				}
			}
			item.transform.SetParent( putParent, false );
		}else{
			RemoveItem(item);
		}
		CalcItemScroll ();
    }
    /// <summary>
    /// Advances the key/lock state of every uid inside the item before removing it from the frame
    /// lists and destroying it.
    /// </summary>
    private void RemoveItem( GetableScript item ){
        foreach (var thg in item.GetComponentsInChildren<ThingScript>()) {
            if (thg.uid >= 0) {
                RemoveKeyLockArr (thg.uid);
            }
        }
        for (int k = 0; k < items.Length; k++) {
            for (int i = 0; i < items[k].Count; i++) {
                if (items [k] [i] == item) {
                    items[k].RemoveAt (i);
                    setItemFrameNumber (k, items[k].Count);
                    break;
                }
            }
        }
        Destroy (item.gameObject);
	}


	public int GetLastClearLevel(){
		return clearState.Length;
	}
	/// <summary>
	/// Each char is the saved star count plus one, so a cleared level returns 1 to 4, the level
	/// just after the last recorded one returns 0, and later levels return -1.
	/// </summary>
	public int GetLevelStars( int level ){
		if (level < clearState.Length) {
			return clearState [level] - '0';
		} else if (level < clearState.Length + 1) {
			return 0;
		}
		return -1;
	}
	/// <summary>
	/// Pads with '0' up to the level, then keeps only a higher value: with "43", storing 3 stars
	/// for level 2 gives "434". PlayerPrefs is written only when the string changes.
	/// </summary>
	public void SetLevelStars( int level, int star ){
		bool save = false;
		star += 1;
		while (level >= clearState.Length) {
			clearState = clearState + '0';
			save = true;
		}
		if (clearState [level] - '0' < star) {
			char[] temp = clearState.ToCharArray ();
			temp [level] = (char)('0' + star);
			clearState = new string( temp );
			save = true;
		}
		if (save) {
			PlayerPrefs.SetString ("Clear", clearState);
		}
	}

	/// <summary>
	/// "Exit" saves the stars for slot gameLevel-1 in timed mode and sets isExit, which stops play.
	/// "Dynamite" binds the countdown text in timed mode and hides the object in untimed mode.
	/// </summary>
	public void GameEvent( GameObject gobj, string eventtype ){
		Debug.Log( "EVENT:" + eventtype );
		switch( eventtype ){
		case "Exit":
			if (isTimeEnable) {
				SetLevelStars (gameLevel - 1, GetStarCount ());
			}
            isExit = true;
			break;
		case "Dynamite":
			if (isTimeEnable) {
				timeText = gobj.GetComponentInChildren<Text>();
			}else{
				gobj.SetActive( false );
			}
			break;
		}
	}
    public bool IsExit(){
		return isExit;
    }
	public bool IsTimeOver(){
		return isTimeOver;
    }
    /// <summary>
    /// A Lock becomes Unlock and its marker goes, together with markers on the entries after it up
    /// to the next Lock or Unlock. A Key becomes Done, and its marker goes only when the thing is
    /// getable. Other states are left as they are.
    /// </summary>
    private void RemoveKeyLockArr( int uid ){
        Debug.Log ("RemoveKeyLockArr:" + uid);
        if (keylockarrbit [uid] == KeyLockStates.Lock) {
            keylockarrbit [uid] = KeyLockStates.Unlock;
            if (hintTargets.ContainsKey (uid)) {
                Destroy (hintTargets [uid].gameObject);
                hintTargets.Remove (uid);
            }
            for (int i = uid + 1; i < keylockarrbit.Count; i++) {
                if (keylockarrbit [i] == KeyLockStates.Lock || keylockarrbit [i] == KeyLockStates.Unlock) {
                    break;
                }
                if (hintTargets.ContainsKey (i)) {
                    Destroy (hintTargets [i].gameObject);
                    hintTargets.Remove (i);
                }
            }
        } else if (keylockarrbit [uid] == KeyLockStates.Key) {
            if (keylockarr[uid] != null && keylockarr [uid].getable != null ) {
                if (hintTargets.ContainsKey (uid)) {
                    Destroy (hintTargets [uid].gameObject);
                    hintTargets.Remove (uid);
                }
            }
			keylockarrbit [uid] = KeyLockStates.Done;
        }
    }
	/// <summary>
	/// Only a Key being picked up or a Lock being unlocked advances; every other pairing is
	/// ignored.
	/// </summary>
	public void ProgressKeyLockArr( int uid, bool unlock ){
		if ((!unlock && keylockarrbit [uid] == KeyLockStates.Key) || (unlock && keylockarrbit [uid] == KeyLockStates.Lock)) {
            Debug.Log ("ProgressKeyLockArr:" + uid);
			RemoveKeyLockArr ( uid );
        }
    }

	/// <summary>
	/// The lock's uid and its keys' uids are set to -1 before the keys are returned, so destroying
	/// a used key through PutItem does not advance its state again. The key list is read from the
	/// room root's data under LockKeys.&lt;uid&gt;.keys.
	/// </summary>
	public void OnUnlocked( int uid ){
		Debug.Log( "Unlocked:" + uid );
		ProgressKeyLockArr ( uid, true );
        keylockarr [uid].uid = -1;
			List<object> keylist = keylockarr [0].raw.getList ("LockKeys." + uid + ".keys");
			if (keylist != null) {
				for (int i = 0; i < keylist.Count; i++) {
					var id = JsonPath.objectToInt (keylist [i], 0);
					if (keylockarr.ContainsKey (id)) {
						keylockarr [id].uid = -1;
                        var ga = keylockarr[id].GetComponentInParent<GetableScript>();
                        if (ga != null && ga.isGet && ga.IsRemovable()) {
                            Debug.Log("DELETE USED ITEM:"+ga.name);
                            PutItem(ga,null);
                        }
					}
				}
			} else {
				Debug.LogError ("LockKeys." + uid + ".keys Not Found!!");
			}
    }
}
