/*
 * A Unity component that plays a playlist stored as PlayerItem rows in a SQLite table, streams
 * each track from its URL, and slides its panel between hidden, minimised and maximised positions.
 * The Current flag on the table rows is the shared state: Awake restores the flagged row, the
 * playlist methods insert or drop rows, and SkipToItem moves the flag before calling play. play
 * resets the audio source, shows the loading UI and starts a coroutine that assigns the clip and
 * starts playback once it has loaded. Update then drives the progress and time text, reports a
 * listen once playback passes minDuration, and at the end of a track picks the next one by repeat
 * mode. The state field gates input: each slide sets Transitioning, and only the tween's
 * completion callback sets the final state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using DigitalRuby.Tween;
using UnityEngine.UI;


public class MediaPlayer : MonoBehaviour {
    public Canvas mainCanvas;
    public GameObject TabBar;
    public GameObject MinimisedControls;
    public GameObject MaximisedControls;
    public GameObject ContentPanel;
    public GameObject BarTrackTitle;
    public GameObject BarDJayName;
    public GameObject ProgressBar;
    public GameObject BarLoading;
    public GameObject BarPlayButton;
    public GameObject BarPauseButton;
    public GameObject Loading;
    public GameObject PlayButton;
    public GameObject PauseButton;
    public GameObject TrackTitle;
    public GameObject TimeElapsed;
    public GameObject TimeRemaining;
    public GameObject TrackScroller;
    public GameObject TrackScrollerContent;
    public GameObject NoTracksPanel;
    public GameObject RepeatIcon;
    public GameObject RepeatOne;
    /// <summary>
    /// Set to Transitioning when a slide starts and to Hidden, Minimised or Maximised only in tween
    /// completion callbacks; TogglePlayer and the Escape key ignore input while it is
    /// Transitioning.
    /// </summary>
    private MediaPlayerState state;
    private ChartModel chartModel;

    private AudioSource _audioSource;
    /// <summary>
    /// Both positions are computed from the canvas height in showPlayer and stay 0 until it has
    /// run.
    /// </summary>
    private float hiddenY;
    private float minimisedY;

    public float duration { get { return _audioSource.clip == null ? 0 : _audioSource.clip.length; } }
    public float currentTime { get { return _audioSource.time; } }
    /// <summary>
    /// With no clip, duration reads 0 and progress reads 1; for example, 30 s into a 120 s clip,
    /// progress is 0.25.
    /// </summary>
    public float progress { get { return _audioSource.clip == null ? 1 : currentTime / duration; } }

    private PlayerItem currentItem;
    private PlaybackState playbackState = PlaybackState.Stopped;
    private RepeatState repeat;
    /// <summary>
    /// Anchored y of the progress bar in each mode, used as tween targets by minimisePlayer and
    /// maximisePlayer.
    /// </summary>
    private float minimisedProgressPosition = -51;
    private float maximiedProgressPosition = -180;
    /// <summary>
    /// Seconds of playback before a listen is reported; play sets it to 30% of the item's Length,
    /// with a floor of 28.
    /// </summary>
    private float minDuration;

    /// <summary>
    /// CreateTable runs before the query so that a first launch finds an empty table; currentItem
    /// stays null when no row is flagged Current.
    /// </summary>
    public void Awake() {
        SQLite4Unity3d.SQLiteConnection conn = DataService.GetConnection();
        conn.CreateTable<PlayerItem>();
        currentItem = conn.Table<PlayerItem>().Where(p => p.Current == true).FirstOrDefault();
    }

    public void Start() {
        chartModel = Camera.main.GetComponent<ChartModel>();
        _audioSource = GetComponent<AudioSource>();

        // The stored value is the enum name written by ToggleRepeat; Enum.Parse throws if the
        // string is not a RepeatState name.
        if (PlayerPrefs.HasKey("player.repeat")) {
            repeat = (RepeatState)Enum.Parse(typeof(RepeatState), PlayerPrefs.GetString("player.repeat"));
        }

        setRepeatIconState();
        loadScroller();
    }

    public void Update() {
        if (_audioSource.clip != null) {
            // Progress and listen tracking run only while the clip has loaded and is sounding.
            if (_audioSource.isPlaying && _audioSource.clip.loadState.Equals(AudioDataLoadState.Loaded)) {
                // The clip is stopped and cleared once time reaches its length; progress then
                // reads 1 because the clip is null.
                if (currentTime >= duration) {
                    _audioSource.Stop();
                    _audioSource.clip = null;
                }

                ProgressBar.GetComponent<Slider>().value = progress;

                // Truncates to whole seconds: 125.7 s becomes 125, shown as 2:05.
                int intElapsed = (int)currentTime;
                int elapsedM = intElapsed / 60;
                int elapsedS = intElapsed % 60;
                TimeElapsed.GetComponent<Text>().text = string.Format("{0}:{1:00}", elapsedM, elapsedS);

                // With a 200 s clip at 125.7 s, remaining is 74.3, truncated to 74 and shown as
                // -1:14.
                float remaining = duration - currentTime;
                int intRemaining = (int)remaining;
                int remainingM = intRemaining / 60;
                int remainingS = intRemaining % 60;
                TimeRemaining.GetComponent<Text>().text = string.Format("-{0}:{1:00}", remainingM, remainingS);

                // The HitId kept in PlayerPrefs limits reporting to one listen per hit; it
                // persists between sessions, so playing the same hit again straight after does not
                // report a second listen.
                if (currentItem != null && currentTime > minDuration && PlayerPrefs.GetInt("PlayerLastListen") != currentItem.HitId) {
                    PlayerPrefs.SetInt("PlayerLastListen", currentItem.HitId);
                    PlayerPrefs.Save();
                    chartModel.TrackListen(currentItem);
                }
            }
            else if (!_audioSource.isPlaying && currentTime == 0f) {
                // Track played to end. 
                _audioSource.Stop();
                _audioSource.clip = null;
                playbackState = PlaybackState.Stopped;

                // Reset new state
                PlayButton.SetActive(true);
                PauseButton.SetActive(false);
                BarPlayButton.SetActive(true);
                BarPauseButton.SetActive(false);

                // RepeatOne replays the same item; other modes go to pickNextTrack, which handles
                // wrapping for RepeatAll.
                if (repeat == RepeatState.RepeatOne) {
                    play(currentItem);
                }
                else {
                    pickNextTrack();
                }
            }
        }

        // Escape key, minimise player unless transitioning, this only checks key up
        if (Input.GetKeyUp(KeyCode.Escape)) {
            if (state.Equals(MediaPlayerState.Transitioning)) {
                return;
            }
            // Escape only minimises a maximised player; a minimised or hidden player is left
            // alone.
            if (state.Equals(MediaPlayerState.Maximised)) {
                minimisePlayer();
            }
        }
    }

    public void Pause() {
        // Acts only while sound is playing, so calling Pause on a loading or stopped player does
        // nothing.
        if (_audioSource.isPlaying) {
            _audioSource.Pause();
            playbackState = PlaybackState.Paused;
            PlayButton.SetActive(true);
            PauseButton.SetActive(false);
            BarPlayButton.SetActive(true);
            BarPauseButton.SetActive(false);
        }
    }

    public void Resume() {
        // Resume needs a fully loaded clip; while a load is in progress the buttons are hidden and
        // this does nothing.
        if (_audioSource.clip != null) {
            if (_audioSource.clip.loadState.Equals(AudioDataLoadState.Loaded)) {
                // After a stop the clip is rewound to the start; after a pause it continues from
                // the paused time.
                if (playbackState.Equals(PlaybackState.Stopped)) {
                    _audioSource.time = 0;
                }

                _audioSource.Play();
                playbackState = PlaybackState.Playing;
                PlayButton.SetActive(false);
                PauseButton.SetActive(true);
                BarPlayButton.SetActive(false);
                BarPauseButton.SetActive(true);
            }
        }
    }

    public void PreviousTrack() {
        SQLite4Unity3d.SQLiteConnection conn = DataService.GetConnection();

        PlayerItem prev;
        if (currentItem != null) {
            // Takes the row with the nearest lower Id; if the current item is the first row, prev
            // is null and nothing changes.
            prev = conn.Table<PlayerItem>().Where(p => p.Id < currentItem.Id).OrderByDescending(p => p.Id).FirstOrDefault();
        }
        else {
            // With no current item, the first row returned is treated as the previous track.
            prev = conn.Table<PlayerItem>().FirstOrDefault();
        }

        if (prev != null) {
            SkipToItem(prev);
        }
    }

    /// <summary>
    /// force is true only from NextTrack. It bypasses RepeatOne and the RepeatAll wraparound, so a
    /// manual skip at the end of the list does nothing.
    /// </summary>
    private void pickNextTrack(bool force = false) {
        if (!force && repeat == RepeatState.RepeatOne) {
            play(currentItem);
        }
        else {
            SQLite4Unity3d.SQLiteConnection conn = DataService.GetConnection();

            PlayerItem next;
            if (currentItem != null) {
                // Takes the first row returned with a greater Id. For Ids 3, 4, 5 with current 4,
                // next is 5.
                next = conn.Table<PlayerItem>().Where(p => p.Id > currentItem.Id).FirstOrDefault();
            }
            else {
                next = conn.Table<PlayerItem>().FirstOrDefault();
            }

            // At the end of the list under RepeatAll, playback wraps to the first row; for Ids 3,
            // 4, 5 with current 5, next becomes 3.
            if (next == null && !force && repeat == RepeatState.RepeatAll) {
                next = conn.Table<PlayerItem>().FirstOrDefault();
            }

            if (next != null) {
                SkipToItem(next);
            }
        }
    }

    public void NextTrack() {
        pickNextTrack(true);
    }

    public void ToggleRepeat() {
        // Cycles None to All to One and back to None.
        switch (repeat) {
            case RepeatState.RepeatNone:
                repeat = RepeatState.RepeatAll;
                break;
            case RepeatState.RepeatAll:
                repeat = RepeatState.RepeatOne;
                break;
            case RepeatState.RepeatOne:
                repeat = RepeatState.RepeatNone;
                break;
        }

        // Stored as the enum name so that Start can parse it back with Enum.Parse.
        PlayerPrefs.SetString("player.repeat", repeat.ToString());

        setRepeatIconState();
    }

    public void TogglePlayer() {
        if (state.Equals(MediaPlayerState.Transitioning)) {
            return;
        }

        // Any state other than Minimised, Hidden included, leads to minimisePlayer.
        if (state.Equals(MediaPlayerState.Minimised)) {
            maximisePlayer();
        }
        else {
            minimisePlayer();
        }
    }

    public void PlayHit(ChartHit hit) {
        // The playlist table is emptied and the hit is played as an item that is never inserted
        // into the table.
        ClearPlaylist();
        play(new PlayerItem(hit, true));
    }

    public void SkipToItem(PlayerItem item) {
        SQLite4Unity3d.SQLiteConnection conn = DataService.GetConnection();

        // The flag is cleared on the old row before it is set on the new one, so through this
        // method at most one row is stored as Current for Awake to restore.
        if (currentItem != null) {
            currentItem.Current = false;
            conn.Update(currentItem);
        }
        item.Current = true;
        conn.Update(item);

        currentItem = item;

        play(currentItem);
        // The scroller is rebuilt after currentItem changes because it lists only rows after the
        // current one.
        loadScroller();
    }

    public void CreatePlaylist(ChartHit hit) {
        ClearPlaylist();
        SQLite4Unity3d.SQLiteConnection conn = DataService.GetConnection();

        // Every hit with the same Chart value as the chosen hit becomes a playlist row, inserted
        // in the order the query returns them.
        var q = conn.Table<ChartHit>().Where(c => c.Chart == hit.Chart);

        foreach (var h in q) {
            PlayerItem item = new PlayerItem(h, false);
            // The chosen hit is flagged and played as it is reached; play only starts the load
            // coroutine, so the remaining rows are inserted before any audio starts.
            if (h.Id == hit.Id) {
                item.Current = true;
                this.currentItem = item;
                this.play(item);
            }
            conn.Insert(item);
        }
        loadScroller();
    }

    public void AddToQueue(ChartHit hit) {
        PlayerItem item = new PlayerItem(hit, false);
        SQLite4Unity3d.SQLiteConnection conn = DataService.GetConnection();
        // The row is added with Current false, so it joins the end of the list without
        // interrupting playback.
        conn.Insert(item);
        loadScroller();
    }

    public void ClearPlaylist() {
        SQLite4Unity3d.SQLiteConnection conn = DataService.GetConnection();
        // Dropping and recreating the table removes every row; the currentItem field is left
        // unchanged.
        conn.DropTable<PlayerItem>();
        conn.CreateTable<PlayerItem>();
    }

    private void loadScroller() {
        clearScroller();
        SQLite4Unity3d.SQLiteConnection conn = DataService.GetConnection();

        // Empty playlist
        if (conn.Table<PlayerItem>().Count() == 0) {
            NoTracksPanel.SetActive(true);
            TrackScroller.SetActive(false);
        }
        else {
            TrackScroller.SetActive(true);
            NoTracksPanel.SetActive(false);
            var cellPrefab = Resources.Load("Prefabs/PlayerCell");
            // With no current item the id is 0, so every row with a positive Id is listed.
            int currentId = currentItem != null ? currentItem.Id.Value : 0;
            // Only upcoming rows are shown: with rows 1 to 5 and current 3, cells are created for
            // 4 and 5.
            foreach (var item in conn.Table<PlayerItem>().Where(p => p.Id > currentId)) {
                GameObject cellObject = Instantiate(cellPrefab) as GameObject;
                PlayerCell playerCell = cellObject.GetComponent<PlayerCell>();
                playerCell.Configure(item);
                addButtonHandler(cellObject, item);
                // false keeps the prefab's local layout values instead of preserving its world
                // position under the new parent.
                cellObject.transform.SetParent(TrackScrollerContent.transform, false);
            }
        }
    }

    private void addButtonHandler(GameObject cell, PlayerItem item) {
        Button button = cell.GetComponent<Button>();
        // The lambda captures this row, so each cell skips to its own item when tapped.
        button.onClick.AddListener(() => {
            SkipToItem(item);
        });
    }

    private void clearScroller() {
        // Destroy takes effect at the end of the frame, so the old cells are removed even though
        // new ones are added in the same frame.
        foreach (Transform child in TrackScrollerContent.transform) {
            Destroy(child.gameObject);
        }
    }

    private void play(PlayerItem item) {
        // The previous clip is stopped and cleared first, so Update ignores the old track while
        // the new one loads.
        resetPlayer();

        currentItem = item;

        // Play button are disabled until clip has loaded
        // Show loading screen,
        BarPlayButton.SetActive(false);
        BarPauseButton.SetActive(false);
        PlayButton.SetActive(false);
        PauseButton.SetActive(false);
        BarLoading.SetActive(true);
        Loading.SetActive(true);

        // The first play on a hidden player slides it into view in the minimised position.
        if (state.Equals(MediaPlayerState.Hidden)) {
            showPlayer();
        }

        BarTrackTitle.GetComponent<Text>().text = item.TrackTitle.ToUpper();
        BarDJayName.GetComponent<Text>().text = item.DJayName;
        TrackTitle.GetComponent<Text>().text = item.TrackTitle.ToUpper();

        // For example, a Length of 200 gives 60; a Length of 60 gives 18, which is raised to 28.
        minDuration = currentItem.Length * 0.3f;
        if (minDuration < 28) {
            minDuration = 28;
        }

        string trackURL = item.URL;
        // A track still loading from an earlier play must not replace this one
        StopAllCoroutines();
        // The callback receives the clip's final load state once the coroutine stops waiting and
        // then sets the UI for success or failure.
        StartCoroutine(loadAudioClip(trackURL,
                    delegate (AudioDataLoadState state) {
                        if (state.Equals(AudioDataLoadState.Loaded)) {
                            // The clip was already assigned to the audio source by loadAudioClip,
                            // so Play starts the new track.
                            _audioSource.Play();
                            playbackState = PlaybackState.Playing;
                            BarLoading.SetActive(false);
                            Loading.SetActive(false);
                            BarPlayButton.SetActive(false);
                            BarPauseButton.SetActive(true);
                            PlayButton.SetActive(false);
                            PauseButton.SetActive(true);
                            // Track play
                            AnalyticsManager.LogTrackPlay(item.HitId);
                        }
                        else {
                            // Load failed: show the player stopped, not loading
                            BarLoading.SetActive(false);
                            Loading.SetActive(false);
                            BarPlayButton.SetActive(true);
                            PlayButton.SetActive(true);
                        }
                    }));
    }

    private IEnumerator loadAudioClip(string trackURL, Action<AudioDataLoadState> onComplete) {
        // Any "https:" in the URL is replaced with "http:" before the request is made.
        WWW audioLoader = new WWW(trackURL.Replace("https:", "http:"));
        AudioClip clip = audioLoader.GetAudioClip();
        // Waits until the clip has loaded, the request reports an error, or the load fails.
        yield return new WaitUntil(() => { return clip.loadState.Equals(AudioDataLoadState.Loaded) || !string.IsNullOrEmpty(audioLoader.error) || clip.loadState.Equals(AudioDataLoadState.Failed); });
        if (clip.loadState.Equals(AudioDataLoadState.Loaded)) {
            // The clip is assigned only on success; after a failed load the source keeps the null
            // clip set by resetPlayer, so Update does nothing.
            _audioSource.clip = clip;
        }

        // On a request error the state can still be Loading, which the callback in play handles as
        // a failure.
        onComplete(clip.loadState);
    }

    private void resetPlayer() {
        // Shared by play before each new load; it also clears the title text until the new item's
        // text is written.
        _audioSource.Stop();
        playbackState = PlaybackState.Stopped;
        _audioSource.clip = null;

        ProgressBar.GetComponent<Slider>().value = 0;
        TimeElapsed.GetComponent<Text>().text = "0:00";
        TimeRemaining.GetComponent<Text>().text = "-0:00";
        TrackTitle.GetComponent<Text>().text = "Loading...";
        BarTrackTitle.GetComponent<Text>().text = "Loading...";
        BarDJayName.GetComponent<Text>().text = string.Empty;

        setRepeatIconState();
    }

    private void setRepeatIconState() {
        // RepeatAll and RepeatOne use the same tint on the icon; only the RepeatOne badge tells
        // them apart.
        switch (repeat) {
            case RepeatState.RepeatNone:
                RepeatIcon.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                RepeatOne.SetActive(false);
                break;
            case RepeatState.RepeatAll:
                RepeatIcon.GetComponent<Image>().color = new Color(236f / 255, 0f, 140f / 255, 1f);
                RepeatOne.SetActive(false);
                break;
            case RepeatState.RepeatOne:
                RepeatIcon.GetComponent<Image>().color = new Color(236f / 255, 0f, 140f / 255, 1f);
                RepeatOne.SetActive(true);
                break;
        }
    }

    private void maximisePlayer() {
        RectTransform playerRect = this.gameObject.GetComponent<RectTransform>();
        RectTransform tabsRect = TabBar.GetComponent<RectTransform>();
        RectTransform progressRect = ProgressBar.GetComponent<RectTransform>();

        // The player tween (0.2 s) sets Maximised on completion, while the tab bar tween lasts 0.3
        // s and can still be moving after input is accepted again.
        state = MediaPlayerState.Transitioning;
        MinimisedControls.SetActive(false);
        MaximisedControls.SetActive(true);

        // Move tabs down
        TabBar.Tween(
            "HideTabBar",
            tabsRect.anchoredPosition,
            new Vector2(0f, -56f),
            0.3f,
            TweenScaleFunctions.CubicEaseOut,
            (t) => {
                tabsRect.anchoredPosition = t.CurrentValue;
            }
        );

        // Move player up to top of page
        this.gameObject.Tween(
            "MaximisePlayer",
            playerRect.anchoredPosition,
            new Vector2(0f, 0f),
            0.2f, TweenScaleFunctions.CubicEaseIn,
            (t) => {
                playerRect.anchoredPosition = t.CurrentValue;
            },
            (t) => {
                state = MediaPlayerState.Maximised;
            }
        );

        // Move progress down even though this is invisble, prevents negative number conversion on toggle and allows tape drag
        ProgressBar.Tween(
            "ProgressDown",
            progressRect.anchoredPosition,
            new Vector2(0f, maximiedProgressPosition),
            0.2f,
            TweenScaleFunctions.Linear,
            (t) => {
                progressRect.anchoredPosition = t.CurrentValue;
            }
        );
    }

    private void minimisePlayer() {
        RectTransform playerRect = this.gameObject.GetComponent<RectTransform>();
        RectTransform tabsRect = TabBar.GetComponent<RectTransform>();
        RectTransform progressRect = ProgressBar.GetComponent<RectTransform>();

        // Mirrors maximisePlayer and targets minimisedY, which is set once showPlayer has run.
        state = MediaPlayerState.Transitioning;
        MinimisedControls.SetActive(true);
        MaximisedControls.SetActive(false);

        // Move tabs up
        TabBar.Tween(
            "ShowTabBar",
            tabsRect.anchoredPosition,
            new Vector2(0f, 0f),
            0.3f,
            TweenScaleFunctions.CubicEaseOut,
            (t) => {
                tabsRect.anchoredPosition = t.CurrentValue;
            }
        );

        // Move player down, above tabs
        this.gameObject.Tween(
            "MinimisePlayer",
            playerRect.anchoredPosition,
            new Vector2(0f, minimisedY),
            0.2f,
            TweenScaleFunctions.CubicEaseIn,
            (t) => {
                playerRect.anchoredPosition = t.CurrentValue;
            },
            (t) => {
                state = MediaPlayerState.Minimised;
            }
        );

        // Move progress up, it's invisible, no need for callback. Needed for player toggle
        ProgressBar.Tween(
            "ProgressUp",
            progressRect.anchoredPosition,
            new Vector2(0f, minimisedProgressPosition),
            0.2f,
            TweenScaleFunctions.Linear,
            (t) => {
                progressRect.anchoredPosition = t.CurrentValue;
            }
        );
    }

    private void showPlayer() {
        // With a canvas height of 800, hiddenY is -744 and minimisedY is -692, so the minimised
        // panel sits 52 units higher than the hidden one.
        float canvasHeight = mainCanvas.GetComponent<RectTransform>().rect.size.y;
        hiddenY = -(canvasHeight - 56f);
        minimisedY = -(canvasHeight - 108f);

        RectTransform playerRect = this.gameObject.GetComponent<RectTransform>();

        state = MediaPlayerState.Transitioning;
        MinimisedControls.SetActive(true);
        MaximisedControls.SetActive(false);

        this.gameObject.Tween(
            "ShowPlayer",
            playerRect.anchoredPosition,
            new Vector2(0f, minimisedY),
            0.2f,
            TweenScaleFunctions.CubicEaseIn,
            (t) => {
                playerRect.anchoredPosition = t.CurrentValue;
            },
            (t) => {
                state = MediaPlayerState.Minimised;
                // Control content is only visible when not hidden, change content inset to avoid cutting off content at bottom
                RectTransform content = ContentPanel.GetComponent<RectTransform>();
                // Raises the content's bottom inset to 98 so the minimised controls do not cover
                // the last rows of content.
                content.offsetMin = new Vector2(content.offsetMin.x, 98);
            }
        );
    }

    /// <summary>
    /// Slides the panel to hiddenY, sets Hidden on completion, and lowers the content inset back to
    /// 56.
    /// </summary>
    private void closePlayer() {
        RectTransform playerRect = this.gameObject.GetComponent<RectTransform>();

        state = MediaPlayerState.Transitioning;
        this.gameObject.Tween(
            "HidePlayer",
            playerRect.anchoredPosition,
            new Vector2(0f, hiddenY),
            0.3f,
            TweenScaleFunctions.CubicEaseIn,
            (t) => {
                playerRect.anchoredPosition = t.CurrentValue;
            },
            (t) => {
                state = MediaPlayerState.Hidden;
                // Control content is only visible when not hidden, change content inset to avoid cutting off content at bottom
                RectTransform content = ContentPanel.GetComponent<RectTransform>();
                content.offsetMin = new Vector2(content.offsetMin.x, 56);
            }
        );
    }
}
