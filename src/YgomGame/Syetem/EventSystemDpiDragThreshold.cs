/*
 * On Awake, sets the current EventSystem's pixel drag threshold from a physical distance in
 * inches, then removes itself; without an EventSystem it does nothing and stays.
 */
using UnityEngine;

namespace YgomGame.Syetem
{
	public class EventSystemDpiDragThreshold : MonoBehaviour 
	{
		public float inchDragThreshold = 0.05f;
		public float defaultDpi = 320.0f;

		void Awake()
		{
			if (UnityEngine.EventSystems.EventSystem.current != null) 
			{
				// Screen.dpi is 0 when unknown, so defaultDpi is used. Example: 320 × 0.05 gives
				// 16 pixels.
				float dpi = Screen.dpi != 0.0f ? Screen.dpi : defaultDpi;
				UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = (int)( dpi * inchDragThreshold );
				Destroy( this );
			}
		}
	}
}
