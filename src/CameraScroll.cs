/*
 * Lets the object be dragged sideways with the mouse. While audio is playing, it snaps the
 * object's x to the timeline once the timeline reaches or passes the screen centre. ResetPosition
 * returns it to where it stood at Start.
 */
using UnityEngine;

public class CameraScroll : MonoBehaviour 
{
	public float horizonatalSpeed = 2f;
	public Vector3 startPos;
	public GameObject timeline;
	private PlayAudioController playAudioControllerScript;

	void Start ()
	{
		startPos = transform.position;	
		playAudioControllerScript = GetComponentInParent (typeof(PlayAudioController)) as PlayAudioController;
	}

	void Update ()
	{
		// This is the world point at the screen centre on the near clip plane.
		Vector3 cameraRaycast = Camera.main.ScreenToWorldPoint (new Vector3 (Screen.width / 2, Screen.height / 2, Camera.main.nearClipPlane));
		Debug.DrawLine (cameraRaycast, transform.forward, Color.red);

		if (timeline.transform.position.x >= cameraRaycast.x) 
		{
			if (playAudioControllerScript.playingAudio)
			{
				transform.position = new Vector3 (timeline.transform.position.x, transform.position.y, transform.position.z);
			}
		}
	}

	public void ResetPosition ()
	{
		transform.position = new Vector3(startPos.x, startPos.y, startPos.z);
	}
	
	void OnMouseDrag () 
	{
		float h = horizonatalSpeed * Input.GetAxis("Mouse X");

		transform.Translate(h, 0, 0);
	}
}
