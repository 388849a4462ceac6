// Stand-in for the Unity engine (UnityEngine.EventSystems), not the engine itself: EventSystem and the host's tap and drag dispatch.
using System;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		// Set by the first EventSystem enabled; it stays while that one is disabled (check enabled).
		public static EventSystem current { get; set; }

		public int pixelDragThreshold = 10;

		static EventSystem()
		{
			Frame.onReset += () => current = null;
		}

		void OnEnable()
		{
			if (current == null) current = this;
		}

		void OnDestroy()
		{
			if ((object)current == this) current = null;
		}

		// Host-facing: a finger tap at go's screen position. Pointer enter, down, up, click and exit go
		// as Unity's touch input sends them; each to the first enabled handler up from go.
		// Returns false (doing nothing) when there is no enabled event system or go is not active.
		public static bool Tap(GameObject go)
		{
			var ped = Press(ref go, out bool handled);
			if (ped == null) return false;
			return Release(ped, go) | handled;
		}

		// Host-facing: press on go, move by delta in steps (one Frame.Step before each), begin the drag
		// past pixelDragThreshold, OnDrag each step (delta = that step's move), then release: up,
		// OnDrop up from go, OnEndDrag; no click after a drag that began.
		public static bool Drag(GameObject go, Vector2 delta, int steps = 6)
		{
			var ped = Press(ref go, out bool handled);
			if (ped == null) return false;
			if (steps < 1) steps = 1;
			var step = delta / steps;
			for (int i = 0; i < steps; i++)
			{
				Frame.Step();
				ped.position += step;
				ped.delta = step;
				if (!Live()) continue;   // a disabled event system sends nothing meanwhile
				if (ped.pointerDrag != null && !ped.dragging && (ped.position - ped.pressPosition).magnitude >= current.pixelDragThreshold)
				{
					handled |= Execute<IBeginDragHandler>(ped.pointerDrag, h => h.OnBeginDrag(ped));
					ped.dragging = true;
				}
				if (ped.dragging)
				{
					if (ped.pointerPress != ped.pointerDrag)
					{
						Execute<IPointerUpHandler>(ped.pointerPress, h => h.OnPointerUp(ped));
						ped.eligibleForClick = false;
						ped.pointerPress = null;
					}
					handled |= Execute<IDragHandler>(ped.pointerDrag, h => h.OnDrag(ped));
				}
			}
			return Live() ? Release(ped, go) | handled : handled;
		}

		static bool Live()
		{
			return current != null && current.enabled;
		}

		// The finger goes down on go's screen point. The topmost UI graphic there takes the press
		// unless it is go or inside it; a room object takes it only where the camera's ray meets one
		// of its colliders. go becomes what took the press; null when nothing did.
		static PointerEventData Press(ref GameObject go, out bool handled)
		{
			handled = false;
			if (!Live() || go == null || !go.activeInHierarchy || Blocked(go)) return null;
			var pos = ScreenPoint(go, out Camera cam, out Vector3 world, out bool met);
			if (pos.x < 0f || pos.y < 0f || pos.x > Screen.width || pos.y > Screen.height) return null;   // off the screen
			var top = TopGraphic(pos);
			if (top != null && !top.transform.IsChildOf(go.transform))
			{
				go = top.gameObject;
				cam = RectTransformUtility.EventCameraOf(go);
				RectTransformUtility.ScreenPointToWorldPointInRectangle(top.rectTransform, pos, cam, out world);
			}
			else if (!met) return null;
			var hit = new RaycastResult { gameObject = go, worldPosition = world };
			var ped = new PointerEventData(current)
			{
				position = pos, pressPosition = pos, pointerCurrentRaycast = hit, pointerPressRaycast = hit,
				pressEventCamera = cam, eligibleForClick = true, pointerEnter = go,
			};
			for (var t = go.transform; t != null; t = t.parent)
				Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(ped));
			var pressed = ExecuteHierarchy<IPointerDownHandler>(go, h => h.OnPointerDown(ped));
			handled = pressed != null;
			if (pressed == null) pressed = GetEventHandler<IPointerClickHandler>(go);
			ped.pointerPress = pressed;
			ped.pointerDrag = GetEventHandler<IDragHandler>(go);
			return ped;
		}

		static bool Release(PointerEventData ped, GameObject go)
		{
			bool handled = Execute<IPointerUpHandler>(ped.pointerPress, h => h.OnPointerUp(ped));
			if (ped.pointerPress != null && ped.pointerPress == GetEventHandler<IPointerClickHandler>(go) && ped.eligibleForClick && !ped.dragging)
				handled |= Execute<IPointerClickHandler>(ped.pointerPress, h => h.OnPointerClick(ped));
			else if (ped.pointerDrag != null && ped.dragging)
				handled |= ExecuteHierarchy<IDropHandler>(go, h => h.OnDrop(ped)) != null;
			ped.eligibleForClick = false;
			ped.pointerPress = null;
			if (ped.pointerDrag != null && ped.dragging)
				handled |= Execute<IEndDragHandler>(ped.pointerDrag, h => h.OnEndDrag(ped));
			ped.dragging = false;
			ped.pointerDrag = null;
			ExecuteHierarchy<IPointerExitHandler>(ped.pointerEnter, h => h.OnPointerExit(ped));
			ped.pointerEnter = null;
			return handled;
		}

		// A CanvasGroup above a UI object that does not block raycasts lets the finger through.
		static bool Blocked(GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled && !g.blocksRaycasts) return true;
			}
			return false;
		}

		// The last graphic in hierarchy order on a screen-space canvas that is enabled, a raycast target,
		// not let through by a CanvasGroup and whose rect holds the screen point.
		static Graphic TopGraphic(Vector2 pos)
		{
			Graphic top = null;
			foreach (var root in Engine.Roots())
			{
				var canvas = root.GetComponent<Canvas>();
				if (canvas == null || !canvas.isActiveAndEnabled || canvas.renderMode == RenderMode.WorldSpace) continue;
				foreach (var g in root.GetComponentsInChildren<Graphic>())
				{
					if (!g.enabled || !g.raycastTarget || Blocked(g.gameObject)) continue;
					var r = g.rectTransform.rect;
					if (RectTransformUtility.ScreenPointToLocalPointInRectangle(g.rectTransform, pos, RectTransformUtility.EventCameraOf(g.gameObject), out Vector2 p)
						&& p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax) top = g;
				}
			}
			return top;
		}

		// The finger's point (the core's ScreenPositionOf) and the press camera. The hit point: a UI
		// object's rect centre; for a 3D object the first hit on it or under it along the camera's ray
		// (met), else its position.
		static Vector2 ScreenPoint(GameObject go, out Camera cam, out Vector3 world, out bool met)
		{
			var pos = RectTransformUtility.ScreenPositionOf(go);
			cam = RectTransformUtility.EventCameraOf(go);
			var rt = go.transform as RectTransform;
			if (rt != null && go.GetComponentInParent<Canvas>() != null)
			{
				var corners = new Vector3[4];
				rt.GetWorldCorners(corners);
				world = (corners[0] + corners[2]) * 0.5f;
				met = true;
				return pos;
			}
			world = go.transform.position;
			met = false;
			if (cam != null)
				foreach (var hit in Physics.RaycastAll(cam.ScreenPointToRay(pos)))
					if (hit.collider.transform.IsChildOf(go.transform))
					{
						world = hit.point;
						met = true;
						break;
					}
			return pos;
		}

		// Unity's ExecuteEvents rules: a component gets an event if it implements the handler and,
		// being a Behaviour, is enabled on an active object.
		static bool CanSend<T>(Component c) where T : class
		{
			if (c == null || !(c is T)) return false;
			var b = c as Behaviour;
			return b == null || b.isActiveAndEnabled;
		}

		static bool Execute<T>(GameObject go, Action<T> f) where T : class
		{
			if (go == null) return false;
			bool any = false;
			foreach (var c in go.GetComponents<Component>())
				if (CanSend<T>(c))
				{
					any = true;
					try { f(c as T); }
					catch (Exception e)
					{
						// As Unity's ExecuteEvents: logged, and the dispatch goes on.
						Frame.exceptions.Add(e);
						Debug.LogException(e);
					}
				}
			return any;
		}

		static GameObject GetEventHandler<T>(GameObject go) where T : class
		{
			for (var t = go != null ? go.transform : null; t != null; t = t.parent)
				foreach (var c in t.GetComponents<Component>())
					if (CanSend<T>(c)) return t.gameObject;
			return null;
		}

		static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> f) where T : class
		{
			var h = GetEventHandler<T>(go);
			Execute(h, f);
			return h;
		}
	}
}
