/*
 * Runs the main hub screen. It shows and hides the loading, create-loading and rating overlays
 * when EventManager events arrive. At startup it decides whether to open the password-reset tab,
 * the legal screen, the tutorial panel or a delayed rating popup. It also remembers the current
 * tab so the back key can navigate. User and track models are components fetched from Camera.main,
 * so the other controllers share them. Create mode polls the device orientation until it is
 * landscape, then locks that orientation and loads the REMX_Create scene after one second.
 */
using System;
using System.Collections;
using SQLite4Unity3d;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;

public class HubController : MonoBehaviour
{
	/// <summary>
	/// The delegates are built once in Awake and kept, so OnDisable passes StopListening the same
	/// instances that OnEnable registered.
	/// </summary>
	private UnityAction showLoadingListener;
	private UnityAction hideLoadingListener;
	private UnityAction showCreateLoadingListener;
	private UnityAction hideCreateLoadingListener;
	private UnityAction rateTheAppListener;
	private UserModel userModel;
	public GameObject contentPanel;
	public GameObject tabsPanel;
	public GameObject settingsMenu;
	public GameObject packDetails;
	public GameObject loadingPanel;
	public GameObject createLoadingPanel;
	public GameObject legalScreen;
	public GameObject[] tabs;
	public GameObject rateTheApp;
	public GameObject ratePopup;
	public GameObject ftuePanel;
	/// <summary>
	/// Holds the tab last passed to TabButtonTapped. Update reads its name to decide what the back
	/// key does, and null means quit.
	/// </summary>
	private GameObject currentMenu;

	public void Awake()
	{
		userModel = Camera.main.GetComponent<UserModel>();
		showLoadingListener = new UnityAction(ShowLoading);
		hideLoadingListener = new UnityAction(HideLoading);
		showCreateLoadingListener = new UnityAction(ShowCreateLoading);
		hideCreateLoadingListener = new UnityAction(HideCreateLoading);
		rateTheAppListener = new UnityAction (ShowAppRating);
	}

	public void Start () {
		// Locks the hub to portrait. LoadCreateScene later switches to landscape before leaving
		// the scene.
		Screen.fullScreen = true;
		Screen.orientation = ScreenOrientation.Portrait;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		TrackModel tracks = Camera.main.GetComponent<TrackModel>();
		tracks.SyncTracks();
	}

	public void OnEnable()
	{
		EventManager.StartListening("loading.show", showLoadingListener);
		EventManager.StartListening("loading.hide", hideLoadingListener);
		EventManager.StartListening("create_loading.show", showCreateLoadingListener);
		EventManager.StartListening("create_loading.hide", hideCreateLoadingListener);
		EventManager.StartListening ("rateapp.show", rateTheAppListener);
		// Runs on every enable, not only the first, so the legal, tutorial and rating checks
		// repeat whenever the hub is re-enabled.
		StartupCheck ();
	}

	public void OnDisable()
	{
		EventManager.StopListening("loading.show", showLoadingListener);
		EventManager.StopListening("loading.hide", hideLoadingListener);
		EventManager.StopListening("create_loading.show", showCreateLoadingListener);
		EventManager.StopListening("create_loading.hide", hideCreateLoadingListener);
		EventManager.StopListening ("rateapp.show", rateTheAppListener);
	}

	public void ShowCreateLoading()
	{
		createLoadingPanel.SetActive(true);
	}

	public void HideCreateLoading()
	{
		createLoadingPanel.SetActive(false);
	}

	public void ShowLoading() {
		loadingPanel.SetActive(true); 
	}

	public void HideLoading() {
		loadingPanel.SetActive(false);
	}

	public void StartupCheck()
	{
		// A stored reset token takes priority: the legal, tutorial and rating checks are all
		// skipped and the second tab is selected.
		if (PlayerPrefs.HasKey("forgot.token")) {
			// load up a password reset screen
			legalScreen.SetActive (false);
			TabButtonTapped(tabs[1]);
		} else {
			// check legal agreements first
			if (userModel.currentUser.AgreeTerms) {
				legalScreen.SetActive(false);
				if (userModel.currentUser.IsVirgin)
				{
					// Let's play a tutorial
					AnalyticsManager.LogTutorialStart();
					ftuePanel.SetActive(true);
				}			
			} else {
				legalScreen.SetActive(true);
			}

			// trigger the rate popup
			if (PlayerPrefs.GetInt ("create.visited") == 1 && PlayerPrefs.GetInt ("rate.shown") == 0 && userModel.currentUser.ShouldShowRatePopup ()) {
				StartCoroutine (waitToTriggerAppRating ());
			}
		}
	}

