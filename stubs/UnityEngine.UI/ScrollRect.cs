// Stand-in for the Unity engine (UnityEngine.UI), not the engine itself: ScrollRect (clamped; normalizedPosition and dragging move the content).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public RectTransform content;
		public bool horizontal = true;
		public bool vertical = true;
		public RectTransform viewport;
		public Scrollbar horizontalScrollbar;

		bool m_Dragging;
		Vector2 m_StartCursor, m_StartPosition;

		RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

		// 0 shows the content's left/bottom edge, 1 its right/top edge.
		public Vector2 normalizedPosition
		{
			get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
			set
			{
				SetNormalized(value.x, 0);
				SetNormalized(value.y, 1);
			}
		}

		// The view's and the content's extent on an axis, in the view's space. Content smaller than
		// the view counts as view-sized about its pivot, as Unity does.
		void Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			var vr = viewRect.rect;
			viewMin = axis == 0 ? vr.xMin : vr.yMin;
			viewSize = axis == 0 ? vr.width : vr.height;
			var corners = new Vector3[4];
			content.GetWorldCorners(corners);
			float min = float.MaxValue, max = float.MinValue;
			foreach (var w in corners)
			{
				var p = viewRect.InverseTransformPoint(w);
				float v = axis == 0 ? p.x : p.y;
				if (v < min) min = v;
				if (v > max) max = v;
			}
			contentMin = min;
			contentSize = max - min;
			float excess = viewSize - contentSize;
			if (excess > 0)
			{
				float pivot = axis == 0 ? content.pivot.x : content.pivot.y;
				contentMin -= excess * pivot;
				contentSize = viewSize;
			}
		}

		float GetNormalized(int axis)
		{
			if (content == null) return 0f;
			Bounds(axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
			if (contentSize - viewSize < 0.0001f) return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalized(float value, int axis)
		{
			if (content == null) return;
			Bounds(axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
			float move = viewMin - value * (contentSize - viewSize) - contentMin;
			if (Mathf.Abs(move) <= 0.01f) return;
			var lp = content.localPosition;
			if (axis == 0) lp.x += move; else lp.y += move;
			content.localPosition = lp;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (!IsActive() || content == null) return;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_StartCursor);
			m_StartPosition = content.anchoredPosition;
			m_Dragging = true;
		}

		// The content follows the finger on the scrolling axes and stays within the view.
		public void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || !IsActive() || content == null) return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 cursor)) return;
			var pos = m_StartPosition + (cursor - m_StartCursor);
			var cur = content.anchoredPosition;
			if (!horizontal) pos.x = cur.x;
			if (!vertical) pos.y = cur.y;
			content.anchoredPosition = pos;
			for (int axis = 0; axis < 2; axis++)
			{
				float n = GetNormalized(axis);
				if (n < 0f || n > 1f) SetNormalized(Mathf.Clamp01(n), axis);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			m_Dragging = false;
		}
	}
}
