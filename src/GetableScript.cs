/*
 * Wraps a collectable scene object: its properties expose placement values from the Getable data,
 * with frame and zoom settings read from the raw map under fixed defaults. DoGet hands the object
 * to GameScript once and detaches it from its owner.
 */
using UnityEngine;

public class GetableScript : MonoBehaviour {

	public bool isGet = false;
	public ThingScript thing;
	public Generater2.ThingInfo.Getable getable;

	public Vector3 Center{
		get {return getable.center;}
	}
	public Vector3 Rotation{
		get {return getable.rotation;}
	}
	public float Scale{
		get {return getable.scale;}
	}
	public Vector3 FrameOffset{
		get {
			return Lannedex.Util.JsonPath.getVector3(getable.raw,"FrameOffset", Vector3.zero);
		}
	}
	public Vector3 FrameRotation{
		get {
			return Lannedex.Util.JsonPath.getVector3(getable.raw,"FrameRotation", Vector3.zero);
		}
	}
	public float ZoomScale{
		get {
			// Falls back to the Getable scale when the raw data has no ZoomScale entry.
			return Lannedex.Util.JsonPath.getFloat(getable.raw,"ZoomScale", getable.scale);
		}
	}

	public void PlayGetSound(){
		object se;
		if( getable.raw.TryGetValue("GetSE", out se) ){
			AudioScript.Play( se.ToString() );
		}else{
			AudioScript.Play( "SE_PartsSet" );
		}
	}

	public bool DoGet(bool isSwap = false){
		// isGet is checked first, so GetItem is not called again once the object is collected; a
		// false from GetItem leaves it uncollected.
		if(!isGet && GameScript.Instance.GetItem(this, isSwap)){
			isGet = true;
			if(thing.owner != null){
				thing.owner.RemoveDependency(thing);
			}
			Debug.Log("GET:"+gameObject.name);
			return true;
		}
		return false;
	}

	public bool IsRemovable(){
		// The search includes inactive children and this object itself; any thing with a uid of 0
		// or more makes it non-removable.
		foreach(ThingScript t in GetComponentsInChildren<ThingScript>(true)){
			if(t.uid >= 0){
				return false;
			}
		}
		return true;
	}
}
