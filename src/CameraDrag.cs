/*
 * Pans the main camera sideways from pointer drags and lets it coast after release. MouseDown
 * raycasts to record the drag origin, StartDragging makes Update follow the pointer's raycast hit,
 * and MouseUp turns the drag into a decaying tail speed. The camera's x is held between bounds
 * derived from the screen aspect. Nothing moves while the current user's IsVirgin flag is set.
 */
using UnityEngine;

public class CameraDrag : MonoBehaviour
{
	public bool draggingOnUI;

	public bool cameraDragging = false;
	private Vector3 dragOrigin;
	private Vector3 dragTarget;


	private float dragTimer = 0f;
	private float dragTail = 0f;
	public float speed = 0.05f;

	private UserModel userModel;

	private float xClampLeft = 0.6f;

	private float xClampRight = 170f;

	private	RaycastHit hit;

	public void Awake ()
	{
		userModel = Camera.main.GetComponent<UserModel> ();
	}

	private void Start ()
	{
		if (Application.platform == RuntimePlatform.Android) {
			speed = 0.3f;
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			speed = 0.1f;
		}
		if (Application.platform == RuntimePlatform.OSXEditor) {
			speed = 0.35f;
		}

		float aspectDist = Camera.main.aspect;
		
		// Wider screens push both bounds right. Aspect 16:9 ≈ 1.778 gives (1.778 − 1.7)·9 + 0.2 ≈
		// 0.9, so the range becomes about 0.9 to 172.2.
		aspectDist = (aspectDist-1.7f)*9f+0.2f;

		xClampLeft = aspectDist;
		xClampRight = 171.3f + aspectDist;

		Vector3 cameraPosition = new Vector3 (xClampLeft, Camera.main.transform.position.y, Camera.main.transform.position.z);

		Camera.main.transform.position = cameraPosition;
	}
	
	private void Update ()
	{
		if (userModel.currentUser.IsVirgin) { return; } 

		// Passing the left bound ends an active drag, while the right bound only clamps.
		if (Camera.main.transform.position.x < xClampLeft) { cameraDragging = false; }
		if (Camera.main.transform.position.x < xClampLeft) 
		{
			Vector3 cameraPosition = new Vector3 (xClampLeft, Camera.main.transform.position.y, Camera.main.transform.position.z);
			Camera.main.transform.position = cameraPosition;
		}
		if (Camera.main.transform.position.x > xClampRight) 
		{
			Vector3 cameraPosition = new Vector3 (xClampRight, Camera.main.transform.position.y, Camera.main.transform.position.z);
			Camera.main.transform.position = cameraPosition; 
		}
		
		if (cameraDragging)
		{
			dragTimer += Time.deltaTime;
			
			if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, 10000f))
			{
				dragTarget = hit.point;
			}
			
			Vector3 dragDistance = dragTarget - dragOrigin;
			
			float distance = Vector3.Distance(dragTarget, dragOrigin);
			
			if (distance > 2f)
			{
				distance = 2f;
			}

			// speed feeds back into itself each frame, so it settles near distance/9. With
			// distance 2 it approaches 2/9 ≈ 0.22, whatever platform value Start set.
			speed = (speed + distance)/10f;

			Vector3 trans = new Vector3(-dragDistance.x * speed, 0, 0);

			if (Camera.main.transform.position.x <= xClampRight && -dragDistance.x <= xClampRight)
			{
				Camera.main.transform.Translate(trans, Space.Self);	
			} 
			else if (Camera.main.transform.position.x > xClampLeft && -dragDistance.x >= xClampLeft)
			{
				Camera.main.transform.Translate(trans, Space.Self);
			}
		}
		
		// After release the tail shrinks by 0.9 per second, and the last drag offset keeps being
		// applied until the tail reaches zero.
		if (!cameraDragging && dragTail > 0f)
		{
			dragTail -= 0.9f * Time.deltaTime;
			
			Vector3 dragDistance = dragTarget - dragOrigin;

			speed = (speed + dragTail)/10f;

			Vector3 trans = new Vector3(-dragDistance.x * speed, 0, 0);
			
			if (Camera.main.transform.position.x <= xClampRight && -dragDistance.x <= xClampRight)
			{
				Camera.main.transform.Translate(trans, Space.World);	
			} 
			else if (Camera.main.transform.position.x > xClampLeft && -dragDistance.x >= xClampLeft)
			{
				Camera.main.transform.Translate(trans, Space.World);
			}
		}
	}
	
	public void MouseDown()
	{
		dragTimer = 0f;
		dragTail = 0f;
		if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, 10000f))
		{
			dragOrigin = hit.point;
		}
	}
	
	public void MouseUp()
	{
		float distance = Vector3.Distance(dragTarget, dragOrigin);
		// Releases shorter than 0.1 s count as taps. The distance is zeroed, so the tail is
		// negative and no coasting follows.
		if (dragTimer < 0.1)
		{
			distance = 0f;
		}
		cameraDragging = false;
		dragTail = (distance - dragTimer) / 2f;
		if (dragTail > 1.7f)
		{
			dragTail = 1.7f;
		}
	}

	public void StartDragging ()
	{
		dragTimer = 0f;
		dragTail = 0f;
		cameraDragging = true;
	}

	public void EndDragging ()
	{
		cameraDragging = false;
	}
}