	public void SkipFTUE()
	{
		userModel.CompleteFTUE(true);
		ftuePanel.SetActive(false);
		userModel.currentUser.is_virgin = false;
	}

	public void LegalScreenAccept()
	{
		userModel.AcceptTerms();
		legalScreen.SetActive(false);
		if (userModel.currentUser.IsVirgin)
		{
			ftuePanel.SetActive(true);
			// Unlike SkipFTUE, this clears only the in-memory flag and leaves the tutorial panel
			// open.
			userModel.currentUser.is_virgin = false;
		}
	}

	public void TermsButtonTapped()
	{
		Application.OpenURL("https://musicapp.example/terms.html");
		AnalyticsManager.LogContentView(AnalyticsManager.ExternalContent, "terms");
	}

	public void LoadExternalLink(string url)
	{
		Application.OpenURL(url);
	}

	public void TabButtonTapped(GameObject sender)
	{
		// CancelInvoke stops the WaitForOrientation polling started by CreateMode, so switching
		// tabs abandons a pending move to create mode.
		CancelInvoke();
		currentMenu = sender;
		foreach (GameObject tab in tabs)
		{
			tab.GetComponent<TabBarButton>().SetActive(tab.Equals(sender));
		}
	}

	public void CreateMode()
	{
		ftuePanel.SetActive(false);
		// Checks every 0.5 s, starting after 0.5 s, until the device is held landscape. Only a
		// CancelInvoke, as in TabButtonTapped, stops it.
		InvokeRepeating("WaitForOrientation", 0.5f, 0.5f);
	}

	public void WaitForOrientation()
	{
		if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
		{
			LoadCreateScene();
		}
	}

	public void LoadCreateScene()
	{
		Screen.fullScreen = true;
		// Any reading other than LandscapeLeft locks to LandscapeRight, which covers the other
		// case WaitForOrientation accepts.
		if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		} else {
			Screen.orientation = ScreenOrientation.LandscapeRight;
		}

		EventManager.TriggerEvent("create_loading.show");
		StartCoroutine(WaitForScene());
	}

	private IEnumerator WaitForScene()
	{
		// Keeps the create-loading panel on screen for one second before LoadSceneMode.Single
		// replaces the loaded scenes.
		yield return new WaitForSeconds(1.0f);
		SceneManager.LoadScene("REMX_Create", LoadSceneMode.Single);
	}

	private IEnumerator waitToTriggerAppRating(){
		yield return new WaitForSeconds (15);
		// rate.shown is saved before the popup opens. Once it is saved, StartupCheck never queues
		// the popup again, even if the app closes while the popup is showing.
		PlayerPrefs.SetInt ("rate.shown", 1);
		PlayerPrefs.Save ();
		ShowAppRating();
	}

	private void ShowAppRating()
	{
		RateTheApp rateScript = ratePopup.GetComponent<RateTheApp> ();
		AnalyticsManager.LogRatingShown();
		rateScript.ShowAppRating ();
	}

	public void Update()
	{
		// On Android the back key arrives as Escape. Home quits. Profile and Store first close an
		// open settings or pack-details overlay through an event, otherwise they return to the
		// first tab. Any other tab returns to the first tab, and with no tab selected the app
		// quits.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (currentMenu != null) {
				if (currentMenu.name == "Home") {
					Application.Quit();
				} else if (currentMenu.name == "Profile") {
					if (settingsMenu.activeSelf) {
						EventManager.TriggerEvent ("settings.close");
					} else {
						TabButtonTapped(tabs[0]);
					}
				} else if (currentMenu.name == "Store") {
					if (packDetails.activeSelf) {
						EventManager.TriggerEvent ("pack.close");
					} else {
						TabButtonTapped(tabs[0]);
					}
				} else {
					TabButtonTapped(tabs[0]);
				}
			} else {
				Application.Quit();
			}
		}
	}
}
