using UnityEngine;

/// <summary>
/// Fits this Camera's viewport to the on-screen area of targetRectTransform once at Start. It
/// converts the rect's bottom-left and top-right corners to screen pixels and divides them by the
/// screen size to get the viewport rect. Optionally, it derives a vertical field of view from a
/// horizontal one.
/// </summary>
public class RectTransformCamera : MonoBehaviour {

	public RectTransform targetRectTransform;
	private Camera targetCamera;
	private Canvas canvas;

	public bool isHorizontalFOV;
	public float horizontalFOV = 60.0f;

	private void AdjustSize()
	{
		if (canvas == null)
		{
			canvas = targetRectTransform.GetComponentInParent<Canvas>();
		}
		if (targetCamera == null)
		{
			targetCamera = GetComponent<Camera>();
		}

		if (canvas != null && targetCamera != null)
		{
			Vector3[] corners = new Vector3[4];
			targetRectTransform.GetWorldCorners(corners);

			// Corners of non-overlay canvases are world positions and need the canvas camera to
			// become pixels; overlay corners are already in pixels.
			if (canvas.renderMode != RenderMode.ScreenSpaceOverlay) 
			{
				corners[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[0]);
				corners[2] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[2]);
			}

			// GetWorldCorners orders corners from bottom-left clockwise, so indices 0 and 2 are
			// opposite corners. Example: (100,50) and (500,350) on a 1000×500 screen give rect
			// (0.1, 0.1, 0.4, 0.6).
			float vpBotLeftX = corners[0].x / Screen.width;
			float vpBotLeftY = corners[0].y / Screen.height;

			float vpTopRightX = corners[2].x / Screen.width;
			float vpTopRightY = corners[2].y / Screen.height;
			
			targetCamera.rect = new Rect(vpBotLeftX, 
			                             vpBotLeftY,
			                             vpTopRightX - vpBotLeftX,
			                             vpTopRightY - vpBotLeftY);
			
			if (isHorizontalFOV)
			{
				// Camera.fieldOfView is vertical, so horizontalFOV is scaled by height over width.
				// Example: 60 on a 400×300 pixel viewport gives 45.
				targetCamera.fieldOfView = horizontalFOV * ((float)targetCamera.pixelHeight / targetCamera.pixelWidth);
			}
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		AdjustSize();
	}
}
