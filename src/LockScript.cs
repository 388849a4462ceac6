/*
 * Implements puzzle locks of several kinds. Initialize gathers the numbered child parts for the
 * chosen type, TouchLock routes touches to OnSwitch and OnSubmit, and a matching entry calls
 * OnUnlock. OnUnlock plays the Unlock tween and reports to GameScript; Update waits for the tween,
 * then OnUnlocked opens the target group and disables the script. Initialize must run before any
 * touches reach the lock.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Lannedex.UI;

public class LockScript : MonoBehaviour{
	public enum LockType{
		KeyItem,
		Number,
		Code,
		Color,
		Slider,
		Mark,
		TenKey,
	}
	[SerializeField]
	public LockType Type;
	[SerializeField]
	public string UnlockCode;
	public string Slot;
	public string CodeSet;
	public Color[] CodeColor;
	public int Uid;
	public OpenableScript target = null;

	bool existSubmit = false;
	Dictionary<int, Text> codeText;
	Dictionary<int,Image> codeColor;
	Dictionary<int,Transform> Sliders;
	Dictionary<int,Transform> Slots;
	Dictionary<int,GetableScript> SlotsEntry;
	int[] crntCodes;
	bool unlock = false;
	bool unlocking = false;

	/// <summary>
	/// Child names carry their index after a fixed prefix, so "_code2" gives 2 and "_slider0" gives
	/// 0. The loops expect one part for each UnlockCode character, numbered from 0.
	/// </summary>
	public void Initialize(){
		if(Type == LockType.Number || Type == LockType.Code){
			foreach(Transform t in GetComponentsInChildren<Transform>(true)){
				if(t.name.IndexOf("_code")==0){
					if(codeText == null){
						codeText = new Dictionary<int, Text>();
					}
					int uid = int.Parse(t.name.Substring(5));
					codeText[uid] = t.GetComponent<Text>();
				}else if(t.name=="_buttonx"){
					existSubmit=true;
				}
			}
			crntCodes = new int[UnlockCode.Length];
			for(int i=0;i<UnlockCode.Length;i++){
				crntCodes[i] = 0;
				codeText[i].text = CodeSet.Substring( crntCodes[i],1 );
			}
		}else if(Type == LockType.Color){
			foreach(Transform t in GetComponentsInChildren<Transform>(true)){
				if(t.name.IndexOf("_code")==0){
					if(codeColor == null){
						codeColor = new Dictionary<int, Image>();
					}
					int uid = int.Parse(t.name.Substring(5));
					codeColor[uid] = t.GetComponent<Image>();
				}else if(t.name=="_buttonx"){
					existSubmit=true;
				}
			}
			// Colors are coded as digits that index CodeColor. With three colors, CodeSet is
			// "012", and an UnlockCode of "20" needs CodeColor[2] and then CodeColor[0].
			CodeSet = "0123456789".Substring(0 , CodeColor.Length);

			crntCodes = new int[UnlockCode.Length];
			for(int i=0;i<UnlockCode.Length;i++){
				crntCodes[i] = 0;
				codeColor[i].color = CodeColor[crntCodes[i]];
			}
		}else if(Type == LockType.Slider){
			foreach(Transform t in GetComponentsInChildren<Transform>(true)){
				if(t.name.IndexOf("_slider")==0){
					if(Sliders == null){
						Sliders = new Dictionary<int, Transform>();
					}
					int uid = int.Parse(t.name.Substring(7));
					Sliders[uid] = t.transform;
				}
			}
			crntCodes = new int[UnlockCode.Length];
			for(int i=0;i<UnlockCode.Length;i++){
				crntCodes[i] = 0;
				Sliders[i].localPosition = new Vector3(0,-0.03f,0);
			}
		}else if(Type == LockType.Mark){
			// Loads the Slot prefab and puts a copy under every "_button" child, keyed by the
			// number after the prefix. A missing prefab leaves Slots unset and is only logged.
			GameObject slotp = Resources.Load("Prefabs/"+Slot) as GameObject;
			if(slotp != null){
				Slots = new Dictionary<int, Transform>();
				SlotsEntry = new Dictionary<int, GetableScript>();
				foreach(Transform t in GetComponentsInChildren<Transform>(true)){
					if(t.name.IndexOf("_button")==0){
						int uid = int.Parse(t.name.Substring(7));
						GameObject slot = GameObject.Instantiate( slotp );
						slot.transform.SetParent(t,false);
						Slots[uid ] = t;
					}
				}
			}else{
				Debug.LogError("Not found slot prefab : "+Slot+":"+UnlockCode);
			}
		}
	}
	void Update(){
		// ロック解除アニメーション中はTWEEN終了待ち
		if(unlocking){
			// Besides the tween ending, an Erase or Fill target ends the wait at once.
			if(!Tween.TargetIsPlaying( gameObject, "Unlock" , true ) || (target != null && target.Opened == "Erase" ) || (target != null && target.Opened == "Fill") ){
				OnUnlocked();
			}
		}

	}
	public void OnSwitch(int id, GetableScript item){
		if(Type == LockType.Number || Type == LockType.Code){
			AudioScript.Play("SE_Switch");
			// Each press steps the code one place and wraps, so with CodeSet "ABC" the shown
			// character goes A, B, C, A.
			crntCodes[id] = (crntCodes[id]+1) % CodeSet.Length;
			codeText[id].text = CodeSet.Substring( crntCodes[id],1 );
		}else if(Type == LockType.Color){
			AudioScript.Play("SE_Switch");
			crntCodes[id] = (crntCodes[id]+1) % CodeSet.Length;
			codeColor[id].color = CodeColor[crntCodes[id]];
		}else if(Type == LockType.Slider){
			AudioScript.Play("SE_Switch");
			// Sliders have five stops, 0 to 4, spaced 0.015 apart from -0.03 up to 0.03 on local
			// y.
			crntCodes[id] = (crntCodes[id]+1) % 5;
			Sliders[id].localPosition = new Vector3(0,-0.03f+crntCodes[id]*0.06f/4.0f,0);
		}else if(Type == LockType.Mark){
			// A slot takes only an item named UnlockCode, and only while it is empty; once every
			// slot holds one, the lock opens.
			if(item != null && item.name == UnlockCode && SlotsEntry.ContainsKey(id) == false){
				AudioScript.Play("SE_PartsSet");
				SlotsEntry[id] = item;
				GameScript.Instance.PutItem(item , Slots[id]);
				item.transform.localPosition = Vector3.zero;
				item.transform.localRotation = Quaternion.identity;
				item.transform.localScale = Vector3.one;
				if(SlotsEntry.Count == Slots.Count){
					OnUnlock();
				}
			}
		}
	}

	void OnSubmit(){
		if(Type == LockType.Number || Type == LockType.Code || Type == LockType.Color){
			AudioScript.Play("SE_Switch");
			for(int i=0;i<UnlockCode.Length;i++){
				// Each position must show its UnlockCode character; the first mismatch leaves the
				// lock as it is.
				if(UnlockCode[i] != CodeSet[crntCodes[i]]){
					return;
				}
			}
			OnUnlock();
		}else if(Type == LockType.Slider){
			for(int i=0;i<UnlockCode.Length;i++){
				// Slider stops are compared as single digits, so an UnlockCode of "302" matches
				// stops 3, 0 and 2.
				if(UnlockCode[i] != crntCodes[i].ToString()[0]){
					return;
				}
			}
			OnUnlock();

		}
	}

	void OnUnlock(){
		// The two flags let the unlock sequence start only once. A Fill target plays the tween on
		// the parent object instead of this one.
		if(!unlock && unlocking == false ){
			if(target != null && target.Opened == "Fill" ){
				Tween.TargetPlayLabel( gameObject.transform.parent.gameObject, "Unlock" , true , true );
			}else{
				Tween.TargetPlayLabel( gameObject, "Unlock" , true , true );
			}
			unlocking = true;
			GameScript.Instance.OnUnlocked(Uid);
			AudioScript.Play("SE_KeyUnlock");
		}
	}
	// Tween終了処理
	void OnUnlocked(){
		// The lock is marked unlocked only when it has a target; the script is disabled either
		// way, which stops Update.
		if(target != null){
			unlock = true;
			unlocking = false;
			if(!GameScript.Instance.GetFocusItem()){
				FocusableScript.Back();
			}
			target.GroupOpen(true);
			// Colliders are switched off so the opened lock takes no more touches; a thing that is
			// its own lock (its target on its own object, such as the Safe) keeps them as they are.
			foreach(Collider col in GetComponentsInChildren<Collider>(true)){
				col.enabled &= target.gameObject == gameObject;
			}
		}
		enabled = false;
	}

	public bool TouchLock(GetableScript item, GameObject obj){
		if(!unlock){
			// "_buttonx" submits, and any other "_button" child switches the part whose number
			// follows the prefix. Without a submit button, each switch is checked at once.
			if(gameObject != obj && obj != null && obj.name.IndexOf("_button")==0){
				if(obj.name == "_buttonx"){
					OnSubmit();
				}else{
					string nos = obj.name.Substring(7);
					Debug.Log("BTN:"+nos);
					OnSwitch(int.Parse(nos), item);
					if(!existSubmit){
						OnSubmit();
					}
				}
			}else if(Type == LockType.Slider && gameObject != obj && obj != null && obj.name.IndexOf("_frame")==0 ){
				string nos = obj.name.Substring(6);
				Debug.Log("SLIDER:"+nos);
				OnSwitch(int.Parse(nos), item);
				OnSubmit();

			}else if(Type == LockType.KeyItem && item != null && item.name == UnlockCode){
				OnUnlock();
			}
			// Returns true while the lock is still locked, even if the touch changed nothing, and
			// false once it is unlocked.
			return true;
		}else{
			return false;
		}
	}

	public bool IsUnlock(){
		return unlock;
	}
}
