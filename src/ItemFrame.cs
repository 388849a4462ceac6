/*
 * Handles pointer events on one item frame of the UI. A click passes the frame's index to
 * GameScript.OnItem, and the other handlers only log.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemFrame : MonoBehaviour , IPointerClickHandler ,IEndDragHandler ,IPointerExitHandler ,IPointerDownHandler ,IPointerUpHandler{

	public int index;
	public void OnPointerClick(PointerEventData eventData)
	{
		Debug.Log("OnClick:"+index);
		GameScript.Instance.OnItem(index);
	}
	public void OnPointerDown(PointerEventData eventData)
	{
		Debug.Log("OnPointerDown:"+index);
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		Debug.Log("OnPointerUp:"+index);
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		Vector2 vx = eventData.pressPosition-eventData.position;
		Debug.Log("OnPointerExit:"+index+":"+eventData.pressPosition+":"+eventData.position+":"+
			(eventData.pressPosition-eventData.position));
		// vx is the press position minus the current position, so a press at (100,100) and an exit
		// at (110,160) give (-10,-60): an upward, mostly vertical exit logs.
		if(vx.y < 0 && Mathf.Abs(vx.x) < Mathf.Abs(vx.y))Debug.Log("Drag OK!");
	}
	public void OnEndDrag(PointerEventData eventData)
	{
		Debug.Log("OnEndDrag:"+index);
	}
}
