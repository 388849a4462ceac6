/*
 * Builds a Unity object hierarchy for a room from a parsed JSON dictionary. The constructor loads
 * the master thing definitions through Generater2.LoadMaster. CreateRoom then runs CreateThing
 * recursively: each node gets a prefab or empty object, a ThingScript, and focus, openable,
 * getable and lock components as its master entry defines them. CreateThing also sets the node's
 * transform and color and recurses into its "Parts", "Entrys" and "Locks" lists. Each created node
 * with a "Uid" key is stored in one shared uid dictionary, which CreateRoom returns after reading
 * the lighting values from uid 0. Color materials and the picture font are cached in fields across
 * calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



public class RoomScript
{
	/// <summary>
	/// Filled by GetCustomFont on the first "Pict" request and reused after that.
	/// </summary>
	Font pictFont;
	/// <summary>
	/// Loads the master thing definitions once per instance; GetThing lookups in CreateThing depend
	/// on this having run.
	/// </summary>
	public RoomScript()
	{
		var textAsset = Resources.Load("Data/masterJson") as TextAsset;
		Generater2.LoadMaster(textAsset.text);
	}

	/// <summary>
	/// Returns the text of a TextAsset at a Resources path, which Resources.Load takes without a
	/// file extension.
	/// </summary>
	public string LoadJson(string path)
	{
		var textAsset = Resources.Load(path) as TextAsset;
		return textAsset.text;
	}

	/// <summary>
	/// Builds the room from its root dictionary, then reads "Ambient" and "Intensity" (each
	/// defaults to 0.5) from the node stored under Uid 0. Uid 0 must be somewhere in the tree, or
	/// the uiddb lookup throws KeyNotFoundException.
	/// </summary>
	public Dictionary<int, ThingScript> CreateRoom(Dictionary<string, object> roomDic)
	{
		// Releases assets that nothing references anymore before the new room's prefabs are
		// loaded.
		Resources.UnloadUnusedAssets();
		var uiddb = new Dictionary<int, ThingScript> ();
		var res = CreateThing (null, null, roomDic, false, uiddb);
		var ambient = Lannedex.Util.JsonPath.getFloat (uiddb [0].raw, "Ambient", 0.5f);
		var intensity = Lannedex.Util.JsonPath.getFloat (uiddb [0].raw, "Intensity", 0.5f);
		// ambientIntensity stays at 1 and the ambient value scales the sky color instead; for
		// example, Ambient 0.5 gives a mid-grey sky and a reflection intensity of 0.5.
		RenderSettings.ambientIntensity = 1;
		RenderSettings.ambientSkyColor = Color.white * ambient;
		RenderSettings.reflectionIntensity = ambient;
		if (res != null) {
			// Transform.FindChild only searches direct children, so only a "Light" object directly
			// under the root object gets the intensity.
			var lightobj = res.gameObject.transform.FindChild("Light");
			if(lightobj!=null){
				var light = lightobj.GetComponent<Light>();
				light.intensity = intensity;
			}
		}
		return uiddb;
	}

	/// <summary>
	/// Copies list entries into x, y and z in order, and missing entries stay 0; for example, [1,
	/// 2] gives (1, 2, 0). A null list gives Vector3.zero, and more than three entries go past the
	/// Vector3 indexer's range.
	/// </summary>
	Vector3 GetVector3(List<object> list)
	{
		var res = Vector3.zero;
		if (list != null) {
			for (int i = 0; i<list.Count; i++) {
				res [i] = System.Convert.ToSingle(list[i]);
			}
		}
		return res;
	}

	/// <summary>
	/// Keyed by color name. A failed load is stored as null, so that name is not looked up in
	/// Resources again.
	/// </summary>
	SortedDictionary<string, Material> name2Material = new SortedDictionary<string, Material>();

	/// <summary>
	/// Walks this object and all its descendants, replacing each material whose name starts with
	/// "DefaultMaterial"; all other material slots keep their material.
	/// </summary>
	void SetColor(GameObject obj, Material mat)
	{
		var rend = obj.GetComponent<Renderer> ();
		if(rend!=null)
		{
			// Renderer.materials hands back an array, so the edited array has to be assigned back
			// to take effect, which happens only when a slot was replaced.
			var mats = rend.materials;
			bool found = false;
			for(int i=0; i<mats.Length; i++){
				if(mats[i].name.IndexOf("DefaultMaterial")==0){
					mats[i] = mat;
					found = true;
				}
			}
			if(found){
				rend.materials = mats;
			}
		}
		for (int i = 0; i < obj.transform.childCount; i++)
		{
			var child = obj.transform.GetChild(i);
			SetColor(child.gameObject, mat);
		}
	}

	/// <summary>
	/// Loads "Materials/&lt;color&gt;Material" the first time a name is asked for; for a missing
	/// material it logs an error and returns null.
	/// </summary>
	Material GetColor(string color)
	{
		if (!name2Material.ContainsKey (color)) {
			name2Material[color] = Resources.Load("Materials/"+color+"Material") as Material;
		}
		if (name2Material.ContainsKey (color) && name2Material[color]!=null) {
			return name2Material [color];
		}
		Debug.LogError ("Unknown Color:" + color);
		return null;
	}

	/// <summary>
	/// "Pict" is the only font name handled; any other name logs an error and returns null.
	/// </summary>
	Font GetCustomFont(string fontName)
	{
		switch (fontName) {
		case "Pict":
			if(pictFont==null)
			{
				pictFont = Resources.Load("Fonts/yspicfont") as Font;
			}
			return pictFont;
		default:
			Debug.LogError("Unknown Font:" + fontName);
			return null; 

		}
	}


	/// <summary>
	/// Returns null for a null dictionary, one without "Thing", or a shape with no prefab; in that
	/// case none of the node's children are built. isParts is true for children taken from "Parts"
	/// and "Locks".
	/// </summary>
	ThingScript CreateThing(GameObject parent, Dictionary<string, object> parentdic, Dictionary<string, object> dic, bool isParts, Dictionary<int, ThingScript> uiddb)
	{
		if (dic!=null && dic.ContainsKey("Thing")) {
			var thingname = dic ["Thing"].ToString ();
			var thing = Generater2.GetThing(thingname);
			// The shape comes from the node's "Shape", then from the master entry's "Shape", then
			// from the thing name; for example, {"Thing":"Box"} with no Shape anywhere loads
			// Prefabs/Box.
			var shape = 
				dic.ContainsKey("Shape")?dic["Shape"].ToString():
				thing.raw.ContainsKey("Shape")?thing.raw["Shape"].ToString():
				thingname;
			
			GameObject obj;
			// "None" makes an empty container object with no prefab.
			if(shape == "None"){
				obj = new GameObject();
			}else if(shape == "String" || shape == "Picture"){
				 
				// String and Picture nodes start as an empty holder; the text prefab is added
				// under it only when the node has a "String" key.
				obj = new GameObject();
				if(dic.ContainsKey("String"))
				{
					var str = dic ["String"].ToString ();

					var prefab = GameObject.Instantiate(Resources.Load("Prefabs/"+shape)) as GameObject;
					prefab.transform.SetParent(obj.transform, false);
					var text = obj.GetComponentInChildren<UnityEngine.UI.Text>();
					text.text = str;

					// Picks the text color for contrast with the parent's last material: an
					// average RGB of (0.2+0.3+0.4)/3 = 0.3 is at most 0.5 and gives white, a
					// higher average gives black. The parent is read here, so these nodes need
					// one.
					float bright = 1;

					var rend = parent.GetComponent<Renderer>();
					if(rend!=null && rend.materials.Length > 0){
						var col = rend.materials[rend.materials.Length-1].color;
						bright = (col.r+col.g+col.b)/3;
					}else{
					}
					text.color = bright<=0.5f? Color.white : Color.black;
				}
			}else{
				var prefabres = Resources.Load("Prefabs/"+shape) as GameObject;
				if(prefabres!=null){
					obj = GameObject.Instantiate(prefabres);
				}else{
					Debug.LogError("Not found thing : "+ shape + ":" + thingname);
					return null;
				}
			}
			// The thing name is the default object name; a "Name" key replaces it further down.
			obj.name = thingname;
			var thingscript = obj.AddComponent<ThingScript>();
			thingscript.isParts = isParts;
			thingscript.raw = dic;
            thingscript.info = thing;
			thingscript.uid = Lannedex.Util.JsonPath.getInt(dic,"Uid", -1);
			thingscript.group = Lannedex.Util.JsonPath.getInt(dic,"Group", 0);
			thingscript.outside = Lannedex.Util.JsonPath.getBool(dic,"Outside", false);

			// Each behaviour component is added only when the master info defines that behaviour,
			// and each one links back to this ThingScript.
			if(thing.focus!=null){
				thingscript.focus = obj.AddComponent<FocusableScript>();
				thingscript.focus.thing = thingscript;
				thingscript.focus.CenterOffset = thing.focus.center;
				thingscript.focus.FocusLength = thing.focus.length;
				thingscript.focus.FocusHeight = thing.focus.height;
				thingscript.focus.EventType = thing.focus.eventType;
			}
			if(thing.openable!=null){
				thingscript.openable = obj.AddComponent<OpenableScript>();
				thingscript.openable.thing = thingscript;
				thingscript.openable.openable = thing.openable;
			}
			if(thing.getable!=null)
			{
				thingscript.getable = obj.AddComponent<GetableScript>();
				thingscript.getable.thing = thingscript;
				thingscript.getable.getable = thing.getable;
			}
			object tmp;
			// Lock setup runs only when the master entry defines unlocks. A LockScript already on
			// the prefab is reused, with a warning logged.
			if(thing.unlocks!=null){
                thingscript.locks = obj.GetComponent<LockScript>();
                if(thingscript.locks==null)
                {
                    thingscript.locks = obj.AddComponent<LockScript>();
                }else{
                    Debug.LogWarning("Error:" + thing.name);
                }
				if(dic.TryGetValue("UnlockCode", out tmp)){
					thingscript.locks.UnlockCode = tmp.ToString();
                }
                if (dic.TryGetValue("Slot", out tmp))
                {
                    thingscript.locks.Slot = tmp.ToString();
                }
                if (dic.TryGetValue("CodeSet", out tmp))
                {
                    thingscript.locks.CodeSet = tmp.ToString();
                }
                // Each CodeColor entry is a color name, resolved through GetColor's material
                // cache.
                if (dic.TryGetValue("CodeColor", out tmp)){
                    var list = tmp as List<object> ;
                    if(list!=null && list.Count>0){
                        thingscript.locks.CodeColor = new Color[list.Count];
                        for (int i=0; i<list.Count; i++)
                        {
                            thingscript.locks.CodeColor[i] = GetColor(list[i].ToString()).color;
                        }
                    }

                }

                thingscript.locks.Uid = Lannedex.Util.JsonPath.getInt(dic,"Uid", -1);
                // Matches the CodeType prefix. "Number" forces the digits as the code set,
                // overriding any CodeSet key; "Code" reads CodeSet again, empty if absent; any
                // unknown prefix becomes KeyItem. Without a CodeType key, Type is left as it was.
                if (dic.TryGetValue("CodeType", out tmp)){
					var ctype = tmp.ToString();
                    if (ctype.IndexOf("Number")==0){
                        thingscript.locks.Type = LockScript.LockType.Number;
                        thingscript.locks.CodeSet = "0123456789";
                    }else if (ctype.IndexOf("Color")==0){
                        thingscript.locks.Type = LockScript.LockType.Color;
                    }else if (ctype.IndexOf("Slider")==0){
                        thingscript.locks.Type = LockScript.LockType.Slider;
                    }else if (ctype.IndexOf("Code")==0){

                        thingscript.locks.Type = LockScript.LockType.Code;
                        thingscript.locks.CodeSet = Lannedex.Util.JsonPath.getString(dic,"CodeSet", string.Empty);
                    }else if (ctype.IndexOf("Mark")==0){
                        thingscript.locks.Type = LockScript.LockType.Mark;
                    }else{
						thingscript.locks.Type = LockScript.LockType.KeyItem; 
                    }
                }

				// The font also goes to inactive Text children, because of the includeInactive
				// flag.
				if(dic.TryGetValue("Font", out tmp)){
					foreach(var text in obj.GetComponentsInChildren<UnityEngine.UI.Text>(true)){
						text.font = GetCustomFont(tmp.ToString());
					}
				}
				// Initialize runs only after every lock field is set. A lock on an openable thing
				// is then joined to it in both directions.
				thingscript.locks.Initialize();
                if (thingscript.openable != null)
                {
                    thingscript.openable.AddLock(thingscript.locks);
                    thingscript.locks.target = thingscript.openable;
                }
			}

			// Parenting with worldPositionStays false makes Pos, Rot and Scl below local to the
			// parent.
			if (parent != null) {
				obj.transform.SetParent(parent.transform, false);
			}

			if (dic.TryGetValue("Pos", out tmp)) {
				obj.transform.localPosition = GetVector3(tmp as List<object> );
			} else {
				obj.transform.localPosition = Vector3.zero;
			}
			if (dic.TryGetValue("Rot", out tmp)) {
				obj.transform.localRotation = Quaternion.Euler(GetVector3(tmp as List<object> ));
			} else {
				obj.transform.localRotation = Quaternion.identity;
			}
			if (dic.TryGetValue("Scl", out tmp)) {
				obj.transform.localScale = GetVector3(tmp as List<object> );
			} else {
				obj.transform.localScale = Vector3.one;
			}
			// "Under" moves the object up to its grandparent while keeping its world transform, so
			// it is placed relative to the parent but ends up as the parent's sibling.
			if (parent != null && dic.ContainsKey("Under")) {
				obj.transform.SetParent(parent.transform.parent, true);
			}
			// Color comes from the node itself, or else from the direct parent's own "Color" key,
			// which is a single level of inheritance.
			if (dic.TryGetValue("Color", out tmp) ||
				(parent != null && parentdic.TryGetValue("Color", out tmp))) {
				SetColor (obj, GetColor (tmp.ToString ()));
			}
			if (dic.TryGetValue("Name", out tmp)) {
				obj.name = tmp.ToString();
			}

			if (dic.TryGetValue("Parts", out tmp)) {
				var plist = tmp as List<object>;
				for(int i=0; plist!=null && i<plist.Count; i++){
					CreateThing(obj, dic, plist[i] as Dictionary<string, object>, true, uiddb);
				}
			}
			// Entries are not parts; each one not marked outside becomes a dependency of this
			// thing's openable.
			if (dic.TryGetValue("Entrys", out tmp)) {
				var plist = tmp as List<object>;
				for(int i=0; plist!=null && i<plist.Count; i++){
					var child = CreateThing(obj, dic, plist[i] as Dictionary<string, object>, false, uiddb);
					if(thingscript.openable!=null && child!=null&&!child.outside){
						thingscript.openable.AddDependency(child);
					}
				}
			}
			// A lock child that has no openable of its own locks this thing's openable instead.
			if (dic.TryGetValue("Locks", out tmp)) {
				var plist = tmp as List<object>;
				for(int i=0; plist!=null && i<plist.Count; i++){
					var child = CreateThing(obj, dic, plist[i] as Dictionary<string, object>, true, uiddb);
					if(thingscript.openable!=null && child!=null&&child.locks!=null&&child.openable==null){
						thingscript.openable.AddLock(child.locks);
                        child.locks.target = thingscript.openable;
                    }
				}
			}
			// This runs after the children are built, so for a repeated Uid the last registration
			// wins, and a parent replaces a child with the same Uid.
			if(dic.ContainsKey("Uid")){
				uiddb[Lannedex.Util.JsonPath.getInt(dic,"Uid", 0)] = thingscript;
			}
			// The event fires only once the whole subtree is built and placed.
			if (dic.TryGetValue("Event", out tmp)) {
				GameScript.Instance.GameEvent(obj, tmp.ToString());
			}
			return thingscript;
		}
		return null;
	}


}
