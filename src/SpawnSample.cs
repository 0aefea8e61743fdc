/*
 * Backs one entry in the sample menu. Start labels it with the sample clip's name and its length
 * in bars. PointerDown and PointerUp mark a press in progress, and while it is held, Update tracks
 * the pointer in world space and sets dragged once it has moved more than 1.2 units sideways and
 * less than 3 vertically. The press also sets draggingOnUI on the CameraDrag component of the
 * object named Video, and release clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpawnSample : MonoBehaviour {
	public GameObject SampleToSpawn;
	public GameObject SideMenuSlider;


	public GameObject textName;
	public GameObject textDetails;

	public Vector3 onPressPosition;
	public Vector3 currentMousePosition;

    CameraDrag camDragScript;

	Vector3 screenPoint = new Vector3();
	Vector3 curPosition;
	
	Vector3 curScreenPoint;
	
	Vector3 offset = new Vector3();

	float touchTimer = 0;
	bool holding = false;
	bool sampleSpawned = false;
	bool dragged = false;

	float dragThreashold = 1.2f;

	float time;

	void Start(){
		GameObject video = GameObject.Find("Video");
		SideMenuSlider = GameObject.Find("Main Camera");
		textName.GetComponent<Text>().text = SampleToSpawn.gameObject.GetComponent<SampleScript>().sampleName.name;
		// Bars are beats divided by 4 using integer division, so 6 beats shows "1 Bars".
		textDetails.GetComponent<Text>().text = (SampleToSpawn.gameObject.GetComponent<SampleScript>().beats / 4).ToString() + " Bars";
        camDragScript = video.GetComponent(typeof(CameraDrag)) as CameraDrag;

	}

	void Update () {
			if(holding){
				time = Time.unscaledDeltaTime;
				touchTimer += 1f * time;
				curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
			
				curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
				currentMousePosition = curPosition;
				float xDistanceValue = Mathf.Abs(currentMousePosition.x - onPressPosition.x);
				float yDistanceValue = Mathf.Abs(currentMousePosition.y - onPressPosition.y);
				if(xDistanceValue > dragThreashold && !sampleSpawned && yDistanceValue < 3f){
					dragged = true;
				}
				
			}
	}

    public void PointerDown()
    {
        camDragScript.draggingOnUI = true;
        dragged = false;
        holding = true;
        curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);

        curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
        onPressPosition = curPosition;
    }

    public void PointerUp()
    {

        camDragScript.draggingOnUI = false;

        // Release resets the hold timer and the drag flag, so each press is measured from scratch.
        touchTimer = 0;
        if (dragged)
        {
            dragged = false;
        }
        holding = false;
    }

}
