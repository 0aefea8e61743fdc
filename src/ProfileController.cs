/*
 * Runs the profile screen, which has a tracks tab and a packs tab. The tabs share one loading
 * indicator, a pull-to-refresh indicator and a no-tracks button, and a tweened highlight pill
 * marks the chosen tab. Each list is rebuilt from models on Camera.main by destroying every cell
 * and instantiating one prefab cell per query row, and model update events trigger the same
 * rebuilds. Remote reloads set refreshingList to block further pulls until a list rebuild or a
 * five-second timer clears it. Each local reload stops early if its scroller is inactive.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using DigitalRuby.Tween;
using SQLite4Unity3d;

class ProfileController : MonoBehaviour
{
	private UserModel userModel;
	private TrackModel trackModel;
	private PackModel packModel;
	private UnityAction reloadTracksListener;
	private UnityAction reloadPacksListener;
	private UnityAction updateUserListener;
	public GameObject djayName;
	public GameObject settingsPanel;
	public GameObject packsScroller;
	public GameObject tracksScroller;
	public GameObject packsScrollerContent;
	public GameObject tracksScrollerContent;
	public GameObject refreshIndicator;
	public GameObject refreshText;
	public GameObject loadingIndicator;
	public GameObject noTracksButton;
	public GameObject restorePurchaseButton;
	public GameObject highlightPill;
	public GameObject[] tabs = new GameObject[2];
	public Canvas mainCanvas;
	private string tabType = "tracks";
	/// <summary>
	/// True while a remote reload is pending. Both scroll handlers ignore gestures while it is set.
	/// </summary>
	private bool refreshingList;

	public void Awake()
	{
		restorePurchaseButton.SetActive(false);
		userModel = Camera.main.GetComponent<UserModel>();
		trackModel = Camera.main.GetComponent<TrackModel>();
		packModel = Camera.main.GetComponent<PackModel>();
		reloadTracksListener = new UnityAction(ReloadTracks);
		reloadPacksListener = new UnityAction(ReloadPacks);
		updateUserListener = new UnityAction(UpdateUser);
	}

	public void UpdateUser()
	{
		if (userModel.currentUser != null) {
			djayName.GetComponent<Text>().text = userModel.currentUser.DjayName;
		} else {
			djayName.GetComponent<Text>().text = string.Empty;
		}
	}

	public void OnEnable()
	{
		EventManager.StartListening("model.tracks.update", reloadTracksListener);
		EventManager.StartListening("model.packs.update", reloadPacksListener);
		EventManager.StartListening("user.update", updateUserListener);
		clearPackScroller ();
		// The remote load starts first. setInitialTab then activates the tracks scroller, which
		// the load's callback checks before rebuilding the list.
		ReloadRemoteList ();
		setInitialTab(tabs[0]);
		UpdateUser ();

		packModel.LoadStorePacks (null);
	}

	public void OnDisable () {
		clearPackScroller();
		clearTrackScroller();
		EventManager.StopListening("model.tracks.update", reloadTracksListener);
		EventManager.StopListening("model.packs.update", reloadPacksListener);
		EventManager.StopListening("user.update", updateUserListener);
	}

	public void SettingsButtonTappped()
	{
		// The panel starts one canvas width (rect.size.x) to the left and slides to x = 0 over 0.2
		// s. For example, a canvas 1080 wide starts the panel at -1080.
		float canvasHeight = mainCanvas.GetComponent<RectTransform> ().rect.size.x;
		RectTransform settingsRect = settingsPanel.GetComponent<RectTransform>();
		settingsRect.anchoredPosition = new Vector2 (-canvasHeight, 0.0f);
		settingsPanel.SetActive(true);
		gameObject.Tween("ShowSettings", settingsRect.anchoredPosition, new Vector2(0.0f, 0.0f), 0.2f, TweenScaleFunctions.CubicEaseIn, t =>
			{
				settingsRect.anchoredPosition = t.CurrentValue;
			});
	}

	public void LogoutButtonTapped()
	{
		refreshIndicator.SetActive(false);
		settingsPanel.SetActive(false);
		userModel.Logout();
	}

	public void ReloadPacks()
	{
		clearPackScroller();
		// Clearing happens before the visibility check, so an update event for the hidden packs
		// tab still empties that tab.
		if (!packsScroller.activeInHierarchy) {
			return;
		}

		TableQuery<Pack> packs = packModel.GetPacksForUser(userModel.currentUser);
		GameObject cellPrefab = (GameObject)Resources.Load("Prefabs/MyPackCell");
		foreach (Pack pack in packs)
		{
			GameObject cell = GameObject.Instantiate(cellPrefab);
			MyPackCell cellScript = cell.GetComponent<MyPackCell>();
			cellScript.ConfigureWithPack(pack);
			cell.transform.SetParent(packsScrollerContent.transform, false);
		}
		loadingIndicator.SetActive(false);
		refreshIndicator.SetActive(true);
	}

	public void ReloadTracks()
	{
		clearTrackScroller();
		if (!tracksScroller.activeInHierarchy) {
			return;
		}

		TableQuery<Track> tracks = trackModel.GetTracksForUser(userModel.currentUser);
		GameObject cellPrefab = (GameObject)Resources.Load("Prefabs/TrackCell");
		foreach (Track track in tracks)
		{
			GameObject cell = GameObject.Instantiate(cellPrefab);
			TrackCell cellScript = cell.GetComponent<TrackCell>();
			cellScript.ConfigureWithTrack(track, false);
			cell.transform.SetParent(tracksScrollerContent.transform, false);
		}
		loadingIndicator.SetActive (false);

		// An empty query shows the no-tracks button in place of the refresh indicator, and
		// ScrollRectScrolled then ignores pulls.
		if (tracksScrollerContent.transform.childCount == 0) {
			noTracksButton.SetActive (true);
			refreshIndicator.SetActive (false);
		} else {
			noTracksButton.SetActive (false);
			refreshIndicator.SetActive (true);
		}
	}

	public void InitPacksList()
	{
		clearTrackScroller();
		packsScroller.SetActive (true);
		tracksScroller.SetActive (false);

		loadingIndicator.SetActive (true);
		noTracksButton.SetActive (false);
		refreshIndicator.SetActive (false);
		// Switching lists by hand clears refreshingList, so pulls work at once on the new list.
		refreshingList = false;

		clearPackScroller ();
		ReloadPacks ();
	}

	public void ReloadTrackList()
	{
		clearPackScroller();
		packsScroller.SetActive (false);
		tracksScroller.SetActive (true);

		loadingIndicator.SetActive (true);
		noTracksButton.SetActive (false);
		refreshIndicator.SetActive (false);
		refreshingList = false;

		clearTrackScroller();
		ReloadTracks ();
	}

	public void ReloadRemoteList()
	{
		refreshingList = true;
		refreshIndicator.SetActive (false);
		noTracksButton.SetActive (false);
		loadingIndicator.SetActive (true);

		clearTrackScroller ();
		trackModel.LoadMyTracks(tracks => {
			// If the tracks scroller is inactive by the time the load answers, nothing is rebuilt
			// and the overlay is not hidden here.
			if (!tracksScroller.activeInHierarchy) {
				return;
			}

			ReloadTrackList();
			EventManager.TriggerEvent ("loading.hide");
			Invoke ("ResetRefreshState", 5.0f);
		});
	}

	public void ReloadRemotePacks()
	{
		refreshingList = true;
		refreshIndicator.SetActive (false);
		loadingIndicator.SetActive (true);

		clearPackScroller ();
		packModel.LoadStorePacks(success => {
			if (!packsScroller.activeInHierarchy) {
				return;
			}

			ReloadPacks();
			EventManager.TriggerEvent ("loading.hide");
			Invoke ("ResetRefreshState", 5.0f);
		});
	}

	public void ScrollRectScrolled(RectTransform content)
	{
		if (noTracksButton.activeSelf || refreshingList) {
			return;
		}

		refreshIndicator.SetActive (true);

		// This branch runs when the content is pulled more than 50 units past the top. For
		// example, y = -60 shows Release to refresh, and a release of mouse button 0 in that frame
		// starts a remote reload. At y = -40 the pull hint shows instead.
		if (content.anchoredPosition.y < -50.0f) {
			refreshText.GetComponent<Text> ().text = "Release to refresh";
			if (Input.GetMouseButtonUp (0)) {
				ReloadRemoteList ();
			}
		}

		if (content.anchoredPosition.y >= -50.0f) {
			refreshText.GetComponent<Text> ().text = "Pull down to refresh";
		}
	}

	public void PacksScrollRectScrolled(RectTransform content)
	{
		// Unlike the tracks handler, this one does not check the no-tracks button.
		if (refreshingList) {
			return;
		}

		refreshIndicator.SetActive (true);

		if (content.anchoredPosition.y < -50.0f) {
			refreshText.GetComponent<Text> ().text = "Release to refresh";
			if (Input.GetMouseButtonUp (0)) {
				ReloadRemotePacks ();
			}
		}

		if (content.anchoredPosition.y >= -50.0f) {
			refreshText.GetComponent<Text> ().text = "Pull down to refresh";
		}
	}

	public void ResetRefreshState()
	{
		refreshingList = false;
	}

	private void clearTrackScroller()
	{
		// The count is taken before the loop because Destroy takes effect only at frame end.
		// Unused assets are unloaded only when cells were actually removed.
		bool shouldCleanUp = tracksScrollerContent.transform.childCount > 0;
		foreach (Transform child in tracksScrollerContent.transform)
		{
			Destroy(child.gameObject);
		}

		if (shouldCleanUp) {
			Resources.UnloadUnusedAssets ();
		}
	}

	private void clearPackScroller()
	{
		bool shouldCleanUp = packsScrollerContent.transform.childCount > 0;
		foreach (Transform child in packsScrollerContent.transform)
		{
			Destroy(child.gameObject);
		}

		if (shouldCleanUp) {
			Resources.UnloadUnusedAssets ();
		}
	}

	private void setInitialTab(GameObject sender)
	{
		RectTransform highlightRect = highlightPill.GetComponent<RectTransform>();
		RectTransform buttonRect = sender.GetComponent<RectTransform>();
		// The pill sits 3 units left of the button and never below 0. A button at x = 120 puts it
		// at 117, and one at x = 2 puts it at 0.
		float xPos = Math.Max(0.0f, buttonRect.anchoredPosition.x - 3.0f);
		highlightRect.anchoredPosition = new Vector2(xPos, highlightRect.anchoredPosition.y);
		tabs [0].SetActive (true);
		refreshIndicator.SetActive (false);
		packsScroller.SetActive (false);
		tracksScroller.SetActive (true);
		noTracksButton.SetActive (false);
		loadingIndicator.SetActive (true);
		clearPackScroller ();
		clearTrackScroller ();
	}

	public void SetTabType (string type) {
		tabType = type;
	}

	public void TabButtonTapped(GameObject sender) 
	{
		RectTransform highlightRect = highlightPill.GetComponent<RectTransform>();
		RectTransform buttonRect = sender.GetComponent<RectTransform>();
		float xPos = Math.Max(0.0f, buttonRect.anchoredPosition.x - 3.0f);
		// Tapping the tab that is already highlighted does nothing, because the pill is already at
		// that tab's position.
		if (highlightRect.anchoredPosition.x == xPos) {
			return;
		}

		refreshIndicator.SetActive (false);
		loadingIndicator.SetActive (true);
		noTracksButton.SetActive (false);

		highlightPill.Tween("MoveTabHighlight", highlightRect.anchoredPosition, new Vector2(xPos, highlightRect.anchoredPosition.y), 0.3f, TweenScaleFunctions.CubicEaseIn, t =>
			{
				highlightRect.anchoredPosition = t.CurrentValue;
			}, 
			t => {
				foreach (GameObject tab in tabs)
				{
					tab.GetComponent<Tab>().SetActive(tab.Equals(sender));
				}
				clearTrackScroller();
				clearPackScroller();

				if (tabType == "tracks") {
					ReloadTrackList();
				} else {
					InitPacksList();
				}
			});
	}
}
