// Stand-in for the Unity engine (UnityEngine.UI), not the engine itself: Selectable, Button and Scrollbar.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Takes pointer down/up itself (as Unity's does), so a press on it stays on it.
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public bool interactable = true;

		// interactable, and no enabled CanvasGroup above forbids interaction.
		public virtual bool IsInteractable()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled && !g.interactable) return false;
			}
			return interactable;
		}

		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}
	}

	public class Scrollbar : Selectable { }
}
