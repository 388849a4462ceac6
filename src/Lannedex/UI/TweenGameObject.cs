/*
 * Moves this object between two reference objects. World position and local scale blend linearly
 * by par, and rotation blends by Quaternion.Lerp. The references are read on every call, so moving
 * them changes the path.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween GameObject")]
public class TweenGameObject : Tween
{
	[SerializeField] public GameObject from;
	[SerializeField] public GameObject to;
	
	protected override void OnSetValue(float par)
	{
		transform.position = from.transform.position * (1.0f - par) + to.transform.position * par;
		transform.localScale = from.transform.localScale * (1.0f - par) + to.transform.localScale * par;
		transform.rotation = Quaternion.Lerp(from.transform.rotation, to.transform.rotation, par);
	}
}

}
