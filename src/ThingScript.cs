/*
 * Sits on every room object built by RoomScript, holding its master info, raw JSON, uid, group and
 * links to its optional behaviour components. Pointer clicks go to ThingClick, which looks at the
 * held item, the item slot and FocusableScript's current focus. From there it changes focus,
 * passes the click to another thing, or calls TouchAction. TouchAction tries the lock, openable
 * and getable actions in order and passes unhandled outside things up to their parent. Helper
 * methods walk the transform hierarchy upward or search child components.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.EventSystems;

public class ThingScript : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IDragHandler, IDropHandler
{
    public bool isParts;
    public bool outside;
    public int group;
    public Generater2.ThingInfo info;
    public Dictionary<string, object> raw; 
    public int uid;
	public FocusableScript focus;
	public OpenableScript openable;
	public GetableScript getable;
    public LockScript locks;
    public OpenableScript owner;

	/// <summary>
	/// Climbs while this object is a part or its master entry has "Rootable", and returns the first
	/// ancestor that is neither. Returns null when the climb reaches an object with no ThingScript
	/// or no parent.
	/// </summary>
	public ThingScript GetPartsRoot()
	{
		if (isParts || info.raw.ContainsKey ("Rootable")) {
			if (transform.parent != null) {
				var parentscript = transform.parent.GetComponent<ThingScript> ();
				if (parentscript != null) {
					return parentscript.GetPartsRoot ();
				}
			}
			return null;
		} else
			return this;
	}

	/// <summary>
	/// Collects the parts with this group id whose parts root is the same as this one, leaving out
	/// parts that belong to a nested root.
	/// </summary>
	public List<ThingScript> GetGroupList(int gid)
	{
		var res = new List<ThingScript> ();
		var root = GetPartsRoot ();
		foreach (var thing in root.GetComponentsInChildren<ThingScript>()) {
			if(thing.isParts && thing.group == gid && thing.GetPartsRoot()==root){
				res.Add(thing);
			}
		}
		return res;
	}

	/// <summary>
	/// Only direct children named "Shadow" or "RShadow" are switched.
	/// </summary>
	public void ShowShadow(bool show)
	{
		foreach (Transform  child in this.gameObject.transform) {
			if(child.name == "Shadow" || child.name == "RShadow"){
				child.gameObject.SetActive(show);
			}
		}
	}

	public void SetAllOpenable(bool open)
	{
		foreach (var item in this.gameObject.GetComponentsInChildren<OpenableScript>(true)) {
			item.GroupOpen(open);
		}
	}

	/// <summary>
	/// res is overwritten at every level on the way up, so the outermost FocusableScript is
	/// returned, not the nearest one.
	/// </summary>
	public FocusableScript GetRootFocusable()
	{
		FocusableScript res = null;
		for(var obj = transform; obj!=null; obj = obj.transform.parent)
		{
			var scr = obj.gameObject.GetComponent<FocusableScript>();
			if(scr!=null){
				res = scr;
			}
		}
		return res;
	}

	public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        GameScript.Instance.OnFocusDrag(eventData);
    }

    public void OnDrop(UnityEngine.EventSystems.PointerEventData eventData)
    {
        GameScript.Instance.OnFocusDrop(eventData);
    }


	/// <summary>
	/// Each step returns once it handles the touch. A lock touch ends things only for parts. With
	/// an item held, the openable goes first, then the getable. Otherwise the parts root is picked
	/// up unless it is the current focus, then the openable is toggled. An unhandled outside thing
	/// passes the touch to its parent.
	/// </summary>
	void TouchAction(bool isItemFocusMode, GameObject clickObject, PointerEventData eventData)
	{
		if (locks != null && locks.TouchLock(GameScript.Instance.GetUseItem(), clickObject) && isParts) {
			return;
		}
		if (isItemFocusMode)
		{
			if (openable != null && openable.Action(isItemFocusMode))
			{
				return;
			}
			if (getable != null && getable.DoGet(false))
			{
				return;
			}
		}
		else
		{
			if (FocusableScript.GetCurrent () != null) {
				var root = GetPartsRoot();
				if(FocusableScript.GetCurrent().gameObject != root.gameObject
					&& root.getable!=null){
					if(root.getable.DoGet(false)){
						return;
					}
				}
			}else{
				var thing = GetPartsRoot();
				if(thing.getable!=null){
					if(thing.getable.DoGet(false)){
						return;
					}
				}
			}
			if (openable != null && !openable.InAction())
			{
				// When the openable is already open, a child lying along the touch ray gets the
				// click first, so touching contents does not close their container.
				if (openable.IsOpen() && NearTouchCheck(eventData, this.gameObject)) {
					return;
				} else if (openable.Action(isItemFocusMode)) {
					return;
				}
			}
		}
		if (outside) {
			var parent = this.transform.parent != null ? this.transform.parent.GetComponent<ThingScript>() : null;
			if (parent != null && parent!=this) {
				parent.TouchAction (isItemFocusMode, clickObject, eventData);
			}	
		}
	}
    
	public void OnPointerDown (PointerEventData eventData)
	{
		
	}
	
	public void OnPointerClick (PointerEventData eventData)
	{
		ThingClick (eventData, eventData.pointerPressRaycast.gameObject);
    }
	
	public ThingScript FindThingInParent(string name)
	{
		// Compares against the master thing name in raw, not the object name, which "Name" may
		// have changed.
		if (name == raw ["Thing"].ToString ()) {
			return this;
		} else if (this.transform.parent != null) {
			var parentscript = this.transform.parent.GetComponent<ThingScript>();
			if(parentscript!=null){
				return parentscript.FindThingInParent(name);
			}
		}
		return null;
	}

	/// <summary>
	/// A child counts as hit when its center is within 10 degrees of the touch direction and a
	/// camera ray toward that center first hits a collider under that child; the click is then
	/// passed to the child.
	/// </summary>
	bool NearChildTouchCheck(PointerEventData eventData, Vector3 campos, Vector3 touchvec, ThingScript entry, GameObject target)
	{
		var epos = entry.transform.position;
		var evec = (epos-campos).normalized;
		if (Vector3.Angle (touchvec, evec) < 10) {
			RaycastHit touchRayRes;
			if(Physics.Raycast(new Ray(campos, evec), out touchRayRes)){
				var targetCol = touchRayRes.collider.transform;
				if(targetCol.IsChildOf(entry.transform)){
					entry.ThingClick (eventData, targetCol.gameObject);
					return true;
				}
			}
		}
		return false;
	}

	bool NearTouchCheck(PointerEventData eventData, GameObject target)
	{
		if (eventData != null) {
			var campos = (eventData.pressEventCamera != null ? eventData.pressEventCamera : Camera.main).transform.position;
			var targetPos = eventData.pointerPressRaycast.worldPosition;
			var touchvec = (targetPos - campos).normalized;
			foreach (var entry in target.GetComponentsInChildren<GetableScript>()) {
				if (entry.gameObject != target && NearChildTouchCheck (eventData, campos, touchvec, entry.thing, target)) {
					Debug.Log ("NearTouchCheck:GetableScript");
					return true;
				}
			}
			foreach (var entry in target.GetComponentsInChildren<OpenableScript>()) {
				if (entry.gameObject != target && NearChildTouchCheck (eventData, campos, touchvec, entry.thing, target)) {
					Debug.Log ("NearTouchCheck:OpenableScript");
					return true;
				}
			}
			foreach (var entry in target.GetComponentsInChildren<FocusableScript>()) {
				if (entry.gameObject != target && NearChildTouchCheck (eventData, campos, touchvec, entry.thing, target)) {
					
					Debug.Log ("NearTouchCheck:FocusableScript");
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The checks run in order: a busy openable stops the click, and a pending drop uses it up,
	/// before any focus handling starts.
	/// </summary>
	public void ThingClick (PointerEventData eventData, GameObject target)
	{
        if (OpenableScript.IsBusy)
        {
            Debug.Log("Is Openable Byssy...");
            return;
        }
        if (GameScript.Instance.Drop(eventData))
        {

            return;
        }
        var glfocus = GameScript.Instance.GetFocusItem ();
		var currentFocus = FocusableScript.GetCurrent ();
        Debug.Log("ThingClick:" + this.name);
        if (glfocus != null)
        {
            TouchAction(true, target, eventData); //アイテムクリック
        }else if (GameScript.Instance.IsInItemSlot(this))
        {
            Debug.Log("IsInItemSlot : TouchAction");

        }
        else if (currentFocus == null)
		{
			var root = GetRootFocusable();
            if(root!=null)
            {
                root.SetFocus();            
            }
			else
			{
                if (getable != null)
                {
                    Debug.Log("Room Direct : TouchAction");
                    TouchAction(false, target, eventData);
                }
                else if (eventData != null)
                {
                    var campos = (eventData.pressEventCamera != null ? eventData.pressEventCamera : Camera.main).transform.position;
                    var targetPos = eventData.pointerPressRaycast.worldPosition;
                    var touchvec = targetPos - campos;
                    RaycastHit touchRayRes;
                    // When nothing here handles the click, a 0.5-radius sphere cast from the
                    // camera looks for a nearby thing. The call passes null eventData, so the
                    // target cannot start this cast again.
                    if (Physics.SphereCast(campos, 0.5f, touchvec.normalized, out touchRayRes))
                    {
                        if (eventData.pointerCurrentRaycast.gameObject != touchRayRes.collider.gameObject)
                        {
                            var thingScript = touchRayRes.collider.gameObject.GetComponent<ThingScript>();
                            if (thingScript != null)
                            {
                                thingScript.ThingClick(null, touchRayRes.collider.gameObject);
                            }
                        }
                    }
                }
            }
		}
        else if (FocusableScript.IsCrntChildOf(this.transform))
        {
            // Inside the current focus, a part under both a getable and a lock passes the click to
            // its parts root. Any other thing first lets an enclosing FocusableScript change the
            // focus.
            var getableScr = GetComponentInParent<GetableScript>();
            var lockScr = GetComponentInParent<LockScript>();
            if (getableScr != null && lockScr != null)
            {
				var objPrepart = GetPartsRoot();
				if (objPrepart != this) {	
					objPrepart.ThingClick(eventData, target);         
					return;
				}
            }
            else
            {
                var focusableScr = GetComponentInParent<FocusableScript>();
                if (focusableScr != null && focusableScr.ChangeFocus())
                {
                    return;
                }
            }
			Debug.Log ("TouchAction");
			TouchAction(false, target, eventData);
		}else{
            // For a click outside the current focus, going back is chosen when the back focusable
            // lies under this object. If the current focus is a lock and this thing is neither
            // getable nor a lock, it only logs.
            var bscript = FocusableScript.GetBackFocusable();
			var rootObj = GetRootFocusable();
			if(bscript != null && bscript.IsChildOf(this.transform)){
				if(currentFocus.thing.locks!=null && getable==null&&locks==null){
					Debug.Log("LOCKFOCUS:"+currentFocus.name);
				}else{
					FocusableScript.Back();
					var fscr = GetComponentInParent<FocusableScript>();
					if (fscr != null) {
						fscr.ChangeFocus ();
					}
				}
			}
			else if(rootObj!=null){
				rootObj.SetFocus();
			}else{
                if (getable)
                {
					Debug.Log ("Room Direct Othe Focus: TouchAction");
					TouchAction(false, target, eventData);
				}else if(eventData!=null){
					NearTouchCheck(eventData, currentFocus.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Only this object's own colliders are changed. When disabling, a LockScript that is still
	/// locked keeps its colliders on, so it stays clickable.
	/// </summary>
	public static void SetColliderEnable(GameObject obj, bool enable)
	{
		if (enable) {
			foreach (var c in obj.GetComponents<Collider>()) {
				c.enabled = true;
			}
		} else {
			var lockScr = obj.GetComponent<LockScript>();
			if (lockScr==null || lockScr.IsUnlock()) {
				foreach (var c in obj.GetComponents<Collider>()) {
					c.enabled = false;
				}
			}
		}

	}
}
