/*
 * Shows one saved track with a slide-out action sheet. The sheet rests shifted right by
 * actionSheetOffset; toggling tweens it to x 0 while sliding the details panel left by the same
 * amount, and closing reverses both. Delete removes the track through TrackModel and destroys the
 * row. Edit stores the track's LocalId in PlayerPrefs and opens the create scene if it is not
 * already active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DigitalRuby.Tween;

public class TrackCell : MonoBehaviour
{
    public GameObject Title = null;
    public GameObject DetailsPanel = null;
    public GameObject ActionSheet = null;
    public GameObject ActionButton = null;
    public GameObject EditButton = null;

    private Track track;
    /// <summary>
    /// The distance the sheet slides: 144 with both buttons shown, or 72 in create mode, where the
    /// edit button is hidden.
    /// </summary>
    private int actionSheetOffset = 144;

    public void ConfigureWithTrack(Track track, bool createMode = false)
    {
        this.track = track;
        Title.GetComponent<Text>().text = track.Title.ToUpper();
        ActionButton.SetActive(true);
        ActionSheet.SetActive(true);

        if (createMode) {
            EditButton.SetActive(false);
            actionSheetOffset = 72;
        }

        RectTransform actionSheetRect = ActionSheet.GetComponent<RectTransform>();
        // Places the sheet at the offset, so a freshly configured cell starts with it closed.
        actionSheetRect.anchoredPosition = new Vector2(actionSheetOffset, actionSheetRect.anchoredPosition.y);
    }

    public void ToggleActionSheet()
    {
        RectTransform detailsRect = DetailsPanel.GetComponent<RectTransform>();
        RectTransform actionSheetRect = ActionSheet.GetComponent<RectTransform>();

        Vector2 detailsMove;
        Vector2 actionSheetMove;
        // An x of 0 means the sheet is open, so this branch closes it: the details go back to 0
        // and the sheet to the offset. Otherwise, with an offset of 144, the details move to -144
        // and the sheet to 0.
        if (actionSheetRect.anchoredPosition.x == 0) {
            detailsMove = new Vector2(0, detailsRect.anchoredPosition.y);
            actionSheetMove = new Vector2(actionSheetOffset, actionSheetRect.anchoredPosition.y);
        } else {
            detailsMove = new Vector2(-actionSheetOffset, detailsRect.anchoredPosition.y);
            actionSheetMove = new Vector2(0f, actionSheetRect.anchoredPosition.y);
        }

        // Both tweens last 0.1 s with the same easing so the panels move together, and each keeps
        // its y position.
        DetailsPanel.Tween(null, detailsRect.anchoredPosition, detailsMove, 0.1f, TweenScaleFunctions.CubicEaseInOut, t => {
          detailsRect.anchoredPosition = t.CurrentValue;
        }, null);

        ActionSheet.Tween(null, actionSheetRect.anchoredPosition, actionSheetMove, 0.1f, TweenScaleFunctions.CubicEaseInOut, t => {
          actionSheetRect.anchoredPosition = t.CurrentValue;
        }, null);
    }

    public void CloseActionSheet()
    {
        RectTransform detailsRect = DetailsPanel.GetComponent<RectTransform>();
        RectTransform actionSheetRect = ActionSheet.GetComponent<RectTransform>();

        // Uses the same targets as the closing branch of ToggleActionSheet, but applies them
        // whatever the current position.
        Vector2 detailsMove = new Vector2(0, detailsRect.anchoredPosition.y);
        Vector2 actionSheetMove = new Vector2(actionSheetOffset, actionSheetRect.anchoredPosition.y);

        DetailsPanel.Tween(null, detailsRect.anchoredPosition, detailsMove, 0.1f, TweenScaleFunctions.CubicEaseInOut, t => {
          detailsRect.anchoredPosition = t.CurrentValue;
        }, null);

        ActionSheet.Tween(null, actionSheetRect.anchoredPosition, actionSheetMove, 0.1f, TweenScaleFunctions.CubicEaseInOut, t => {
          actionSheetRect.anchoredPosition = t.CurrentValue;
        }, null);
    }

    public void DeleteButtonTapped()
    {
        TrackModel trackModel = Camera.main.GetComponent<TrackModel>();
        trackModel.DeleteTrack(track);

        // Detaching before Destroy takes the row out of its layout at once, since Destroy only
        // takes effect at the end of the frame.
        gameObject.transform.SetParent(null, false);
        Destroy(gameObject);
    }

    public void EditButtonTapped()
    {
        TrackModel trackModel = Camera.main.GetComponent<TrackModel>();
        trackModel.DeleteSnapshot();

        // LocalId is cast to int because PlayerPrefs stores only int, float and string values.
        PlayerPrefs.SetInt("EditTrack", (int)track.LocalId);

        // When the create scene is already active, no scene load happens.
        if(SceneManager.GetActiveScene().name != "REMX_Create")
          Camera.main.GetComponent<HubController>().LoadCreateScene();
    }
}
