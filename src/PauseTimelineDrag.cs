/*
 * Lets the user drag a pause marker along the timeline with the pointer, holding it at or right of
 * a fixed left limit and scrolling the main camera after it when it nears either side of the view
 * while playback is stopped. MouseDrag pauses any running playback through the PlayAudioController
 * found in Start and records that in dragWhilePlaying. MouseUp or MouseDragEnd then restores the
 * normal scale, ends the drag and resumes playback if the drag had paused it.
 */
using UnityEngine;

public class PauseTimelineDrag : MonoBehaviour {
	Vector3 screenPoint = new Vector3();
	Vector3 curPosition;
	Vector3 curScreenPoint;
	Vector3 offset = new Vector3();
	public bool pauseLineDragging = false;
	float leftDragPos = -14.98f;

	public Vector3 touchingScale = new Vector3(2.5f, 0.7f, 0.8f);
	public Vector3 normalScale = new Vector3(0.8f,0.7f,0.8f);
	public bool dragWhilePlaying;

	PlayAudioController playAudioControllerScript;

	public void Start () {
		playAudioControllerScript = Camera.main.GetComponentInParent(typeof(PlayAudioController)) as PlayAudioController;
	}
	
	public void Update () {
		if(transform.position.x < leftDragPos){
			Vector3 lockPos = transform.position;
			lockPos.x = leftDragPos;
			transform.position = lockPos;
		}
		// Once the marker is 10 or more units right of the camera during a drag, the camera moves
		// right at the 3D distance minus 6 units per second; for example, a distance of 12 gives 6
		// units per second.
		if(transform.position.x >= Camera.main.transform.position.x + 10f && !playAudioControllerScript.playingAudio && pauseLineDragging){
			float dist = Vector3.Distance(transform.position,Camera.main.transform.position);
			dist = dist - 6f;
            Camera.main.transform.Translate(dist * Time.deltaTime, 0,0);
		}
	
		if(transform.position.x <= Camera.main.transform.position.x - 10f && !playAudioControllerScript.playingAudio && pauseLineDragging) {
			float dist = Vector3.Distance(transform.position,Camera.main.transform.position);
			dist = dist - 6f;
			Camera.main.transform.Translate(-dist* Time.deltaTime, 0,0);
		}
	}

	public void MouseUp(){
		this.gameObject.transform.localScale = normalScale;
		pauseLineDragging = false;
		if(dragWhilePlaying){
			playAudioControllerScript.PlayAudioBack();
			dragWhilePlaying = false;
		}
	}

	public void MouseDrag () {
		if(playAudioControllerScript.playingAudio){
			dragWhilePlaying = true;
			playAudioControllerScript.PauseAudio();
		}
		this.gameObject.transform.localScale = touchingScale;
		if(transform.position.x >= leftDragPos){
			pauseLineDragging = true;
			curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
	
			curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
			curPosition.y = 0.21f;
	
			curPosition.z = -0.1f;
	
			transform.position = curPosition;
		}
	}

	public void MouseDragEnd () {
		this.gameObject.transform.localScale = normalScale;
		pauseLineDragging = false;
		if(dragWhilePlaying){
			playAudioControllerScript.PlayAudioBack();
			dragWhilePlaying = false;
		}
	}
}
