/*
 * On Start, rescales the object so its world (lossy) scale equals absoluteScale.
 */
using UnityEngine;

namespace Lannedex.UI
{
	[AddComponentMenu ("Lannedex/UI/uGUI/Force Scale")]
	public class ForceScale : MonoBehaviour 
	{
		public Vector3 absoluteScale = Vector3.one;

		void Start()
		{
			// Example: local 1 and lossy 0.5 with absolute 1 gives a local scale of 1 × 1 / 0.5 =
			// 2.
			transform.localScale = new Vector3(absoluteScale.x*transform.localScale.x/transform.lossyScale.x,
				absoluteScale.y*transform.localScale.y/transform.lossyScale.y,
				absoluteScale.z*transform.localScale.z/transform.lossyScale.z);
		}
	}
}
