// Stand-in for the Unity engine (UnityEngine.EventSystems), not the engine itself: BaseEventData, PointerEventData and RaycastResult.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		protected EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public int pointerId;
		public Vector2 position;
		public Vector2 delta;
		public Vector2 pressPosition;
		public GameObject pointerEnter;
		public GameObject pointerPress;
		public GameObject pointerDrag;
		public RaycastResult pointerCurrentRaycast;
		public RaycastResult pointerPressRaycast;
		public Camera pressEventCamera;   // the root canvas' camera for UI (null on an overlay canvas), Camera.main for 3D
		public bool eligibleForClick;
		public bool dragging;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public Vector3 worldPosition;
	}
}
