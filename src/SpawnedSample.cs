/*
 * A loop sample the user drags onto the track grid. Configure must run first: it stores the pack
 * and loop, sets the label text and picks highlight colours by loop type. Pointer down records the
 * grab offset, lifts the sample off its grid point, highlights it and shows the trash can. Drag
 * events make it follow the pointer, and Update scrolls the camera near the screen edges. Pointer
 * up snaps it to the nearest free grid point that accepts the loop within 5 units, or destroys it
 * near the trash can or when nothing is close enough, then fires "track.update". Each pointer
 * handler returns at once while userModel.currentUser.IsVirgin is true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SpawnedSample: MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
    /// <summary>
    /// Cached once in Awake, so ScreenScroll keeps comparing against the width the screen had then.
    /// </summary>
    int screenWidth;
    /// <summary>
    /// Width in pixels of the band at each screen edge that triggers camera scrolling.
    /// </summary>
    readonly float boundary = 50f;

    /// <summary>
    /// Set true at the end of OnPointerDown and false in OnPointerUp; ScreenScroll moves the camera
    /// only while it is true.
    /// </summary>
    public bool dragging;

    Pack pack;
    Loop loop;

    SamplesController samplesControllerScript;
    /// <summary>
    /// World-space x distance from the sample's position to the point where it was grabbed. Drag
    /// positioning subtracts it, and placeOnGrid adds it back to find the grab point when testing
    /// the trash can.
    /// </summary>
    public float xOffset;

    PlayAudioController playHandler;
    UserModel userModel;

    Color32 highlightSampleOff;
    Color32 highlightSampleOn;

    public CameraDrag camDragScript;
    public GameObject trashCan;
    public Animator trashCanAnim;
    /// <summary>
    /// Grid point chosen on the last drop. RemoveFromGrid frees it when the sample is picked up
    /// again.
    /// </summary>
    public GameObject placedGridPoint;

    Vector3 curPosition;
    Vector3 curScreenPoint;

    public void Awake()
    {
        screenWidth = Screen.width;

        // Scene objects are found by the names "Video" and "SampleMenu", and the other references
        // come from components on the main camera, so those objects must exist before this Awake
        // runs.
        camDragScript = GameObject.Find("Video").GetComponent<CameraDrag>();
        samplesControllerScript = GameObject.Find("SampleMenu").GetComponent<SamplesController>();
        trashCan = Camera.main.GetComponent<CreateController>().trashCan;
        trashCanAnim = trashCan.GetComponent<Animator>();
        playHandler = Camera.main.GetComponent<PlayAudioController>();
        userModel = Camera.main.GetComponent<UserModel>();
    }

    public void Update()
    {
        ScreenScroll();
    }

    /// <summary>
    /// Called every frame from Update and once from BeginDragging. Example: with a width of 1080, a
    /// pointer at x 1040 is past 1030, so while dragging the camera moves right by 3 units per
    /// second.
    /// </summary>
    public void ScreenScroll()
    {
        if (userModel.currentUser.IsVirgin)
            return;

        if (Input.mousePosition.x > screenWidth - boundary && dragging == true)
        {
            Vector3 right = new Vector3(3f * Time.deltaTime, 0f, 0f);

            Camera.main.transform.Translate(right);
            // Parenting the sample to the camera carries it along with the moving view, so it
            // stays under the pointer.
            gameObject.transform.SetParent(Camera.main.gameObject.transform);
        }
        else if (Input.mousePosition.x < boundary && dragging == true)
        {
            Vector3 left = new Vector3(-3f * Time.deltaTime, 0f, 0f);

            Camera.main.transform.Translate(left);
            gameObject.transform.SetParent(Camera.main.gameObject.transform);
        }
        else
        {
            // Outside the edge bands, or when not dragging, the sample is detached from the camera
            // on every frame.
            gameObject.transform.SetParent(null);
        }
    }

    public void Configure(Pack pack, Loop loop)
    {
        this.pack = pack;
        this.loop = loop;

        // Set the tag
        gameObject.tag = "PlacedSample";

        // set the sampleName and loopName text
        transform.GetChild(2).GetComponent<TextMesh>().text = Truncate(pack.Title.ToUpper(), 7 * loop.Bars);

        // The pack label allows 7 characters per bar, so 4 bars allow 28. Loop titles get the
        // fixed limits below. Any other bar count leaves child 0's text unchanged.
        switch (loop.Bars)
        {
            case 2:
                transform.GetChild(0).GetComponent<TextMesh>().text = Truncate(loop.Title, 12);
                break;
            case 4:
                transform.GetChild(0).GetComponent<TextMesh>().text = Truncate(loop.Title, 24);
                break;
            case 8:
                transform.GetChild(0).GetComponent<TextMesh>().text = Truncate(loop.Title, 52);
                break;
            case 16:
                transform.GetChild(0).GetComponent<TextMesh>().text = Truncate(loop.Title, 108);
                break;
        }

        // A type not listed leaves both colours at their default value.
        switch (loop.Type)
        {
            case "drum":
                highlightSampleOff = new Color(0.6784314f, 0.6235294f, 0.8980392f); //AD9FE5
                highlightSampleOn = new Color(0.5294118f, 0.4117647f, 1); //8769FF
                break;
            case "bass":
                highlightSampleOff = new Color(0.3176471f, 0.8784314f, 0.9098039f); //51E0E8
                highlightSampleOn = new Color(0f, 0.8235294f, 1f); //00D2FF
                break;
            case "melody":
                highlightSampleOff = new Color(0.9450981f, 0.3803922f, 0.3921569f); //F16164
                highlightSampleOn = new Color(1f, 0.1843137f, 0.2f); //FF2F33
                break;
            case "vocal":
                highlightSampleOff = new Color(0.6745098f, 0.9686275f, 0.5333334f); //ACF788
                highlightSampleOn = new Color(0.5607843f, 1f, 0.345098f); //8FFF58
                break;
            case "effect":
                highlightSampleOff = new Color(0.9607843f, 0.8627451f, 0.5960785f); //F5DC98
                highlightSampleOn = new Color(1f, 0.8f, 0.2509804f); //FFCC40
                break;
        }

        // Child 1 starts in the off colour. Its HighlightSample receives both colours for
        // HighlightOn and HighlightOff.
        transform.GetChild(1).GetComponent<SpriteRenderer>().color = highlightSampleOff;
        transform.GetChild(1).gameObject.GetComponent<HighlightSample>().highlightSampleOff = highlightSampleOff;
        transform.GetChild(1).gameObject.GetComponent<HighlightSample>().highlightSampleOn = highlightSampleOn;
    }

    /// <summary>
    /// Example: "ABCDEFGHIJ" with a limit of 7 becomes "ABCDEFG...", so the result can be up to
    /// three characters longer than maxChars.
    /// </summary>
    static string Truncate(string value, int maxChars)
    {
        return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
    }

    /// <summary>
    /// The offset is measured before BeginDragging moves the object, so the grab point stays under
    /// the pointer. dragging is set only afterwards, so the ScreenScroll call inside BeginDragging
    /// still sees it as false.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (userModel.currentUser.IsVirgin)
            return;

        GetOffset();
        BeginDragging(eventData);
        RemoveFromGrid();
        dragging = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (userModel.currentUser.IsVirgin)
            return;

        // EndDragging may destroy this object through placeOnGrid, and dragging is cleared after
        // it.
        EndDragging(eventData);
        dragging = false;
    }

    // Default offset from the anchor, based on the loop's length in bars.
    public void OffsetAmount()
    {
        // Example: 4 bars give -3.2.
        xOffset = -0.8f * loop.Bars;
    }

    public void GetOffset()
    {
        curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
        curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint);
        // Example: with the pointer at world x 5 and the sample at 3.5, xOffset is 1.5, so the
        // sample is later drawn 1.5 units left of the pointer.
        xOffset =curPosition.x - gameObject.transform.position.x;
    }

    public void BeginDragging(PointerEventData eventData)
    {
        gameObject.transform.GetChild(1).GetComponent<HighlightSample>().HighlightOn();

        gameObject.GetComponent<TrashCanHighlighter>().enabled = true;

        // if the xOffset is zero, set it according to XOffsetAmount
        if (xOffset == 0)
        {
            // Only a zero offset gets the default. The next line flips its sign, so -3.2 becomes
            // -3.2 + 6.4 = 3.2.
            OffsetAmount();

            // Set The XOffset To Positive Value Correctly.
            xOffset += -xOffset * 2;
        }

        // If the pointer raycast hit something, use its world position
        if (eventData.pointerCurrentRaycast.worldPosition != new Vector3(0, 0, 0))
        {
            // Update Game Object Position
            gameObject.transform.position = new Vector3(eventData.pointerCurrentRaycast.worldPosition.x, eventData.pointerCurrentRaycast.worldPosition.y, -1) + new Vector3(-xOffset, 0, 0);
            // A raycast that misses reports a zero world position, so a hit at the exact origin
            // also counts as a miss and takes the mouse fallback. z is fixed at -1 in both
            // branches.
            ScreenScroll();
        }
        // Otherwise fall back to the mouse position
        else
        {
            // The mouse fallback converts screen to world with the mouse position's own z.
            Vector3 pointerWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            gameObject.transform.position = new Vector3(pointerWorld.x, pointerWorld.y, -1) + new Vector3(-xOffset, 0, 0);
            ScreenScroll();
        }

        trashCan.SetActive(true);

        // The in-animation restarts only when it isn't already the current state, so repeated
        // presses don't replay it.
        if (!trashCanAnim.GetCurrentAnimatorStateInfo(0).IsName("TrashCanAnimIn"))
        {
            trashCanAnim.Play("TrashCanAnimIn", 0, 0f);
            trashCanAnim.enabled = true;
        }

        if (userModel.currentUser.IsVirgin)
            Camera.main.GetComponent<CreateController>().ShowStep(2);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Uses the same raycast-or-mouse placement as BeginDragging, subtracting xOffset so the
        // grab point follows the pointer.
        if (userModel.currentUser.IsVirgin)
            return;

        // If the pointer raycast hit something, use its world position
        if (eventData.pointerCurrentRaycast.worldPosition != new Vector3(0, 0, 0))
        {
            // Update Game Object Position
            gameObject.transform.position = new Vector3(eventData.pointerCurrentRaycast.worldPosition.x, eventData.pointerCurrentRaycast.worldPosition.y, -1) + new Vector3(-xOffset, 0, 0);
        }
        // Otherwise fall back to the mouse position
        else
        {
            Vector3 pointerWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            gameObject.transform.position = new Vector3(pointerWorld.x, pointerWorld.y, -1) + new Vector3(-xOffset, 0, 0);
        }

        // Raised on every drag event and cleared in EndDragging. The sample menu's SlideDown is
        // also called on each drag event.
        camDragScript.draggingOnUI = true;
        samplesControllerScript.SlideDown();
    }

    public void EndDragging(PointerEventData eventData)
    {
        // The highlight, the trash highlighter and the CameraDrag flag are reset before
        // placeOnGrid, which can destroy this object.
        gameObject.transform.GetChild(1).GetComponent<HighlightSample>().HighlightOff();
        gameObject.GetComponent<TrashCanHighlighter>().enabled = false;

        camDragScript.draggingOnUI = false;
        placeOnGrid();
    }

    public void RemoveFromGrid()
    {
        if (placedGridPoint != null)
        {
            // The grid point is released with the beat count from loop.CalculateBeats.
            // placedGridPoint keeps its value until the next drop reassigns it.
            GridPoint gridPoint = placedGridPoint.GetComponent<GridPoint>();
            gridPoint.isDisabled = false;
            gridPoint.RemoveSample(loop.CalculateBeats());
        }

        // Fires even when the sample was never on the grid.
        EventManager.TriggerEvent("track.update");

        // If the track is playing, stop then play again
        if (playHandler.playingAudio)
        {
            // Pausing and then calling PlayAudioBack restarts playback so the track reflects the
            // change.
            playHandler.PauseAudio();
            playHandler.PlayAudioBack();
        }
        
        GameObject[] placedSamples = GameObject.FindGameObjectsWithTag("PlacedSample");
        // The count includes this sample, whose tag is still PlacedSample, so a result of 1 or
        // less means no other sample remains.
        if (placedSamples.Length <= 1) {
            Camera.main.GetComponent<CreateController>().DisableSaveButton();
        }
    }

    private void placeOnGrid() {
        // z is flattened to 0 before measuring distances to grid points.
        Vector3 currentPosition = new Vector3(transform.position.x, transform.position.y, 0);

        GameObject gridPoint = findClosestGridPoint(currentPosition);

        // null check gridPoint
        if (gridPoint != null)
        {
            float closest = Vector3.Distance(currentPosition, gridPoint.transform.position);
            // Measured from the grab point (position x plus xOffset), not from the sample's
            // position.
            float trashCanDist = Vector3.Distance(new Vector3(currentPosition.x + xOffset, currentPosition.y, currentPosition.z), GameObject.FindGameObjectWithTag("TrashCan").transform.position);
            GridPoint gridPointCol = gridPoint.GetComponentInParent<GridPoint>();

            // Assigned before the branches below, even when the sample is then destroyed.
            placedGridPoint = gridPoint;

            // If Sample Dropped On Trash Can Then Destroy
            if (trashCanDist <= 1.2)
            {
                if(userModel.currentUser.IsVirgin)
                    Camera.main.GetComponent<CreateController>().ShowStep(1);

                // Unity's Destroy takes effect after the current frame, so the animation and event
                // at the end of this method still run.
                Destroy(gameObject);
            }
                
            // else if the distance from the closest grid point to the drop location is close enough, place the sample    
            else if (closest <= 5)
            {
                // Marking the point disabled makes findClosestGridPoint, which by default wants
                // disabled false, skip it for other samples.
                gridPointCol.isDisabled = true;
                gridPointCol.AddSample(loop, pack);

                transform.position = gridPoint.transform.position;

                if (playHandler.playingAudio)
                {
                    playHandler.PauseAudio();
                    playHandler.PlayAudioBack();
                }

                if (userModel.currentUser.IsVirgin)
                    Camera.main.GetComponent<CreateController>().ShowStep(3);

                // Placing any sample enables saving. RemoveFromGrid disables it when no other
                // sample is left.
                Camera.main.GetComponent<CreateController>().EnableSaveButton();
            }
                
            // sample is not near any point, delete it
            else
            {
                if(userModel.currentUser.IsVirgin)
                    Camera.main.GetComponent<CreateController>().ShowStep(1);

                Destroy(gameObject);
            }                
        }

        // If for some reason grid point is actually null, delete self.
        if (gridPoint == null)
        {
            // Reached when no free, placeable grid point lies within 50 units.
            Destroy(gameObject);
        }

        // make the trash can animate out
        trashCanAnim.Play("TrashCanAnimOut", 0, 0f);
        trashCanAnim.enabled = true;        

        EventManager.TriggerEvent("track.update");
    }

    // Finds the closest grid point whose isDisabled flag matches the requested value
    // and on which the loop can be placed.
    GameObject findClosestGridPoint(Vector3 currentPosition, float closest = 50, bool disabled = false)
    {
        // Linear scan over every GridPoint-tagged object. closest starts at 50, so only points
        // nearer than that qualify, and the strict comparison keeps the first of two equally near
        // points.
        GameObject[] gameObjectAr = GameObject.FindGameObjectsWithTag("GridPoint");
        GameObject outGameObj = null;

        foreach (GameObject gameObj in gameObjectAr)
        {
            float dist = Vector3.Distance(currentPosition, gameObj.transform.position);

            GridPoint gridPoint = gameObj.GetComponentInParent<GridPoint>();

            // if dist closer (than closest initialised to max distance away), and grid point's isDisabled value equals the required disabled value parameter being passed in
            if (dist < closest && gridPoint.isDisabled.Equals(disabled))
            {
                // canPlace is read right after CheckBars runs with this loop's bars and id, so
                // each candidate is checked against this loop.
                gridPoint.CheckBars(loop.Bars, loop.id);

                if (gridPoint.canPlace)
                {
                    closest = dist;
                    outGameObj = gameObj;
                }                    
            }
        }


        return outGameObj;
    }
}
