/*
 * Moves an object between its saved closed pose and an offset open pose, blocked by a list of
 * locks, and shows or hides the things that depend on it. Requests come in through Action or
 * GroupOpen, which apply to every openable in the same thing group. Open calls PreOpen or
 * PreClose, Update eases openValue toward 0 or 1, and PostOpen or PostClose finishes the move. Two
 * static lists are shared by all instances: crntOpenables holds objects opened and still closable,
 * and actionOpenables holds those in motion, which IsBusy reports. The static close helpers walk
 * crntOpenables to shut other open objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lannedex.Util;

using static Generater2;

public class OpenableScript : MonoBehaviour {
	
	public List<LockScript>	Locks;				// カギスクリプト(開ける条件)
	
	public ThingScript thing;
	public ThingInfo.Openable openable;
	
	public Vector3 OpenPosition { get {	return openable.position; } }
	public Vector3 OpenRotation {  get { return openable.rotation; } }
	public string Opened {	get { return openable.opened; } }
	/// <summary>
	/// False means dependents are hidden while closed and shown only from the moment opening
	/// starts.
	/// </summary>
	public bool CloseVisible { get { return openable.raw.getBool( "CloseVisible", false ); } }
	
	
	bool isOpen;			// 開いているかフラグ
	/// <summary>
	/// Runs from 0 (closed pose) to 1 (open pose); InAction treats any value strictly between as
	/// moving.
	/// </summary>
	float openValue;		// 開閉比率
	
	
	//-------------------------------------------------------------------------

	static List<OpenableScript> crntOpenables = new List<OpenableScript>( );
	/// <summary>
	/// Objects currently animating; while this list is not empty, IsBusy is true.
	/// </summary>
	static List<OpenableScript> actionOpenables = new List<OpenableScript>( );
	
	/// <summary>
	/// Empties both shared lists without changing any instance's own state.
	/// </summary>
	public static void Clear( ) {
		
		crntOpenables.Clear( );
		actionOpenables.Clear( );
	}
	
	public static bool IsBusy { 
		get { return actionOpenables.Count != 0; }
 	}
	
	
	/// <summary>
	/// Logs each object still in motion as an error and forgets them all, so IsBusy turns false
	/// while their animations carry on.
	/// </summary>
	public static void AbortClose( ) {
		
		foreach( OpenableScript openable in actionOpenables ) {
			if( openable != null && openable.gameObject != null ) {
				Debug.LogError( "AbortClose:" + openable.gameObject.name );
			}
		}
		
		actionOpenables.Clear( );
	}
	
	//-------------------------------------------------------------------------

	
	void Start( ) {
		
		isOpen = false;
		openValue = 0;
		// With hidden closed contents, dependents are deactivated at start; otherwise the thing
		// shows its shadow while closed.
		if( !CloseVisible ) {
			DispDependency( false );
		}
		if( CloseVisible ) thing.ShowShadow( !isOpen );
		
		// The component stays disabled so that Update runs only during an open or close.
		enabled = false;
	}
	
	
	void Update( ) {
		
		// A rate of 4 per second makes a full open or close take 0.25 s.
		UpdateStep( Time.deltaTime * 4f );
	}
	
	void UpdateStep( float tm ) {
		
		float target = isOpen ? 1f : 0f;
		if( target != openValue )
		{
			if( target < openValue ) {
				openValue -= tm;
			} else if( target > openValue ) {
				openValue += tm;
			}
			
			// An overshoot snaps to the target, e.g. 0.9 plus a step of 0.2 gives 1.1, which
			// becomes 1.
			if( openValue < 0f || openValue > 1f ) openValue = target;
			
			// The pose is the one saved in PreOpen plus the open offsets scaled by openValue, so 0
			// restores that saved pose exactly.
			transform.localPosition = orgPosition + openValue * OpenPosition;
			transform.localRotation = Quaternion.Euler( orgRotation + openValue * OpenRotation );
		}
		
		// On reaching the target the finish step runs once, and disabling stops further Update
		// calls.
		if( target == openValue )
		{
			if( isOpen ) {
				PostOpen( );
			} else {
				PostClose( );
			}
			
			enabled = false;
		}
	}
	
	
	void OnDisable( ) {
		
		if( actionOpenables.Contains( this ) ) {
			// If disabled mid-motion, a step of 2 is larger than any remaining distance, so the
			// move snaps to its end and the finish step runs at once.
			UpdateStep( 2f );
		}
	}
	
	
	/// <summary>
	/// Leaving the shared lists stops the static walks from reaching a destroyed instance and keeps
	/// IsBusy from staying true.
	/// </summary>
	void OnDestroy( ) {
		
		if( actionOpenables.Contains( this ) ) {
			actionOpenables.Remove( this );
		}
		if( crntOpenables.Contains( this ) ) {
			crntOpenables.Remove( this );
		}
	}
	
	
	Vector3 orgPosition, orgRotation;

	/// <summary>
	/// Saves the current pose as the closed pose, shows dependents and hides the shadow before the
	/// animation starts.
	/// </summary>
	void PreOpen( ) {
		
		isOpen = true;
		
		actionOpenables.Add( this );
		orgPosition = transform.localPosition;
		orgRotation = transform.localRotation.eulerAngles;
		DispDependency( true);
		thing.ShowShadow( !isOpen );
		
		
		// The raw OpenSE entry picks the sound and "None" silences it; with no entry the default
		// locker sound plays.
		if( openable.raw.ContainsKey( "OpenSE" ) ) {
			if( openable.raw["OpenSE"].ToString( ) != "None" ) {
				AudioScript.Play( openable.raw["OpenSE"].ToString( ) );
			}
		} else {
			AudioScript.Play( "SE_LockerOpen" );
		}
		
		crntOpenables.Add( this );
		enabled = true;
	}
	
	void PreClose( ) {
		
		// Only objects still in crntOpenables can close; one that PostOpen removed because of an
		// Opened mode stays open.
		if( crntOpenables.Contains( this ) ) {
			isOpen = false;
			
			crntOpenables.Remove( this );
			
			actionOpenables.Add( this );
			// CloseSE picks the sound or, as "None", silences it. If only PostCloseSE is set, the
			// sound waits for PostClose; with neither entry the default plays.
			if( openable.raw.ContainsKey( "CloseSE" ) ) {
				if( openable.raw["CloseSE"].ToString( ) != "None" ) {
					AudioScript.Play( openable.raw["CloseSE"].ToString( ) );
				}
			} else if( !openable.raw.ContainsKey( "PostCloseSE" ) ) {
				AudioScript.Play( "SE_LockerClose" );
			}
			
			enabled = true;
		}
	}
	
	void PostOpen( ) {
		
		if( actionOpenables.Contains( this ) ) {
			actionOpenables.Remove( this );
		}
		
		// A non-empty Opened mode takes the object out of crntOpenables, so the close helpers skip
		// it. Only "Swap" does more: it calls DoGet(true) on the first dependent that has a
		// getable.
		if( !string.IsNullOrEmpty( Opened ) ) {
			crntOpenables.Remove( this );
			
			switch( Opened ) {
				case "Once":
					break;
				case "Erase":
					break;
					
				case "Fill":
					break;
				
				
				case "Swap":
					if( dependency != null ) {
						foreach( var d in dependency ) {
							if( d != null && d.getable != null ) {
								d.getable.DoGet( true );
								break;
							}
						}
					}
					break;
			}
		}
	}
	
	void PostClose( ) {

		if( actionOpenables.Contains( this ) ) {
			actionOpenables.Remove( this );
		}
		if( openable.raw.ContainsKey( "PostCloseSE" ) ) {
			AudioScript.Play( openable.raw["PostCloseSE"].ToString( ) );
		}
		// Dependents are hidden only after the close finishes, so they stay visible while it
		// animates.
		if( !CloseVisible ) {
			DispDependency( false );
			thing.ShowShadow( !isOpen );
		}
	}
	
	List<ThingScript> dependency;		// 依存する物体
	
	/// <summary>
	/// Things flagged outside are never added. Added things get this object as owner, and the list
	/// is created on the first add.
	/// </summary>
	public void AddDependency( ThingScript obj ) {
		
		if( !obj.outside ) {
			if( dependency == null ) {
				dependency = new List<ThingScript>( );
			}
			obj.owner = this;
			dependency.Add( obj );
		}
	}
	
	public void RemoveDependency( ThingScript obj ) {
		
		if( dependency != null ) {
			dependency.Remove( obj );
			obj.owner = null;
		}
	}
	
	/// <summary>
	/// Sets each dependent active or inactive. When showing, a dependent with no getable and a uid
	/// of 0 or more passes its uid to GameScript.ProgressKeyLockArr.
	/// </summary>
	void DispDependency( bool disp) {
		
		if( dependency != null ) {
			foreach( ThingScript d in dependency ) {
				if( d != null && d.gameObject ) {
					d.gameObject.SetActive( disp );
					if( disp && (d.getable == null) && ( d.uid >= 0 ) ) {
						GameScript.Instance.ProgressKeyLockArr( d.uid, false );
					}
				}
			}
		}
	}
	
	public void AddLock( LockScript ls ) {
		
		if( Locks == null ) {
			Locks = new List<LockScript>( );
		}
		Locks.Add( ls );
	}
	
	
	//-------------------------------------------------------------------------
	
	public bool CanGroupOpen( ) {
		
		// With a group above 0, every openable in the group must pass its locks as well as this
		// one; otherwise only this object's locks are checked.
		if( thing != null && thing.group > 0 ) {
			List<ThingScript> list = thing.GetGroupList( thing.group );
			
			foreach( ThingScript ts in list ) {
				OpenableScript openable = ts.GetComponent<OpenableScript>( );
				if( openable != null && !openable.CanOpen( ) ) {
					return false;
				}
			}
		}
		
		return CanOpen( );
	}
	
	/// <summary>
	/// True when there are no locks or when each lock reports unlocked.
	/// </summary>
	bool CanOpen( ) {
		
		if( Locks != null ) {
			foreach( LockScript lockScript in Locks ) {
				if( !lockScript.IsUnlock( ) ) {
					return false;
				}
			}
		}
		
		return true;
	}
	
	public bool FindGroupDependency( ThingScript sthing ) {
		
		// Checks whether sthing is a dependent of any group member, or of this object alone when
		// it has no group.
		if( thing != null && thing.group > 0 ) {
			List<ThingScript> list = thing.GetGroupList( thing.group );
			
			foreach( ThingScript ts in list ) {
				OpenableScript openable = ts.GetComponent<OpenableScript>( );
				if( openable != null && openable.dependency != null &&
					openable.dependency.IndexOf( sthing ) >= 0
				) {
					return true;
				}
			}
			return false;
		}
		else {
			return (dependency != null) && (dependency.IndexOf( sthing ) >= 0);
		}
	}
	
	public bool GroupOpen( bool open ) {
		
		// Acts only when the wanted state differs from this object's state and the whole group can
		// open. Opening first closes one open sibling. It returns true once requests are sent,
		// even if members in motion ignore them.
		if( isOpen != open && CanGroupOpen( ) ) {
			if( open ) {
				CloseBrother( );
			}
			
			if( thing != null && thing.group > 0 ) {
				List<ThingScript> list = thing.GetGroupList( thing.group );
				
				foreach( ThingScript ts in list ) {
					OpenableScript openable = ts.GetComponent<OpenableScript>( );
					if( openable != null ) {
						openable.Open( open );
					}
				}
			}
			else {
				Open( open );
			}
			
			return true;
		}
		return false;
	}
	
	public bool IsInfluenceFocus( FocusableScript focus ) {
		
		// True when any dependent belongs to the given focus.
		if( dependency != null ) {
			foreach( ThingScript d in dependency ) {
				if( d.focus == focus ) {
					return true;
				}
			}
		}
		return false;
	}
	
	public bool IsGroupInfluenceFocus( FocusableScript focus ) {
		
		if( thing != null && thing.group > 0 ) {
			List<ThingScript> list = thing.GetGroupList( thing.group );
			
			foreach( ThingScript ts in list ) {
				OpenableScript openable = ts.GetComponent<OpenableScript>( );
				if( openable != null && openable.IsInfluenceFocus( focus ) ) {
					return true;
				}
			}
			return false;
		}
		else {
			return IsInfluenceFocus( focus );
		}
		
	}
	
	void Open( bool open ) {
		
		// Ignored while moving (openValue strictly between 0 and 1) or when already in the
		// requested state.
		if( openValue == 0 || openValue == 1f) {
			if( isOpen != open ) {
				if( open ) {
					PreOpen( );
				} else {
					PreClose( );
				}
			}
		}
	}
	
	public bool InAction( ) {
		
		return 0 < openValue && openValue < 1f;
	}
	
	public bool IsOpen( ) {
		
		return isOpen;
	}
	
	public bool Action( bool isItem ) {
		// Returns false while moving. The first locked lock with a FocusableScript stops the
		// action: item use then returns true with no change, and otherwise focus moves to that
		// lock. Locked locks without one are passed over here, but CanGroupOpen still refuses to
		// open.
		if( !InAction( ) ) {
			if( Locks != null ) {
				for( int i = 0 ; i < Locks.Count; i++ ) {
					
					if( !Locks[i].IsUnlock( ) ) {
						FocusableScript focus = Locks[i].GetComponent<FocusableScript>( );
						if( focus != null ) {
							if( isItem ) {
								return true;
							}
							return focus.ChangeFocus( );
						}
					}
				}
			}
			
			return GroupOpen( !IsOpen( ) );
		}
		
		return false;
	}
	
	//-------------------------------------------------------------------------
	// FocusableScript が共通のものを群とし、
	// 開いている物変数 crntOpenables を閉じる
	
	
	public void CloseBrother( ) {
		
		// Closes at most one open object under the same nearest FocusableScript, skipping any
		// whose group holds this thing as a dependent. The break right after is needed because
		// closing removes the entry from crntOpenables, the list being walked.
		FocusableScript focus = GetComponentInParent<FocusableScript>( );
		
		if( focus != null ) {
			foreach( OpenableScript crnt in crntOpenables ) {
				if( crnt != null &&
				    focus == crnt.GetComponentInParent<FocusableScript>( ) &&
 					!crnt.FindGroupDependency( thing )
				) {
					crnt.GroupOpen( false );
					break;
				}
			}
		}
	}
	
	public static void CloseExceptFocusable(FocusableScript focus) {

		if( focus != null ) {
			// Open objects above the focus in the hierarchy are never closed.
			List<OpenableScript> mylist = new List<OpenableScript>( focus.GetComponentsInParent<OpenableScript>( ) );
			bool crntAction = true;
			
			// マルチ開放いりくみ対応のこえ
			for( int limit = 0; limit < 10 && crntAction; limit++ ) {
				crntAction = false;
				
				foreach( OpenableScript crnt in crntOpenables ) {
					if( crnt != null 
						&& mylist.IndexOf( crnt ) < 0
						&& focus != crnt.GetComponentInParent<FocusableScript>( )
						&& !crnt.IsGroupInfluenceFocus( focus )
					) {
						if( crnt.GroupOpen( false ) ) {
							crntAction = true;
							break;
						}
					}
				}
			}
			
			if( crntAction ) {
				Debug.LogError( "!!" );
			}
		}
		else {
			// With no focus, only the first open object that accepts the close request is closed.
			foreach( OpenableScript crnt in crntOpenables ) {
				if( crnt != null ) {
					if( crnt.GroupOpen( false ) ) {
						break;
					}
				}
			}
		}
	}
	
	public static void CloseItem( ) {
		
		// Closes the first open object whose parent GetableScript has isGet set.
		foreach( OpenableScript crnt in crntOpenables ) {
			if( crnt != null ) {
				GetableScript getable = crnt.GetComponentInParent<GetableScript>( );
				if( getable != null ) {
					if( getable.isGet ) {
						crnt.GroupOpen( false );
						break;
					}
				}
			}
		}
	}

}
