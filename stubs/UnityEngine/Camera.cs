// Stand-in for the Unity engine (UnityEngine), not the engine itself: Camera projection, Canvas placement on the screen and RectTransformUtility.
using System;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float depth;
		public int cullingMask = -1;

		// First enabled camera of an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (var c in Engine.s_Cameras)
					if (!c.m_Destroyed && c.enabled && c.m_GameObject.activeInHierarchy && c.m_GameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		public Rect pixelRect
		{
			get
			{
				float x0 = Mathf.Clamp01(rect.x), y0 = Mathf.Clamp01(rect.y);
				float x1 = Mathf.Clamp01(rect.x + rect.width), y1 = Mathf.Clamp01(rect.y + rect.height);
				return new Rect(x0 * Screen.width, y0 * Screen.height, (x1 - x0) * Screen.width, (y1 - y0) * Screen.height);
			}
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect { get { var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		// Half height and half width of the view at distance 1 (perspective) or in world units (orthographic).
		Vector2 HalfExtent()
		{
			float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		// z of the result is the distance along the view direction.
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var t = transform;
			var l = Quaternion.Inverse(t.rotation) * (p - t.position);
			var he = HalfExtent();
			float d = orthographic ? 1f : l.z;
			float nx = l.x / (he.x * d), ny = l.y / (he.y * d);
			var r = pixelRect;
			return new Vector3(r.x + (nx + 1f) * 0.5f * r.width, r.y + (ny + 1f) * 0.5f * r.height, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			var r = pixelRect;
			float nx = r.width > 0 ? (s.x - r.x) / r.width * 2f - 1f : 0f, ny = r.height > 0 ? (s.y - r.y) / r.height * 2f - 1f : 0f;
			var he = HalfExtent();
			float d = orthographic ? 1f : s.z;
			var l = new Vector3(nx * he.x * d, ny * he.y * d, s.z);
			var t = transform;
			return t.position + t.rotation * l;
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			var near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
			if (orthographic) return new Ray(near, transform.forward);
			return new Ray(near, near - transform.position);
		}
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public float planeDistance = 100f;
		public float scaleFactor = 1f;
		public Canvas rootCanvas
		{
			get
			{
				Canvas r = this;
				for (var t = transform.m_Parent; t != null; t = t.m_Parent) {
					var c = t.m_GameObject.GetComponent<Canvas>();
					if (c != null) r = c;
				}
				return r;
			}
		}

		static Material s_Default;
		public static Material GetDefaultCanvasMaterial()
		{
			return s_Default ?? (s_Default = new Material("Default UI Material"));
		}

		// Places a root screen-space canvas: overlay maps its rect onto screen pixels (origin bottom-left);
		// a camera canvas sits planeDistance in front of its camera, facing it, filling the view.
		bool m_Driving;
		internal void Drive(RectTransform rt)
		{
			if (renderMode == RenderMode.WorldSpace || !enabled || m_Driving) return;
			m_Driving = true;
			try { Place(rt); } finally { m_Driving = false; }
		}
		void Place(RectTransform rt)
		{
			float sf = scaleFactor > 0f ? scaleFactor : 1f;
			var cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
			if (cam == null || cam.m_Destroyed) {
				var size = new Vector2(Screen.width / sf, Screen.height / sf);
				rt.SetDriven(size, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f), Quaternion.identity, new Vector3(sf, sf, sf));
				return;
			}
			var pr = cam.pixelRect;
			var sz = new Vector2(pr.width / sf, pr.height / sf);
			var ct = cam.transform;
			float viewH = cam.orthographic ? 2f * cam.orthographicSize : 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float s = sz.y > 0f ? viewH / sz.y : 1f;
			rt.SetDriven(sz, ct.position + ct.rotation * new Vector3(0, 0, planeDistance), ct.rotation, new Vector3(s, s, s));
		}
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
			return cam.WorldToScreenPoint(worldPoint);
		}
		public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null) return cam.ScreenPointToRay(screenPos);
			return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
		}
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			var ray = ScreenPointToRay(cam, screenPoint);
			var plane = new Plane(rect.rotation * -Vector3.forward, rect.position);
			float d;
			if (!plane.Raycast(ray, out d)) return false;
			worldPoint = ray.GetPoint(d);
			return true;
		}
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 w;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out w)) return false;
			localPoint = rect.InverseTransformPoint(w);
			return true;
		}

		// Not Unity API (engine stand-in hook): the camera a pointer event on go is seen through
		// (the root canvas camera for UI, null for an overlay canvas; Camera.main for 3D objects).
		public static Camera EventCameraOf(GameObject go)
		{
			var canvas = go.GetComponentInParent<Canvas>(true);
			if (canvas != null && go.transform is RectTransform) {
				var root = canvas.rootCanvas;
				if (root.renderMode == RenderMode.ScreenSpaceOverlay) return null;
				if (root.renderMode == RenderMode.ScreenSpaceCamera) return root.worldCamera;
				return root.worldCamera != null ? root.worldCamera : Camera.main;
			}
			return Camera.main;
		}
		// Not Unity API (engine stand-in hook): screen point of a UI object (centre of its projected world
		// corners) or of a 3D object (the centre of its first enabled BoxCollider on it or under it, else its position).
		public static Vector2 ScreenPositionOf(GameObject go)
		{
			var cam = EventCameraOf(go);
			var rt = go.transform as RectTransform;
			if (rt != null && go.GetComponentInParent<Canvas>(true) != null) {
				var c = new Vector3[4];
				rt.GetWorldCorners(c);
				Vector2 sum = Vector2.zero;
				for (int i = 0; i < 4; i++) sum += WorldToScreenPoint(cam, c[i]);
				return sum / 4f;
			}
			if (cam == null) return Vector2.zero;
			Vector3 p = go.transform.position;
			foreach (var b in go.GetComponentsInChildren<BoxCollider>())
				if (b.enabled) { p = b.transform.TransformPoint(b.center); break; }
			return cam.WorldToScreenPoint(p);
		}
	}
}
