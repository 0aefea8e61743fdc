/*
 * Drives the track-editing screen. On start it chooses what to put on the grid: a tutorial track,
 * a track being edited, an unsaved snapshot, or an empty grid. After that, each "track.update"
 * event refreshes the time display and the save button and stores a new snapshot. Each loading
 * path runs through a short coroutine that shows the loading panel and then calls loadTrackData,
 * which turns the update listener off while samples are placed. Saving gathers every distributor's
 * samples into a Track for the track model. The "EditTrack" PlayerPrefs key ties the grid to a
 * stored track across saves, edits and scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using Facebook.Unity;

public class CreateController : MonoBehaviour
{
    private UserModel userModel;
    private TrackModel trackModel;
    private PackModel packModel;
    /// <summary>
    /// Holds the distributors for tracks 1 to 8 in that order, so index n-1 serves sample line n
    /// (see loadTrackData).
    /// </summary>
    private List<GameObject> trackDistributors = new List<GameObject>();
    /// <summary>
    /// Each delegate is created once in Awake and kept, so OnDisable hands StopListening the same
    /// instance that OnEnable registered.
    /// </summary>
    private UnityEngine.Events.UnityAction trackUpdateListener;
    private UnityEngine.Events.UnityAction showLoadingListener;
    private UnityEngine.Events.UnityAction hideLoadingListener;

    public GameObject tracksPanel;
    public GameObject animatedTracksPanel;
    public GameObject savePanel;
    public GameObject trackTitle;
    public GameObject trackTime;
    public GameObject saveTrackTitle;
    public GameObject saveTrackShared;
    public GameObject saveTrackInfoText;
    public GameObject hubLoading;
    public GameObject trashCan;
    public GameObject trashCanHolder;
    public GameObject loadingPanel;
    public GameObject saveButton;
    public GameObject missingSamples;
    public GameObject missingSamplesPackName;
    public GameObject publishedSongDialog;
    public GameObject publishedSongDialogSongName;
    public GameObject publishedSongDialogSongObject;
    public GameObject publishedSongDialogSongMinorMessage;
    public GameObject[] sampleTabs;
    public GameObject tracksScoller;
    public GameObject ftuePanel;
    public GameObject[] steps;
    public GameObject skipButton;

    public void Awake()
    {
        // The loop runs i = 1 to 8 and looks up objects named "Track 1 Distributor" through "Track
        // 8 Distributor", giving eight entries in line order.
        for (int i = 1; i < 9; i++)
        {
            trackDistributors.Add(GameObject.Find("Track " + i + " Distributor"));
        }
        // The three models are read from components on the main camera.
        userModel = Camera.main.GetComponent<UserModel>();
        trackModel = Camera.main.GetComponent<TrackModel>();
        packModel = Camera.main.GetComponent<PackModel>();

        trackUpdateListener = new UnityEngine.Events.UnityAction(UpdateTrackData);
        showLoadingListener = new UnityEngine.Events.UnityAction(ShowLoading);
        hideLoadingListener = new UnityEngine.Events.UnityAction(HideLoading);
    }

    public void Start()
    {
        // Locks the screen to landscape: auto-rotation is allowed only between the two landscape
        // orientations.
        Screen.fullScreen = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;

        // A user with IsVirgin set gets the tutorial track and the FTUE steps instead of any saved
        // work; every other user first has create.visited recorded.
        if (userModel.currentUser.IsVirgin)
        {
            TrackSnapshot snapshot = trackModel.LoadTutorialTrack();
            StartCoroutine(WaitBeforeLoadingFTUE(snapshot));
        }
        else
        {
            // track that user has gone to create
            PlayerPrefs.SetInt("create.visited", 1);

            // Order of precedence: a track being edited (the EditTrack key) wins over an unsaved
            // snapshot. With no snapshot, the track list slides in only for a logged-in user who
            // has at least one track; otherwise the list panel is closed.
            if(PlayerPrefs.HasKey("EditTrack"))
            {
                StartCoroutine(WaitBeforeLoadIngSong());
            }
            else
            {
                var snapshot = trackModel.LoadSnapshot();
                if (snapshot != null)
                {
                    StartCoroutine(WaitBeforeLoadIngSnapshot(snapshot));
                }
                else
                {
                    if (!userModel.IsLoggedIn())
                    {
                        CloseTracksButtonTapped();
                    }
                    else if (trackModel.GetTracksForUser(userModel.currentUser).Count() > 0)
                    {
                        ShowTracksList();
                    }
                    else
                    {
                        CloseTracksButtonTapped();
                    }
                }
            }
        }

        // Moves the trash can holder by screen aspect ratio: 16:9 (about 1.78) puts it at x = -2,
        // 3:2 (1.5) at x = -4, and narrower screens such as 4:3 (1.33) at x = -5.5.
        if(Camera.main.aspect >= 1.7)
        {
            trashCanHolder.transform.position = new Vector3(-2f, 0f, -6.68f);
        }
        else if (Camera.main.aspect >= 1.5)
        {
            trashCanHolder.transform.position = new Vector3(-4f, 0f, -6.68f);
        }
        else
        {
            trashCanHolder.transform.position = new Vector3(-5.5f, 0f, -6.68f);
        }

        // Runs after any load coroutine started above has shown the loading panel and reached its
        // wait, so track data is placed on the grid only after this call returns.
        trackModel.SyncTracks();
    }

    /// <summary>
    /// Activates only the step object at index step and hides the rest; an index outside the array
    /// hides every step. The skip button shows for steps 0 to 5 and hides from step 6 on, so
    /// ShowStep(6) hides it.
    /// </summary>
    public void ShowStep(int step)
    {
        for (int i = 0; i < steps.Length; i++)
        {
            if(i == step)
            {
                steps[i].SetActive(true);
            }
            else
            {
                steps[i].SetActive(false);
            }
        }

        if (step < 6)
        {
            skipButton.SetActive(true);
        }
        else
        {
            skipButton.SetActive(false);
        }
    }

    public void SkipFTUE()
    {
        CompleteFTUE(true);
    }

    /// <summary>
    /// Ends the tutorial, skipped or not. It records completion on the user model and hides the
    /// FTUE panel. It then re-enables the sample menu controls that disableUI locked and clears the
    /// grid through NewTrack, so the tutorial track is not kept.
    /// </summary>
    public void CompleteFTUE(bool skipped = false)
    {
        userModel.CompleteFTUE(skipped);
        ftuePanel.SetActive(false);
        steps[0].SetActive(true);
        packModel.ResetRecentPacks();
        enableUI();
        NewTrack();
        var sampleController = GameObject.Find("SampleMenu").GetComponent<SamplesController>();
        sampleController.SlideUp();
        sampleController.UpdateDefaultState();
    }

    /// <summary>
    /// The three loading coroutines share one pattern: show the loading panel, wait 0.02 seconds so
    /// at least one frame passes with it visible, run the load, then hide it. Here the track id
    /// comes from the EditTrack key.
    /// </summary>
    IEnumerator WaitBeforeLoadIngSong()
    {
        loadingPanel.SetActive(true);

        yield return new WaitForSeconds(0.02f);
        EditTrack(PlayerPrefs.GetInt("EditTrack"));

        loadingPanel.SetActive(false);
    }

    IEnumerator WaitBeforeLoadIngSnapshot(TrackSnapshot snapshot)
    {
        loadingPanel.SetActive(true);

        yield return new WaitForSeconds(0.02f);
        loadTrackData(snapshot);

        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Locks the sample menu before the wait, then opens the FTUE panel at step 0 once the tutorial
    /// track is placed. The controls stay locked until CompleteFTUE calls enableUI.
    /// </summary>
    IEnumerator WaitBeforeLoadingFTUE(TrackSnapshot snapshot)
    {
        loadingPanel.SetActive(true);
        disableUI();

        yield return new WaitForSeconds(0.02f);
        loadTrackData(snapshot);
        ftuePanel.SetActive(true);
        ShowStep(0);

        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Locks the sample tabs, the slider button and both scrollers; enableUI unlocks exactly the
    /// same set. These objects are found by scene path, so renaming them in the hierarchy breaks
    /// the lookups.
    /// </summary>
    private void disableUI()
    {
        foreach (var tab in sampleTabs)
        {
            tab.GetComponent<Button>().interactable = false;
        }

        GameObject.Find("SampleMenu/TabMenu/SliderButton").GetComponent<Button>().interactable = false;
        GameObject.Find("SampleMenu/SampleArea/PacksScroller").GetComponent<ScrollRect>().enabled = false;
        GameObject.Find("SampleMenu/SampleArea/LoopsScroller").GetComponent<ScrollRect>().enabled = false;
    }

    private void enableUI()
    {
        foreach (var tab in sampleTabs)
        {
            tab.GetComponent<Button>().interactable = true;
        }

        GameObject.Find("SampleMenu/TabMenu/SliderButton").GetComponent<Button>().interactable = true;
        GameObject.Find("SampleMenu/SampleArea/PacksScroller").GetComponent<ScrollRect>().enabled = true;
        GameObject.Find("SampleMenu/SampleArea/LoopsScroller").GetComponent<ScrollRect>().enabled = true;
    }

    /// <summary>
    /// The loading show and hide events let any component that triggers them toggle this screen's
    /// loading panel.
    /// </summary>
    public void OnEnable()
    {
        EventManager.StartListening("loading.show", showLoadingListener);
        EventManager.StartListening("loading.hide", hideLoadingListener);
        enableUpdateListener();
    }

    public void OnDisable()
    {
        EventManager.StopListening("loading.show", showLoadingListener);
        EventManager.StopListening("loading.hide", hideLoadingListener);
        disableUpdateListener();
    }

    private void enableUpdateListener()
    {
        EventManager.StartListening("track.update", trackUpdateListener);
    }

    private void disableUpdateListener()
    {
        EventManager.StopListening("track.update", trackUpdateListener);
    }

    public void ShowLoading()
    {
        loadingPanel.SetActive(true);
    }

    public void HideLoading()
    {
        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Handler for track.update. It refreshes the time and the save button, then, when IsVirgin is
    /// false, stores a snapshot so unsaved work can be restored on the next Start.
    /// </summary>
    public void UpdateTrackData()
    {
        this.UpdateUI();

        if(!userModel.currentUser.IsVirgin)
        {
            this.takeSnapshot();
        }
    }

    /// <summary>
    /// Asks each distributor to recompute its length, then takes the largest endTimeOfLastSample as
    /// the song length. Example: ends of 42.9 and 75.4 seconds give 75.4, which casts to 75 and
    /// shows as 75/60 = 1 and 75%60 = 15, that is "1:15".
    /// </summary>
    public void UpdateUI()
    {
        float maxEndTime = 0.0f;

        foreach (GameObject go in trackDistributors)
        {
            go.GetComponent<TrackDistributor>().CurrentLengthOfThisTrack();

            if (maxEndTime < go.GetComponent<TrackDistributor>().endTimeOfLastSample)
                maxEndTime = go.GetComponent<TrackDistributor>().endTimeOfLastSample;
        }

        int currentMinutes = (int)maxEndTime / 60;
        int currentSeconds = (int)maxEndTime % 60;

        trackTime.GetComponent<Text>().text = string.Format("{0}:{1:00}", currentMinutes.ToString(), currentSeconds);

        // The save button is enabled only when at least one sample ends after time zero.
        if (maxEndTime > 0.0f)
        {
            this.EnableSaveButton();
        }
        else
        {
            this.DisableSaveButton();
        }
    }

    /// <summary>
    /// Removing the EditTrack key makes the next save create a new track instead of overwriting the
    /// one last edited.
    /// </summary>
    public void NewTrack()
    {
        CloseTracksButtonTapped();
        PlayerPrefs.DeleteKey("EditTrack");
        resetGrid();
        UpdateUI();
        AnalyticsManager.LogNewTrack();
    }

    /// <summary>
    /// The update listener is off while clearing, so any track.update raised as samples are removed
    /// does not reach UpdateTrackData and store a snapshot of a half-cleared grid. The snapshot is
    /// deleted and the listener turned back on at the end.
    /// </summary>
    private void resetGrid()
    {
        EventManager.TriggerEvent("preview.stop");
        BroadcastMessage("StopAudio");
        disableUpdateListener();

        // Each placed sample is taken off its grid before its object is destroyed; then each
        // distributor's track and looping state is cleared.
        GameObject[] spawnedSamples = GameObject.FindGameObjectsWithTag("PlacedSample");
        foreach (GameObject sample in spawnedSamples)
        {
            sample.GetComponent<SpawnedSample>().RemoveFromGrid();
            Destroy(sample);
        }
        foreach (GameObject go in trackDistributors)
        {
            go.GetComponent<TrackDistributor>().ClearOutTracks();
            go.GetComponent<TrackDistributor>().ClearOutLooping();
        }
        trackTitle.GetComponent<Text>().text = string.Empty;
        saveTrackTitle.GetComponent<InputField>().text = string.Empty;

        var sampleController = GameObject.Find("SampleMenu").GetComponent<SamplesController>();
        sampleController.SlideUp();

        trackModel.DeleteSnapshot();
        UpdateUI();
        enableUpdateListener();
    }

    /// <summary>
    /// Stops playback, shows the hub loading overlay and switches to portrait, then the hub scene
    /// loads half a second later.
    /// </summary>
    public void HomeButtonTapped()
    {
        EventManager.TriggerEvent("preview.stop");
        hubLoading.SetActive(true);
        BroadcastMessage("StopAudio");
        Screen.orientation = ScreenOrientation.Portrait;
        StartCoroutine(WaitForScene());
    }

    IEnumerator WaitForScene()
    {
        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene("REMX_Hub", LoadSceneMode.Single);
    }

    /// <summary>
    /// Puts the panel one panel-width off the left edge, activates it and tweens it to x = 0 over
    /// 0.2 seconds while the list is rebuilt. Opening and closing use the same tween key,
    /// "HideTracksPanel".
    /// </summary>
    public void TracksButtonTapped()
    {
        RectTransform tracksRect = animatedTracksPanel.GetComponent<RectTransform>();
        tracksRect.anchoredPosition = new Vector2(-tracksRect.rect.width, tracksRect.anchoredPosition.y);
        tracksPanel.SetActive(true);

        animatedTracksPanel.Tween("HideTracksPanel", tracksRect.anchoredPosition, new Vector2(0f, tracksRect.anchoredPosition.y), 0.2f, DigitalRuby.Tween.TweenScaleFunctions.CubicEaseIn, (t) =>
        {
            tracksRect.anchoredPosition = t.CurrentValue;
        }, null);

        ShowTracksList();
    }

    /// <summary>
    /// Slides the panel out to minus its own width and deactivates it only when the tween
    /// completes, so it stays visible while moving out.
    /// </summary>
    public void CloseTracksButtonTapped()
    {
        RectTransform tracksRect = animatedTracksPanel.GetComponent<RectTransform>();
        float offset = -tracksRect.rect.width;

        animatedTracksPanel.Tween("HideTracksPanel", tracksRect.anchoredPosition, new Vector2(offset, tracksRect.anchoredPosition.y), 0.2f, DigitalRuby.Tween.TweenScaleFunctions.CubicEaseIn, (t) =>
        {
            tracksRect.anchoredPosition = t.CurrentValue;
        }, (t) => 
        {
            tracksPanel.SetActive(false);
        });
    }

    /// <summary>
    /// Stops playback and opens the save panel, then decides whether sharing is allowed. The share
    /// button is interactable only for a logged-in user whose longest track ends after 30 seconds:
    /// a 30.0 second song cannot be shared, but a 30.1 second one can.
    /// </summary>
    public void SaveButtonTapped()
    {
        EventManager.TriggerEvent("preview.stop");
        BroadcastMessage("StopAudio");

        float maxEndTime = 0f;
        saveTrackInfoText.GetComponent<Text>().text = "Song must be longer than 30 seconds to share";

        savePanel.SetActive(true);

        foreach (GameObject go in trackDistributors)
        {
            TrackDistributor distributor = go.GetComponent<TrackDistributor>();
            distributor.CurrentLengthOfThisTrack();

            if (maxEndTime < distributor.endTimeOfLastSample)
                maxEndTime = distributor.endTimeOfLastSample;
        }

        if (userModel.IsLoggedIn())
        {
            if (maxEndTime > 30)
            {
                saveTrackShared.GetComponent<Button>().interactable = true;
                saveTrackInfoText.GetComponent<Text>().text = "Song must be longer than 30 seconds to share";
            }
            else
            {
                saveTrackShared.GetComponent<Button>().interactable = false;
                saveTrackInfoText.GetComponent<Text>().text = "Song must be longer than 30 seconds to share";
            }
        }
        else
        {
            saveTrackShared.GetComponent<Button>().interactable = false;
            saveTrackInfoText.GetComponent<Text>().text = "You must be logged in to share your song";
        }
    }

    public void CloseSaveButtonTapped()
    {
        savePanel.SetActive(false);
    }

    /// <summary>
    /// Every validation exit hides the loading indicator before returning. An empty title or "New
    /// Track" is dropped with no message; a profane title, or a title already in use by a new
    /// track, shows a message in the save panel.
    /// </summary>
    public void SaveTrack(bool shareTrack)
    {
        EventManager.TriggerEvent("loading.show");

        string title = saveTrackTitle.GetComponent<InputField>().text.Trim();
        title = TextValidation.ReplaceInvalid(title);
        saveTrackTitle.GetComponent<InputField>().text = title;

        if (title.Length == 0 || title == "New Track")
        {
            EventManager.TriggerEvent("loading.hide");
            return;
        }

        if (Camera.main.GetComponent<ProfanityFilter>().CheckForProfanity(title))
        {
            saveTrackInfoText.GetComponent<Text>().text = "Bad language detected. That name is not allowed";
            EventManager.TriggerEvent("loading.hide");
            return;
        }

        // The duplicate-name check is skipped while a track is being edited, so an edited track
        // can be saved again under its own name.
        if (trackModel.TrackNameExists(title) && !PlayerPrefs.HasKey("EditTrack"))
        {
            EventManager.TriggerEvent("loading.hide");
            saveTrackInfoText.GetComponent<Text>().text = "You already have a song by that name!";
            return;
        }

        trackTitle.GetComponent<Text>().text = title;

        Track track;
        // While editing, the stored track is reused and its sample list is replaced. If that track
        // cannot be loaded or is already shared, the key is dropped and a new track is created
        // instead.
        if (PlayerPrefs.HasKey("EditTrack"))
        {
            track = trackModel.LoadLocalTrack(PlayerPrefs.GetInt("EditTrack"));
            if (track == null || track.Shared)
            {
                PlayerPrefs.DeleteKey("EditTrack");
                track = new Track();
            }

            track.samples = new List<Sample>();
        }
        else
        {
            track = new Track();
        }

        track.Title = title;
        track.Shared = shareTrack;

        // Samples from all distributors are appended in line order, 1 to 8, and the song length is
        // the largest endTimeOfLastSample among them.
        float maxEndTime = 0f;
        foreach (GameObject go in trackDistributors)
        {
            TrackDistributor distributor = go.GetComponent<TrackDistributor>();
            if (maxEndTime < distributor.endTimeOfLastSample)
                maxEndTime = distributor.endTimeOfLastSample;

            track.samples.AddRange(distributor.samples);
        }
        track.Length = maxEndTime;

        // When the save completes, the panel closes and the snapshot is dropped. The track's
        // LocalId becomes the EditTrack key, so later saves update this track.
        trackModel.SaveTrack(track, (success) => 
        {
            savePanel.SetActive(false);
            trackModel.DeleteSnapshot();
            EventManager.TriggerEvent("loading.hide");

            PlayerPrefs.SetInt("EditTrack", track.LocalId.Value);
            AnalyticsManager.LogSaveTrack(track);

            // Lets figure out if a track is shared and the user has already shared a song...
            int shareTrackCount = PlayerPrefs.GetInt("SongShared");

            // SongShared acts as a flag. The first shared song activates the full published dialog
            // with the song name and sets the flag to 1; every later shared save activates only
            // the minor message object.
            if (track.Shared && shareTrackCount < 1)
            {
                publishedSongDialog.SetActive(true);
                publishedSongDialogSongObject.SetActive(true);
                publishedSongDialogSongName.GetComponent<Text>().text = track.title;
                PlayerPrefs.SetInt("SongShared", 1);
            }
            else if (track.Shared && shareTrackCount >= 1)
            {
                publishedSongDialogSongMinorMessage.SetActive(true);
            }
        });
    }

    /// <summary>
    /// Resets all three dialog parts so that either message variant starts hidden next time.
    /// </summary>
    public void ClosePublishedSongDialog()
    {
        publishedSongDialog.SetActive(false);
        publishedSongDialogSongObject.SetActive(false);
        publishedSongDialogSongMinorMessage.SetActive(false);
    }

    public void UpdateTitle(string title)
    {
        saveTrackTitle.GetComponent<InputField>().text = title;
        trackTitle.GetComponent<Text>().text = title;
    }

    /// <summary>
    /// Destroys the existing cells, then creates one TrackCell for each of the current user's
    /// tracks, each wired to open its track. Destroy takes effect at the end of the frame, so old
    /// and new cells share the container until then.
    /// </summary>
    void ShowTracksList()
    {
        EventManager.TriggerEvent("preview.stop");

        GameObject resource = (GameObject)Resources.Load("Prefabs/TrackCell");

        foreach (Transform child in tracksScoller.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (Track track in trackModel.GetTracksForUser(userModel.currentUser))
        {
            GameObject cell = Instantiate(resource);
            cell.GetComponent<TrackCell>().ConfigureWithTrack(track, true);
            addButtonHandler(cell, track);

            // SetParent with worldPositionStays false keeps the prefab's local layout inside the
            // scroller.
            cell.transform.SetParent(tracksScoller.transform, false);
        }
    }

    /// <summary>
    /// A tap drops the snapshot and stores the id as EditTrack before loading, so a later Start
    /// reopens this track rather than older unsaved work.
    /// </summary>
    void addButtonHandler(GameObject cell, Track track)
    {
        Button btn = cell.GetComponent<Button>();
        btn.onClick.AddListener(() =>
        {
            trackModel.DeleteSnapshot();
            PlayerPrefs.SetInt("EditTrack", track.LocalId.Value);
            EditTrack(track.LocalId.Value);
        });
    }

    /// <summary>
    /// Closes the list even when the track cannot be loaded. The grid is cleared before samples are
    /// checked, so a track with missing loops leaves an empty grid with the missing samples dialog.
    /// </summary>
    public void EditTrack(int trackID)
    {
        Track track = trackModel.LoadLocalTrack(trackID);
        CloseTracksButtonTapped();

        if(track == null)
        {
            return;
        }

        resetGrid();

        var missingPacks = new List<string>();
        // Any sample with no Loop stops the check at once with a general message. Otherwise the
        // titles of packs with loops not yet downloaded are collected once each and joined with
        // commas; two such loops from one pack give one name.
        foreach (var sample in track.samples)
        {
            if(sample.Loop == null)
            {
                missingSamplesPackName.GetComponent<Text>().text = "Several loops could not be found, please ensure you have downloaded all required packs";
                missingSamples.SetActive(true);
                return;
            }

            if (!sample.Loop.IsDownloaded())
            {
                var title = sample.Pack.Title;
                if(!missingPacks.Contains(title))
                {
                    missingPacks.Add(title);
                }
            }
        }

        if (missingPacks.Count > 0)
        {
            missingSamplesPackName.GetComponent<Text>().text = string.Join(", ", missingPacks.ToArray());
            missingSamples.SetActive(true);
        }
        else
        {
            this.loadTrackData(track);
        }
    }

    private void loadTrackData(Track track)
    {
        if (track == null)
        {
            return;
        }

        disableUpdateListener();
        trackTitle.GetComponent<Text>().text = track.Title;
        saveTrackTitle.GetComponent<InputField>().text = track.Title;
        AnalyticsManager.LogEditTrack(track);

        foreach (Sample sample in track.samples)
        {
            TrackDistributor distributor = trackDistributors[sample.Line - 1].GetComponent<TrackDistributor>();
            distributor.LoadSample(sample);
        }

        this.UpdateUI();
        enableUpdateListener();
    }

    /// <summary>
    /// The enabled look is a white icon and white text; DisableSaveButton greys both.
    /// </summary>
    public void EnableSaveButton()
    {
        saveButton.GetComponent<Button>().interactable = true;
        saveButton.transform.Find("Icon").GetComponent<Image>().color = new Color(1f, 1f, 1f);
        saveButton.transform.Find("Text").GetComponent<Text>().color = new Color(1f, 1f, 1f);
    }

    public void DisableSaveButton()
    {
        saveButton.GetComponent<Button>().interactable = false;
        saveButton.transform.Find("Icon").GetComponent<Image>().color = new Color(0.34509804f, 0.34509804f, 0.34509804f);
        saveButton.transform.Find("Text").GetComponent<Text>().color = new Color(0.34509804f, 0.34509804f, 0.34509804f);
    }

    public void CloseMissingSamples()
    {
        missingSamples.SetActive(false);
    }

    /// <summary>
    /// A snapshot holds the displayed title plus every distributor's samples in line order. The
    /// track model keeps it until DeleteSnapshot, and Start restores it when no track is being
    /// edited.
    /// </summary>
    private void takeSnapshot()
    {
        var snapshot = new TrackSnapshot();

        snapshot.Title = trackTitle.GetComponent<Text>().text;

        foreach (var go in trackDistributors)
        {
            TrackDistributor distributor = go.GetComponent<TrackDistributor>();
            snapshot.samples.AddRange(distributor.samples);
        }

        trackModel.SaveSnapshot(snapshot);
    }

    /// <summary>
    /// Escape closes one thing per press, checked in this order: the track list, the save panel,
    /// the sample menu when it is up, and otherwise it leaves for the hub.
    /// </summary>
    void Update()
    {
        GameObject sampleMenu = GameObject.Find("SampleMenu");

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (tracksPanel.activeSelf)
            {
                CloseTracksButtonTapped();
            }
            else if (savePanel.activeSelf)
            {
                CloseSaveButtonTapped();
            }
            else if (sampleMenu.GetComponent<SamplesController>()._state == SamplesController.SampleMenuState.Up)
            {
                EventManager.TriggerEvent("samplemenu.close");
            }
            else
            {
                HomeButtonTapped();
            }
        }
    }
}
