/*
 * Keeps one shared camera focus for the whole scene in static state: the focused FocusableScript,
 * a 45-degree step direction and a pan offset used when nothing is focused, and a list of objects
 * hidden for blocking the camera. Every focus change goes through SetCrntFocus, which swaps which
 * object has its colliders disabled, marks the camera as moving and closes openables. The static
 * SetCamera is then called each frame with a lerp factor and either eases toward the focused
 * object's viewpoint or circles the origin. When the eased camera arrives, the focused object's
 * EventType is raised once, and Clear resets all shared state.
 */
using UnityEngine;
using System.Collections.Generic;

public class FocusableScript : MonoBehaviour {
    /// <summary>
    /// Set on each focus change and cleared in the instance SetCamera once the camera is within
    /// 0.01 of its target, so the arrival event fires only once per change.
    /// </summary>
    private static bool cameraMoving = false;
    private static FocusableScript crntFocusable = null;
    private static List<GameObject> colliderList = new List<GameObject>();
    public float FocusHeight;
    public float FocusLength;
    public Vector3 CenterOffset;
    public string EventType;

    public ThingScript thing;
    /// <summary>
    /// Count of 45-degree steps around the origin used when nothing is focused; it is never
    /// wrapped, which is harmless because it only reaches sin and cos, e.g. 2 and 10 both give 90
    /// degrees.
    /// </summary>
    private static int crntDir = 0;

    private static float panValue = 0.0f;	// 左右移動
    public static void Clear() {
        crntFocusable = null;
        crntDir = 0;
        panValue = 0.0f;
        crntCollider = false;
        cameraMoving = false;
        colliderList.Clear();
    }
    private Vector3 CameraPos() {
        Vector3 center = transform.position + (transform.rotation * CenterOffset);
        float wr = transform.rotation.eulerAngles.y;
        // The camera sits FocusLength out along the object's yaw from the offset center and
        // FocusHeight above it; with yaw 90 and FocusLength 3 it is 3 units toward +x of the
        // center.
        return new Vector3(center.x + Mathf.Sin(Mathf.PI * wr / 180f) * FocusLength, center.y + FocusHeight, center.z + Mathf.Cos(Mathf.PI * wr / 180f) * FocusLength);
    }
    public void SetCamera(Transform camtrans, float maxEyeHeight, float lerp) {
        // Set by HitCamera when the camera touches something it could not hide; the camera then
        // stays put until a focus change, Back or PanTarget clears it.
        if (crntCollider) return;
        Vector3 center = transform.position + (transform.rotation * CenterOffset);
        Vector3 pos = CameraPos();
        // 高さを制限
        Vector3 pspos = new Vector3(pos.x, Mathf.Min(pos.y, maxEyeHeight), pos.z);
        camtrans.position = Vector3.Lerp(camtrans.position, pspos, lerp);
        // LookRotation needs a non-zero direction, so rotation is skipped when the target point
        // coincides with the center.
        if ((center - pspos).magnitude > 0.0f) {
            camtrans.rotation = Quaternion.Lerp(camtrans.rotation, Quaternion.LookRotation(center - pspos), lerp);
        }

        if (cameraMoving) {
            // Lerp only approaches the target, so within 0.01 the camera is snapped onto it and
            // the event is raised once.
            if ((camtrans.position - pspos).magnitude < 0.01f) {
                camtrans.position = pspos;
                cameraMoving = false;
                if (!string.IsNullOrEmpty(EventType)) {
                    GameScript.Instance.GameEvent(gameObject, EventType);
                }
            }
        }
    }
    public static bool IsCameraMoving() {
        return crntFocusable != null && cameraMoving;
    }
    public static void SetCamera(Transform camtrans, float lerp) {
        if (crntFocusable != null) {
            crntFocusable.SetCamera(camtrans, 2.25f, lerp);
        }
        else {
            // パン移動
            float wr = (crntDir + panValue) * 45.0f;
            // The unfocused camera orbits the origin at radius 2 and height 1.8, looking at a
            // point 1.6 high; panValue adds a fractional step, e.g. crntDir 1 with panValue 0.5
            // gives 67.5 degrees.
            float length = 2.0f;
            Vector3 center = new Vector3(0.0f, 1.6f, 0.0f);
            Vector3 pos = new Vector3(Mathf.Sin(Mathf.PI * wr / 180f) * length, 1.8f, Mathf.Cos(Mathf.PI * wr / 180f) * length);
            camtrans.position = Vector3.Lerp(camtrans.position, pos, lerp);
            if ((center - pos).magnitude > 0.01f) {
                camtrans.rotation = Quaternion.Lerp(camtrans.rotation, Quaternion.LookRotation(center - pos), lerp);
            }
        }
	}
    /// <summary>
    /// Walks up to the nearest FocusableScript above this one; if that is the current focus, this
    /// one takes focus, otherwise the search repeats from that ancestor. The focusable just below
    /// the current focus on the path is chosen, or the topmost one when nothing is focused; false
    /// if the chain ends without meeting the current focus.
    /// </summary>
    public bool ChangeFocus() {
        // 親をフォーカスする |

        if( transform.parent != null ) {
            FocusableScript fj = transform.parent.GetComponentInParent<FocusableScript>();
            if( fj == crntFocusable ) {
                SetFocus();
                return( true );
            }
            else if (fj != null) {
                return fj.ChangeFocus();
            }
        }
        return(false);
    }
    /// <summary>
    /// True when obj is this transform or lies anywhere below it.
    /// </summary>
    public bool IsChildOf(Transform obj) {
        for (; obj != null; obj = obj.parent) {
            if (transform == obj) {
                return true;
            }
        }
        return false;
    }

