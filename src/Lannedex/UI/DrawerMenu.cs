/*
 * Slide-in drawer whose visibility is a fraction crntDisp from 0 to 1, mapped to a position
 * between hidePosition and dispPosition. Horizontal drags move that fraction directly, and
 * releasing below one half pops BaseViewController. When not dragged, Update eases crntDisp toward
 * targetDisp. TransitionStart sets targetDisp to 1 for Push or SwapIn and 0 for Pop or SwapOut.
 * TransitionUpdate reports when crntDisp has reached targetDisp.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Lannedex;


namespace Lannedex.UI
{
	public class DrawerMenu : MonoBehaviour 
										   , IBeginDragHandler
										   , IDragHandler
										   , IEndDragHandler
	{
		public ViewController BaseViewController;

		private RectTransform menuRect;
		private RectTransform screenTrans;
		private float crntDisp;
		private bool isDragging;
		private float targetDisp = 1.0f;
		
		public Vector3 hidePosition = Vector2.zero;
		public Vector3 dispPosition = Vector2.zero;


		public void OnBeginDrag(PointerEventData ped)
		{
			isDragging = true;
		}

		public void OnDrag(PointerEventData ped)
		{
			if (isDragging)
			{
				// Pointer delta becomes a fraction of the menu width. For example, 100 px on a
				// 1000 px screen whose parent rect is twice the menu width gives 0.1 × 2 = 0.2.
				float movX = ped.delta.x / Screen.width;
				movX *= screenTrans.rect.width / menuRect.rect.width;

				crntDisp += movX;
				if (crntDisp < 0)
				{
					crntDisp = 0;
				}
				if (crntDisp > 1)
				{
					crntDisp = 1;
				}
			}
		}

		public void OnEndDrag(PointerEventData ped)
		{
			if (isDragging)
			{
				isDragging = false;

				// Releasing under half open closes the drawer through the view controller.
				if (crntDisp < 0.5f)
				{
					BaseViewController.PopViewController();
				}
			}
		}		

		// Use this for initialization
		void Start () 
		{
			menuRect = transform as RectTransform;
			screenTrans = transform.parent as RectTransform;

			Prepare();
		}

		public float Prepare()
		{
			// Linear blend: crntDisp 0 gives hidePosition, 1 gives dispPosition, and 0.5 gives the
			// midpoint.
			Vector3 position = hidePosition * (1f - crntDisp) + dispPosition * crntDisp ;
			menuRect.anchoredPosition = position;

			return crntDisp;
		}
		
		// Update is called once per frame
		void Update () 
		{
			if (!isDragging)
			{
				// Closes a fixed share of the gap each frame, 20 × deltaTime, capped at 1 so a
				// long frame cannot overshoot the target.
				crntDisp += (targetDisp - crntDisp) * Mathf.Min(Time.deltaTime * 20f, 1f);
				// Snapping to the exact target is what lets TransitionUpdate's exact equality test
				// become true.
				if (Mathf.Abs(targetDisp - crntDisp) < 0.001f)
				{
					crntDisp = targetDisp;
				}
			}
			Prepare();
		}
		

		public void TransitionStart(ViewController.TransitionType type)
		{
			switch (type)
			{
			case ViewController.TransitionType.Push:
				targetDisp = 1;
				break;
			case ViewController.TransitionType.SwapIn:
				targetDisp = 1;
				break;
			case ViewController.TransitionType.Pop:
				targetDisp = 0;
				break;
			case ViewController.TransitionType.SwapOut:
				targetDisp = 0;
				break;
			}
		}

		public bool TransitionUpdate(ViewController.TransitionType type)
		{

			return crntDisp == targetDisp;
		}
	}
}
