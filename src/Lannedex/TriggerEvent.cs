/*
 * Logs each trigger entry and passes the entering object to FocusableScript.HitCamera.
 */
using UnityEngine;

namespace Lannedex
{
	public class TriggerEvent : MonoBehaviour
	{
		void OnTriggerEnter (Collider other) {
			Debug.Log ("OnTriggerEnter");
			FocusableScript.HitCamera (other.gameObject);
		}
	}
}