    public static bool IsCrntChildOf(Transform obj) {
        return crntFocusable != null && crntFocusable.IsChildOf(obj);
    }

    private static bool crntCollider = false;
    /// <summary>
    /// A hit object is hidden and remembered only when it belongs to a different non-null "Wall"
    /// thing than the focused thing; any other hit freezes the camera through crntCollider.
    /// </summary>
    public static void HitCamera(GameObject hit) {
        if (crntFocusable != null) {
            ThingScript hs = hit.GetComponent<ThingScript>();
            if (hs != null && hs.FindThingInParent("Wall") != crntFocusable.thing.FindThingInParent("Wall") && hs.FindThingInParent("Wall") != null) {
                hit.SetActive(false);
                colliderList.Add(hit);
                return;
            }
        }
        crntCollider = true;
    }
    /// <summary>
    /// Restores every hidden object; called before returning to the unfocused orbit view.
    /// </summary>
    public static void DispColliderObjects() {
        foreach (GameObject collider in colliderList) {
            collider.SetActive(true);
        }
        colliderList.Clear();
    }

    // フォーカスを移動する
    private static void SetCrntFocus(FocusableScript fs) {
        // A different component on the same transform as the current focus is refused with an
        // error. Otherwise the old focus gets its colliders back, the new one loses them, the
        // camera starts moving, the freeze is cleared, openables outside the new focus are closed,
        // and a thing with uid 0 or more unlocks its key lock.
        if (crntFocusable != fs) {
            if (crntFocusable != null && fs != null && crntFocusable.transform == fs.transform) {
                Debug.LogError("SetCrntFocus Error : " + fs.name);
                return;
            }
            if (crntFocusable != null) {
                ThingScript.SetColliderEnable(crntFocusable.gameObject, true);
            }
            cameraMoving = true;
            crntFocusable = fs;
            if (crntFocusable != null) {
                ThingScript.SetColliderEnable(crntFocusable.gameObject, false);
            }
            crntCollider = false;
            OpenableScript.CloseExceptFocusable(crntFocusable);
            // キー(チェックポイントなど)に当たったらロック解除
            if (fs != null && fs.thing != null && fs.thing.uid >= 0) {
                GameScript.Instance.ProgressKeyLockArr(fs.thing.uid, false);
            }
        }
    }
    public void SetFocus() {
        SetCrntFocus(this);
    }
    public bool IsCurrentFocusable() {
        return (this == crntFocusable);
    }
    // 深さを数える
    public int CountDepth() {
        int depth=0;
        for (Transform trans = transform; trans != null; trans = trans.transform.parent ) {
            if (trans.gameObject.GetComponent<FocusableScript>() != null) {
                depth++;
            }
        }
        return depth;
    }

