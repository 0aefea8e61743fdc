/*
 * Colours a sample's sprite with the on colour while the timeline's trigger collider overlaps it,
 * and with the off colour when the timeline leaves. It also turns off on the "highlight.off" event
 * unless audio is playing. References left empty in the inspector fall back in Awake to this
 * object's transform and scene objects found by name.
 */
using UnityEngine;

public class HighlightSample : MonoBehaviour
{

    public GameObject timeline;

    public Transform sprite;

    public GameObject mainCamera;

    public Color32 highlightSampleOn;
    public Color32 highlightSampleOff;

    private UnityEngine.Events.UnityAction turnOffHighlight;


    // Use this for initialization
    void Awake()
    {
        // Stored so that OnDisable removes the same listener that OnEnable added.
        turnOffHighlight = HighlightOff;

        if (sprite == null)
        {
            sprite = this.gameObject.transform;
        }
        if (timeline == null)
        {
            timeline = GameObject.Find("Timeline");
        }
        if (mainCamera == null)
        {
            mainCamera = GameObject.Find("Main Camera");
        }
    }

    //events
    public void OnEnable()
    {
        EventManager.StartListening("highlight.off", turnOffHighlight);
    }

    public void OnDisable()
    {
        EventManager.StopListening("highlight.off", turnOffHighlight);
    }

    public void HighlightOff()
    {
        // During playback the broadcast is ignored, and the trigger callbacks below alone decide
        // the colour.
        if (!mainCamera.GetComponent<PlayAudioController>().playingAudio)
        {
            sprite.GetComponent<SpriteRenderer>().color = highlightSampleOff;
        }
    }

    public void HighlightOn()
    {
        sprite.GetComponent<SpriteRenderer>().color = highlightSampleOn;
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.tag == "Timeline")
        {
            // OnTriggerStay fires on every physics step of the overlap, so it re-lights the sprite
            // even if HighlightOff ran during the overlap.
            sprite.GetComponent<SpriteRenderer>().color = highlightSampleOn;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Timeline")
        {
            sprite.GetComponent<SpriteRenderer>().color = highlightSampleOff;
        }
    }
}
