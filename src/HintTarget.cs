/*
 * Keeps a UI hint marker over a target object by projecting the target point through the matching
 * camera into the parent rect on each UpdatePosition call. The marker is hidden when the point is
 * behind the camera or when an item is in focus.
 */
using UnityEngine;

public class HintTarget : MonoBehaviour {
	public static Camera uiCamera;
	public static Camera defaultCamera;

	public Transform TargetObject;
	public Vector3 TargetOffset;

	bool rebind  = true;
	Vector3 position = Vector3.zero;

	public void UpdatePosition(){
		if(TargetObject != null){
			if(rebind || position != TargetObject.position){
				if(GameScript.Instance.isItemFocus && TargetObject.gameObject.layer != 5){
					gameObject.SetActive(false);
					return;
				}
				Camera cam = TargetObject.gameObject.layer == 5 ? uiCamera : defaultCamera;
				Canvas pcanvas = GetComponentInParent<Canvas>();
				// The offset is rotated by the target's rotation, so it is measured along the
				// target's own axes.
				Vector3 nosp = cam.WorldToScreenPoint( TargetObject.position + TargetObject.rotation * TargetOffset);
				if(nosp.z > 0){
					Vector2 pos;
					if( RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, nosp, pcanvas.worldCamera, out pos) ){
						((RectTransform)transform).anchoredPosition3D = new Vector3(pos.x, pos.y ,-100);
					}
	                position = TargetObject.position;
					gameObject.SetActive(true);
				}else{
					gameObject.SetActive(false);
				}
			}
		}
	}
}
