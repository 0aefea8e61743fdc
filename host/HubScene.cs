/*
 * Assembles the hub scene in code: a services root made once, a data object, and an inactive Home
 * tree. Home holds the camera with the models, controllers and help-desk component, and a 375 by
 * 667 canvas. The canvas holds the home and store panels, the profile tab, a tab bar, the media
 * player and several overlays. Local helpers build each repeated piece and return it so Build can
 * store it in controller fields. Buttons and scroll views are wired to controller methods by name,
 * with arguments such as a chart type or the tab object itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace RemxHost
{
	/// <summary>The REMX_Hub scene as the engine's scene file lays it out.</summary>
	public static class HubScene
	{
		public static void Build()
		{
			// EventManager, Client and DownloadManager keep their root across scenes themselves; coming back from
			// REMX_Create finds that root still there.
			if (GameObject.Find("/Services") == null)
			{
				var services = new GameObject("Services");
				services.AddComponent<EventManager>();
				services.AddComponent<Client>();
				services.AddComponent<DownloadManager>();
				services.AddComponent<UnityMainThreadDispatcher>();
			}
			var data = new GameObject("Data");
			data.AddComponent<DataService>();
			data.AddComponent<AppController>();
			MigrationManager migrations = data.AddComponent<MigrationManager>();

			var home = new GameObject("Home");
			// Home is deactivated before its children are added and is handed to MigrationManager;
			// nothing in Build activates it.
			home.SetActive(false);
			migrations.Home = home;

			var camera = new GameObject("Main Camera");
			camera.transform.SetParent(home.transform, false);
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<AudioSource>();
			camera.AddComponent<UserModel>();
			camera.AddComponent<PackModel>();
			camera.AddComponent<TrackModel>();
			camera.AddComponent<ChartModel>();
			camera.AddComponent<FeatureModel>();
			camera.AddComponent<AchievementModel>();
			camera.AddComponent<IAPManagerScript>();
			Zendesk zendesk = camera.AddComponent<Zendesk>();
			// Reads HostApp.Api, so it takes the server that Start set. The credentials come from
			// environment variables and stay null when those are unset.
			zendesk.baseURL = HostApp.Api + "/api/v2";
			zendesk.user = Environment.GetEnvironmentVariable("REMX_HELPDESK_USER");
			zendesk.key = Environment.GetEnvironmentVariable("REMX_HELPDESK_TOKEN");
			camera.AddComponent<ProfanityFilter>();
			HubController hub = camera.AddComponent<HubController>();

			GameObject canvasGo = Ui.Size(Ui.Node(home.transform, "Canvas"), 375, 667);
			Canvas canvas = canvasGo.AddComponent<Canvas>();
			AchievementController achievements = canvasGo.AddComponent<AchievementController>();
			Transform ct = canvasGo.transform;

			GameObject panels = Ui.Size(Ui.Node(ct, "TabPanels"), 375, 611);
			// Raising the bottom edge by 56 leaves room for the 56-high tab bar: 667 - 56 = 611,
			// the panels' height.
			panels.GetComponent<RectTransform>().offsetMin = new Vector2(0, 56);
			hub.contentPanel = panels;
			GameObject homePanel = Ui.Size(Ui.Node(panels.transform, "HomePanel"), 375, 611);
			HomeController homeCtrl = homePanel.AddComponent<HomeController>();
			GameObject storePanel = Ui.Size(Ui.Node(panels.transform, "StorePanel", false), 375, 611);
			StoreController store = storePanel.AddComponent<StoreController>();
			// ProfileTab builds the profile panel on the canvas and hands back its settings panel
			// through the out argument.
			GameObject profilePanel = ProfileTab.Build(ct, canvas, out GameObject settingsPanel);
			hub.settingsMenu = settingsPanel;

			// Home: carousel, chart tabs, pull-to-refresh and the chart rows.
			Transform h = homePanel.transform;
			homeCtrl.carousel = Carousel(h);
			homeCtrl.highlightPill = Ui.Picture(h, "HighlightPill");
			// Three tabs 125 apart fill the 375 width: Latest at 0, Hot at 125, Editors at 250.
			homeCtrl.tabs = new[] { ChartTab(h, homeCtrl, "Latest", "latest", 0), ChartTab(h, homeCtrl, "Hot", "hot", 125), ChartTab(h, homeCtrl, "Editors", "editors", 250) };
			homeCtrl.refreshIndicator = Ui.Node(h, "RefreshIndicator", false);
			homeCtrl.refreshText = Ui.Label(homeCtrl.refreshIndicator.transform, "RefreshText", "Pull down to refresh");
			homeCtrl.loadingIndicator = Spinner(h, "LoadingIndicator");
			GameObject tracks = Ui.Scroll(h, "TracksScroller", out GameObject tracksContent, 375, 350);
			// The listener receives the content's RectTransform on each scroll; HostApp's pull
			// command drives it.
			tracks.GetComponent<ScrollRect>().onValueChanged.AddPersistentListener(homeCtrl, "ScrollRectScrolled", tracksContent.GetComponent<RectTransform>());

			// Store: carousel, new/sale tabs, pull-to-refresh, the packs grid and the pack panel.
			Transform s = storePanel.transform;
			store.carousel = Carousel(s);
			store.highlightPill = Ui.Picture(s, "HighlightPill");
			// Two tabs, at 0 and 188, about half the 375 width each.
			store.tabs = new[] { StoreTab(s, store, "New", "new", 0), StoreTab(s, store, "Sale", "sale", 188) };
			store.refreshIndicator = Ui.Node(s, "RefreshIndicator", false);
			store.refreshText = Ui.Label(store.refreshIndicator.transform, "RefreshText", "Pull down to refresh");
			store.loadingIndicator = Spinner(s, "LoadingIndicator");
			store.packsScroller = Ui.Scroll(s, "PacksScroller", out GameObject packsContent, 375, 350);
			store.packsScrollerContent = packsContent;
			store.packsScroller.GetComponent<ScrollRect>().onValueChanged.AddPersistentListener(store, "PacksScrollRectScrolled", packsContent.GetComponent<RectTransform>());
			store.packInfoPanel = PackPanel(s);
			// The hub controller and the store share one pack panel object.
			hub.packDetails = store.packInfoPanel;

			GameObject tabBar = Ui.Size(Ui.Node(ct, "TabBar"), 375, 56);
			// The player needs the panels and the tab bar, so it is built after both.
			homeCtrl.mediaPlayer = Player(ct, canvas, panels, tabBar);
			hub.tabsPanel = tabBar;
			// The order is Home, Profile, Store; only Home starts with its icon and text fully
			// opaque.
			hub.tabs = new[] { TabBarButton(tabBar.transform, hub, "Home", homePanel, true), TabBarButton(tabBar.transform, hub, "Profile", profilePanel, false), TabBarButton(tabBar.transform, hub, "Store", storePanel, false) };
			Ui.Button(tabBar.transform, "Create", hub, "LoadCreateScene");

			hub.legalScreen = Ui.Node(ct, "LegalScreen", false);
			Ui.Label(hub.legalScreen.transform, "Text", "Please read and accept the terms of use.");
			Ui.Button(hub.legalScreen.transform, "Terms", hub, "TermsButtonTapped");
			Ui.Button(hub.legalScreen.transform, "Accept", hub, "LegalScreenAccept");

			hub.ftuePanel = Ui.Node(ct, "FirstTimePanel", false);
			Ui.Label(hub.ftuePanel.transform, "Text", "Make your first track?");
			Ui.Button(hub.ftuePanel.transform, "Create", hub, "CreateMode");
			Ui.Button(hub.ftuePanel.transform, "Skip", hub, "SkipFTUE");

			hub.loadingPanel = Ui.Node(ct, "LoadingPanel", false);
			Spinner(hub.loadingPanel.transform, "Spinner", true);
			hub.createLoadingPanel = Ui.Node(ct, "CreateLoadingPanel", false);
			Spinner(hub.createLoadingPanel.transform, "Spinner", true);

			// One rate popup serves both of the hub's fields.
			hub.ratePopup = hub.rateTheApp = RatePopup(ct);

			GameObject unlock = Ui.Node(ct, "UnlockPanel", false);
			UnlockPanel unlockPanel = unlock.AddComponent<UnlockPanel>();
			unlockPanel.title = Ui.Label(unlock.transform, "Title");
			unlockPanel.description = Ui.Label(unlock.transform, "Description");
			Ui.Button(unlock.transform, "Close", unlockPanel, "CloseButtonTapped");
			achievements.unlockPanel = unlock;
		}

		/// <summary>
		/// Each call makes a separate 375 by 200 snap carousel, so home and store get their own.
		/// </summary>
		static GameObject Carousel(Transform parent)
		{
			GameObject carousel = Ui.Size(Ui.Node(parent, "Carousel"), 375, 200);
			carousel.AddComponent<HorizontalScrollSnap>();
			return carousel;
		}

		/// <summary>
		/// The active flag is passed through to the picture; only the two loading panels' spinners
		/// pass true.
		/// </summary>
		static GameObject Spinner(Transform parent, string name, bool active = false)
		{
			GameObject go = Ui.Picture(parent, name, active);
			go.AddComponent<LoadingAnimation>();
			return go;
		}

		/// <summary>
		/// Each chart tab passes its type to SetChartType and itself to SetActiveTab; StoreTab does
		/// the same for the store.
		/// </summary>
		static GameObject ChartTab(Transform parent, HomeController home, string name, string type, float x)
		{
			GameObject tab = Ui.At(Ui.Button(parent, name, home, "SetChartType", type), x, 0);
			return Ui.Also(tab, home, "SetActiveTab", tab);
		}

		static GameObject StoreTab(Transform parent, StoreController store, string name, string type, float x)
		{
			GameObject tab = Ui.At(Ui.Button(parent, name, store, "SetStoreType", type), x, 0);
			return Ui.Also(tab, store, "SetActiveTab", tab);
		}

		/// <summary>
		/// Tabs other than the starting one draw their icon and text at alpha 0.494.
		/// TabButtonTapped gets the button, and TabBarButton records the panel.
		/// </summary>
		static GameObject TabBarButton(Transform bar, HubController hub, string name, GameObject panel, bool on)
		{
			GameObject button = Ui.Button(bar, name);
			Ui.Also(button, hub, "TabButtonTapped", button);
			button.AddComponent<TabBarButton>().panel = panel;
			Color colour = new Color(1f, 1f, 1f, on ? 1f : 0.494f);
			Ui.Picture(button.transform, "Icon").GetComponent<Image>().color = colour;
			Ui.Label(button.transform, "Text", name).GetComponent<Text>().color = colour;
			return button;
		}

		static GameObject PackPanel(Transform parent)
		{
			GameObject go = Ui.Size(Ui.Node(parent, "PackPanel", false), 375, 611);
			PackDetailPanel panel = go.AddComponent<PackDetailPanel>();
			Transform p = go.transform;
			panel.cover = Ui.Size(Ui.Node(p, "Cover"), 375, 200);
			panel.cover.AddComponent<RawImage>();
			panel.title = Ui.Label(p, "Title");
			panel.info = Ui.Label(p, "Info");
			panel.buyButton = Ui.Button(p, "Buy", panel, "BuyButtonTapped");
			panel.price = Ui.Label(panel.buyButton.transform, "Price");
			GameObject demo = Ui.Button(p, "Demo", panel, "DemoButtonTapped");
			panel.demoButtonText = Ui.Label(demo.transform, "Text", "Play Demo");
			Ui.Button(p, "Close", panel, "CloseButtonTapped");
			Ui.Scroll(p, "LoopsScroller", out GameObject loops, 375, 300);
			panel.sampleScroller = loops;
			panel.loopsLoading = Spinner(p, "LoopsLoading");
			panel.popupMessageMenu = Ui.Node(p, "SignInPopup", false);
			Ui.Label(panel.popupMessageMenu.transform, "Message", "Please sign in to buy packs");
			Ui.Button(panel.popupMessageMenu.transform, "OK", panel, "ClearPopUpMessage");
			return go;
		}

		static GameObject Player(Transform parent, Canvas canvas, GameObject content, GameObject tabBar)
		{
			// Placed -611 down, 667 minus the tab bar's 56. It has two control sets, a bar and a
			// full view, each with its own play and pause, with pause hidden; minimise and
			// maximise both call TogglePlayer.
			GameObject go = Ui.At(Ui.Size(Ui.Node(parent, "MediaPlayer"), 375, 667), 0, -(667 - 56));
			go.AddComponent<AudioSource>();
			MediaPlayer player = go.AddComponent<MediaPlayer>();
			player.mainCanvas = canvas;
			player.TabBar = tabBar;
			player.ContentPanel = content;
			Transform p = go.transform;

			player.ProgressBar = Ui.At(Ui.Node(p, "Progress"), 0, -51);
			player.ProgressBar.AddComponent<Slider>();

			player.MinimisedControls = Ui.Node(p, "Bar", false);
			Transform bar = player.MinimisedControls.transform;
			Ui.Button(bar, "Maximise", player, "TogglePlayer");
			player.BarTrackTitle = Ui.Label(bar, "Title");
			player.BarDJayName = Ui.Label(bar, "DJ");
			player.BarLoading = Spinner(bar, "Loading");
			player.BarPlayButton = Ui.Button(bar, "Play", player, "Resume");
			player.BarPauseButton = Ui.Button(bar, "Pause", player, "Pause");
			player.BarPauseButton.SetActive(false);

			player.MaximisedControls = Ui.Node(p, "Full", false);
			Transform full = player.MaximisedControls.transform;
			Ui.Button(full, "Minimise", player, "TogglePlayer");
			player.TrackTitle = Ui.Label(full, "Title");
			player.TimeElapsed = Ui.Label(full, "Elapsed", "0:00");
			player.TimeRemaining = Ui.Label(full, "Remaining", "-0:00");
			player.Loading = Spinner(full, "Loading");
			player.PlayButton = Ui.Button(full, "Play", player, "Resume");
			player.PauseButton = Ui.Button(full, "Pause", player, "Pause");
			player.PauseButton.SetActive(false);
			Ui.Button(full, "Previous", player, "PreviousTrack");
			Ui.Button(full, "Next", player, "NextTrack");
			GameObject repeat = Ui.Button(full, "Repeat", player, "ToggleRepeat");
			player.RepeatIcon = Ui.Picture(repeat.transform, "Icon");
			player.RepeatOne = Ui.Label(repeat.transform, "One", "1", false);
			player.TrackScroller = Ui.Scroll(full, "Queue", out GameObject queue, 375, 300);
			player.TrackScrollerContent = queue;
			player.NoTracksPanel = Ui.Label(full, "NoTracks", "Nothing queued", false);
			return go;
		}

		static GameObject RatePopup(Transform parent)
		{
			GameObject go = Ui.Size(Ui.Node(parent, "RatePopup"), 375, 667);
			go.AddComponent<Image>().enabled = false;
			RateTheApp rate = go.AddComponent<RateTheApp>();
			rate.starOn = new Sprite();
			rate.starOff = new Sprite();

			// Both panels sit at x 456, past the 375-wide canvas.
			rate.ratingPanel = Ui.At(Ui.Node(go.transform, "RatingPanel"), 456, 0);
			Transform r = rate.ratingPanel.transform;
			Ui.Label(r, "Text", "Enjoying REMX? Rate it!");
			string[] handlers = { "OneStar", "TwoStar", "ThreeStar", "FourStar", "FiveStar" };
			var stars = new GameObject[5];
			// Each star calls its own handler, OneStar to FiveStar, and starts on the on sprite.
			// Only stars two to five are stored; the first star is not.
			for (int i = 0; i < 5; i++)
			{
				stars[i] = Ui.Button(r, "Star" + (i + 1), rate, handlers[i]);
				stars[i].GetComponent<Image>().sprite = rate.starOn;
			}
			rate.star2 = stars[1]; rate.star3 = stars[2]; rate.star4 = stars[3]; rate.star5 = stars[4];
			Ui.Button(r, "Rate", rate, "RateIt");
			Ui.Button(r, "NoThanks", rate, "NoThanks");

			rate.feedbackPanel = Ui.At(Ui.Node(go.transform, "FeedbackPanel", false), 456, 0);
			Transform f = rate.feedbackPanel.transform;
			Ui.Label(f, "Text", "Tell us what we can do better");
			rate.feedbackMessage = Ui.Field(f, "Message");
			Ui.Button(f, "Send", rate, "SendFeedback");
			return go;
		}
	}
}