    /// <summary>
    /// Same lookup as Back without changing focus; null when unfocused or at top level.
    /// </summary>
    public static FocusableScript GetBackFocusable() {
        // 親をフォーカスする |

        if (crntFocusable != null && crntFocusable.transform.parent != null) {
            FocusableScript fj = crntFocusable.transform.parent.GetComponentInParent<FocusableScript>();
            if (fj != null && crntFocusable != fj) {
                return fj;
            }
        }
        return null;
    }

    public static bool Back() {
        // 親をフォーカスする |
        crntCollider = false;

        if (crntFocusable != null && crntFocusable.transform.parent != null) {
            FocusableScript fj = crntFocusable.transform.parent.GetComponentInParent<FocusableScript>();
            if (fj != null && crntFocusable != fj) {
                fj.SetFocus();
            }
            else {
                float wx = Mathf.Atan2(crntFocusable.transform.position.x, crntFocusable.transform.position.z);
                // Atan2(x, z) gives the object's bearing from the origin; adding 180 puts the
                // camera on the opposite side and 22.5 rounds to the nearest step. An object at
                // (0, 0, -2) gives 180 + 180 + 22.5, truncated to 382, / 45 = 8, which is step 0
                // at +z facing it.
                crntDir = (int)(Mathf.Rad2Deg * wx + 180f + 22.5f)/45;
                DispColliderObjects();
                SetCrntFocus(null);
            }
            return (true);
        }
        return (false);

    }
    public static void PanTarget(Transform objtrns) {
        crntCollider = false;
        float wx = Mathf.Atan2(objtrns.position.x, objtrns.position.z);
        // Same bearing-to-step rounding as in Back, result always 0 to 8.
        crntDir = (int)(Mathf.Rad2Deg * wx + 180f + 22.5f) / 45;
        DispColliderObjects();
        SetCrntFocus(null);
	}
    /// <summary>
    /// Fractional step offset applied live while dragging; PanToDir commits it.
    /// </summary>
    public static void Pan(float value) {
        panValue = value;
    }

    public static void PanToDir() {
        // Beyond half a step in either direction the drag snaps one whole step, then the offset
        // resets.
        if (panValue < -0.5f) {
            crntDir--;
        }
        else if (panValue > 0.5f) {
            crntDir++;
        }
        panValue = 0.0f;
    }

    public static void Left() {
        if (crntFocusable != null && crntFocusable.transform.parent != null) {
            int child = crntFocusable.transform.parent.childCount;
            int cur = crntFocusable.transform.GetSiblingIndex();
            // 回転
            for (int offset = cur + 1; offset % child != cur; offset++) {
                FocusableScript fj = crntFocusable.transform.parent.GetChild(offset % child).GetComponent<FocusableScript>();
                if (fj != null) {
                    fj.SetFocus();
                    break;
                }
            }
        }
        else {
            // Without a focus or a parent the orbit camera turns one step instead.
            crntDir++;
        }
    }

    public static void Right() {
        if (crntFocusable != null && crntFocusable.transform.parent != null) {
            int child = crntFocusable.transform.parent.childCount;
            int cur = crntFocusable.transform.GetSiblingIndex();
            // 回転
            for (int offset = cur + child - 1; offset % child != cur; offset = (offset == 0 ? child : offset)-1) {
                FocusableScript fj = crntFocusable.transform.parent.GetChild(offset % child).GetComponent<FocusableScript>();
                if (fj != null) {
                    fj.SetFocus();
                    break;
                }
            }
        }
        else {
            crntDir--;
        }
    }
    public static FocusableScript GetCurrent() {
        return crntFocusable;
    }

}
