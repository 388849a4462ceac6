/*
 * Moves this object between two endpoints. Each endpoint is either an absolute world value or an
 * offset relative to a reference object, which can be found by name when captured.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween GameObject Ex")]
public class TweenGameObjectEx : Tween
{
	[Serializable]
	public class Param
	{
		public GameObject gameObject;
		public string pathName = string.Empty;
		public Vector3 position = Vector3.zero;
		public Vector3 rotation = Vector3.zero;
		public Vector3 scale = Vector3.one;
	}
	
	[SerializeField] public Param from;
	[SerializeField] public Param to;

	protected override void CaptureFrom()
	{
		// A non-empty path replaces any assigned object; if GameObject.Find finds nothing, that
		// endpoint falls back to its absolute values.
		if (from.pathName.Length > 0) {
			from.gameObject = GameObject.Find(from.pathName);
		}

		if (to.pathName.Length > 0) {
			to.gameObject = GameObject.Find(to.pathName);
		}
	}

	protected override void OnSetValue(float par)
	{
		// With a reference, position is an offset in the reference's local space and rotation is
		// added to its Euler angles. For example, a reference at (10,0,0), unrotated and unscaled,
		// with offset (0,1,0) gives (10,1,0).
		Vector3 srcPos = (from.gameObject != null) ? from.gameObject.transform.TransformPoint(from.position) : from.position;
		Vector3 srcRot = (from.gameObject != null) ? from.gameObject.transform.eulerAngles + from.rotation : from.rotation;
		Vector3 dstPos;
		Vector3 dstRot;

		if (to.gameObject != null) {
			dstPos = to.gameObject.transform.TransformPoint(to.position);
			dstRot = to.gameObject.transform.eulerAngles + to.rotation;
		} else {
			dstPos = to.position;
			dstRot = to.rotation;
		}
		transform.position = (srcPos) * (1.0f - par) + (dstPos) * par;
		transform.rotation = Quaternion.Lerp(Quaternion.Euler(srcRot), Quaternion.Euler(dstRot), par);
	}
}

}
