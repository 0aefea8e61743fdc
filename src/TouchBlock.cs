/*
 * Takes pointer down and up events with empty handlers, so those presses are caught here and do
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchBlock : MonoBehaviour , IPointerDownHandler, IPointerUpHandler {

	// Use this for initialization
	void Start () {


	}
	
	public void OnPointerDown(PointerEventData eventData)
	{

	}

	public void OnPointerUp(PointerEventData eventData)
	{

	}
}
