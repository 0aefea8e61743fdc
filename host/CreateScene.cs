/*
 * Assembles the create scene in code: a camera carrying the models and controllers, eight track
 * distributors with two players each, the trash can, visualiser, grid, drag surface, play-head
 * timelines, and a landscape canvas. Build wires each world object into fields of
 * CreateController, PlayAudioController, CameraScroll and GridManager, then hands the two
 * controllers to BuildCanvas for the UI. Prefab and sprite lookups use paths that CreatePrefabs
 * registers, so those must exist before Build runs. Pointer events reach scripts through
 * EventTrigger entries whose listeners name methods as strings.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RemxHost
{
	/// <summary>The REMX_Create scene as the engine's scene file lays it out.</summary>
	public static class CreateScene
	{
		/// <summary>
		/// Lines is the number of track lines and distributors. The playback wiring below reads
		/// eight distributors by index, so a value under 8 throws there. Points becomes the grid's
		/// column count.
		/// </summary>
		public const int Lines = 8, Points = 33;
		/// <summary>Where the play-head starts (bar 1's grid points); a bar is GridSpaceX wide, lines GridSpaceY apart around y 0.21.</summary>
		public const float StartX = -14.732f, GridSpaceX = 6f, GridSpaceY = 1.5f;
		/// <summary>
		/// Each entry is the value passed to SetTabType and, capitalised, the tab's object name:
		/// "drum" gives DrumTab labelled DRUM.
		/// </summary>
		static readonly string[] tabTypes = { "recent", "drum", "bass", "melody", "vocal", "effect" };

		public static void Build()
		{
			new GameObject("DataService").AddComponent<DataService>();

			// The camera: 9 units above and below its centre, so at its left bound the view starts at x -15.1 on any screen.
			var cameraGo = Ui.World(null, "Main Camera", new Vector3(0, 0, -10));
			cameraGo.tag = "MainCamera";
			cameraGo.AddComponent<Camera>().orthographicSize = 9f;
			cameraGo.AddComponent<AudioSource>();
			cameraGo.AddComponent<UserModel>();
			cameraGo.AddComponent<PackModel>();
			cameraGo.AddComponent<TrackModel>();
			cameraGo.AddComponent<ProfanityFilter>();
			var create = cameraGo.AddComponent<CreateController>();
			var player = cameraGo.AddComponent<PlayAudioController>();
			var scroll = cameraGo.AddComponent<CameraScroll>();
			player.BPM = 120;
			// Line i gets the object Track i+1 Distributor, tagged Distributor(i+1), so the first
			// line is tagged Distributor1. Its Track A and Track B children each have their own
			// AudioSource and point back to the camera.
			var distributors = new GameObject[Lines];
			for (int i = 0; i < Lines; i++)
			{
				var go = Ui.World(cameraGo.transform, "Track " + (i + 1) + " Distributor", Vector3.zero);
				go.tag = "Distributor" + (i + 1);
				var distributor = go.AddComponent<TrackDistributor>();
				distributor.mainCamera = cameraGo;
				distributor.trackA = TrackPlayer(go, "Track A", cameraGo);
				distributor.trackB = TrackPlayer(go, "Track B", cameraGo);
				distributors[i] = go;
			}
			player.audioPlayback1 = distributors[0];
			player.audioPlayback2 = distributors[1];
			player.audioPlayback3 = distributors[2];
			player.audioPlayback4 = distributors[3];
			player.audioPlayback5 = distributors[4];
			player.audioPlayback6 = distributors[5];
			player.audioPlayback7 = distributors[6];
			player.audioPlayback8 = distributors[7];

			// The trash can follows the camera; CreateController moves its holder to z -6.68, the can sits back on the grid's plane.
			create.trashCanHolder = Ui.World(cameraGo.transform, "TrashCanHolder", Vector3.zero);
			create.trashCan = Ui.World(create.trashCanHolder.transform, "TrashCan", new Vector3(0, 0, 6.68f), false);
			create.trashCan.tag = "TrashCan";
			create.trashCan.AddComponent<Animator>();
			// The icon starts on the closed sprite that CreatePrefabs registers.
			Ui.World(create.trashCan.transform, "TrashIcon", Vector3.zero).AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/TrashClosed");

			// Placed at z 20 under the camera, behind the grid's plane at z 0; the spectrum script
			// is given the registered VisualiserBlock prefab.
			var visualiser = Ui.World(cameraGo.transform, "Visualiser", new Vector3(0, 0, 20), false);
			var spectrum = visualiser.AddComponent<Spectrum_New>();
			spectrum.prefab = Resources.Load<GameObject>("Prefabs/VisualiserBlock");
			spectrum.spawnRight = false;
			spectrum.spectrumScaleValue = 100;
			player.visualiser = visualiser;

			// Column 0 holds each line's start point, bar 1 is at StartX.
			var gridOrigin = Ui.World(null, "GridOrigin", new Vector3(StartX - 2 * GridSpaceX, 0.21f - (Lines + 1) / 2f * GridSpaceY, 0));
			gridOrigin.tag = "GridOrigin";
			var grid = gridOrigin.AddComponent<GridManager>();
			grid.gridXValue = Points;
			grid.gridYValue = Lines;
			grid.gridXSpace = GridSpaceX;
			grid.gridYSpace = GridSpaceY;
			// Loaded in GridPoints order, so points[i] maps to the field for that name; reordering
			// GridPoints changes which prefab each field gets.
			var points = new GameObject[CreatePrefabs.GridPoints.Length];
			for (int i = 0; i < points.Length; i++) points[i] = Resources.Load<GameObject>("Prefabs/" + CreatePrefabs.GridPoints[i]);
			grid.gridPoints = points[0];
			grid.gridPointsTop = points[1];
			grid.gridPointsTopLeft = points[2];
			grid.gridPointsLeft = points[3];
			grid.gridPointsBottomLeft = points[4];
			grid.gridPointsBottom = points[5];
			grid.gridPointsStart = points[6];
			player.gridOrigin = gridOrigin;

			// A surface with only a collider: the box is centred at x 85 and 240 wide, so it spans
			// x -35 to 205, covering the grid from its origin at -26.732 onward. It is 20 tall
			// around y 0.21.
			var video = Ui.World(null, "Video", new Vector3(85, 0.21f, 1));
			var cameraDrag = video.AddComponent<CameraDrag>();
			var tapToMove = video.AddComponent<TapToMovePauseTimeline>();
			video.AddComponent<BoxCollider>().size = new Vector3(240, 20, 0.1f);
			// Each Trigger call adds its own entry, so PointerDown, BeginDrag and PointerUp each
			// carry two listeners, the camera drag's before the tap handler's; EndDrag reaches
			// only the camera drag.
			Trigger(video, EventTriggerType.PointerDown, cameraDrag, "MouseDown");
			Trigger(video, EventTriggerType.PointerDown, tapToMove, "EnableMove");
			Trigger(video, EventTriggerType.BeginDrag, cameraDrag, "StartDragging");
			Trigger(video, EventTriggerType.BeginDrag, tapToMove, "DisableMove");
			Trigger(video, EventTriggerType.PointerUp, cameraDrag, "MouseUp");
			Trigger(video, EventTriggerType.PointerUp, tapToMove, "MouseUp");
			Trigger(video, EventTriggerType.EndDrag, cameraDrag, "EndDragging");

			// Both timelines sit at StartX on y 0.21, at z -0.1, between the camera at -10 and the
			// grid's plane. The playing one is shared by the audio controller and the camera
			// scroll.
			var timeline = Ui.World(null, "Timeline", new Vector3(StartX, 0.21f, -0.1f), false);
			timeline.tag = "Timeline";
			timeline.AddComponent<SpriteRenderer>();
			player.timeline = timeline;
			scroll.timeline = timeline;

			var paused = Ui.World(null, "PausedTimeline", new Vector3(StartX, 0.21f, -0.1f));
			paused.transform.localScale = new Vector3(0.8f, 0.7f, 0.8f);
			paused.AddComponent<SpriteRenderer>();
			var pauseDrag = paused.AddComponent<PauseTimelineDrag>();
			Trigger(paused, EventTriggerType.Drag, pauseDrag, "MouseDrag");
			Trigger(paused, EventTriggerType.EndDrag, pauseDrag, "MouseDragEnd");
			Trigger(paused, EventTriggerType.PointerUp, pauseDrag, "MouseUp");
			player.pausedTimeline = paused;

			BuildCanvas(create, player);
		}

		/// <summary>
		/// Builds one of a distributor's two players: a TrackPlay timed from the camera's object,
		/// plus an AudioSource of its own.
		/// </summary>
		static GameObject TrackPlayer(GameObject distributor, string name, GameObject cameraGo)
		{
			var go = Ui.World(distributor.transform, name, Vector3.zero);
			go.AddComponent<TrackPlay>().mainTimerObject = cameraGo;
			go.AddComponent<AudioSource>();
			return go;
		}

		/// <summary>
		/// Adds one listener entry for an event type and appends it, so entries fire in call order.
		/// It reuses the object's EventTrigger when there is one, so several calls on one object
		/// share a single trigger.
		/// </summary>
		static void Trigger(GameObject go, EventTriggerType type, Object target, string method)
		{
			var trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
			var entry = new EventTrigger.Entry { eventID = type };
			entry.callback.AddPersistentListener(target, method);
			trigger.triggers.Add(entry);
		}

		/// <summary>
		/// Builds the 1334 by 750 overlay, the same size as the landscape screen that HostApp's
		/// Portrait(false) sets, and stores its buttons, labels and panels in the two controllers'
		/// fields.
		/// </summary>
		static void BuildCanvas(CreateController create, PlayAudioController player)
		{
			var canvasGo = Ui.Node(null, "Canvas");
			canvasGo.AddComponent<Canvas>();
			Ui.Size(canvasGo, 1334, 750);
			var canvas = canvasGo.transform;

			var top = Ui.Node(canvas, "TopBar");
			Ui.Button(top.transform, "HomeButton", create, "HomeButtonTapped");
			Ui.Button(top.transform, "TracksButton", create, "TracksButtonTapped");
			create.trackTitle = Ui.Label(top.transform, "TrackTitle");
			create.trackTime = Ui.Label(top.transform, "TrackTime", "0:00");
			player.trackPlayTime = Ui.Label(top.transform, "PlayTime", "00:00");
			// Play and pause share the top bar; pause starts hidden, so only play shows before
			// playback.
			player.playButton = Ui.Button(top.transform, "PlayButton", player, "PlayAudioBack");
			player.pauseButton = Ui.Button(top.transform, "PauseButton", player, "PauseAudio");
			player.pauseButton.SetActive(false);
			create.saveButton = Ui.Button(top.transform, "SaveButton", create, "SaveButtonTapped");
			// Save is created non-interactable, so a console tap on it reports it as not
			// interactable until something enables it.
			create.saveButton.GetComponent<Button>().interactable = false;
			Ui.Picture(create.saveButton.transform, "Icon");
			Ui.Label(create.saveButton.transform, "Text", "SAVE");

			// The sample menu: tabs over the pack covers and their loops, or the recent loops.
			var menu = Ui.Node(canvas, "SampleMenu");
			var samples = menu.AddComponent<SamplesController>();
			menu.AddComponent<Animator>();
			var tabMenu = Ui.Node(menu.transform, "TabMenu");
			Ui.Button(tabMenu.transform, "SliderButton", samples, "ToggleMenu");
			samples.highlightPill = Ui.Picture(tabMenu.transform, "HighlightPill");
			samples.tabs = new GameObject[tabTypes.Length];
			for (int i = 0; i < tabTypes.Length; i++)
			{
				string name = char.ToUpper(tabTypes[i][0]) + tabTypes[i].Substring(1) + "Tab";
				// Tabs are 100 apart from x 3: RecentTab at 3, DrumTab at 103, up to EffectTab at
				// 503. Each passes its lowercase type to SetTabType and itself to SetActiveTab.
				var tab = Ui.At(Ui.Button(tabMenu.transform, name, samples, "SetTabType", tabTypes[i]), 3 + 100 * i, 0);
				Ui.Also(tab, samples, "SetActiveTab", tab);
				Ui.Label(tab.transform, "Label", tabTypes[i].ToUpper());
				samples.tabs[i] = tab;
			}
			create.sampleTabs = samples.tabs;
			var area = Ui.Node(menu.transform, "SampleArea");
			GameObject content;
			// content is reused for each scroller, so each one's content object is stored right
			// after its Scroll call; reading it later would give the last scroller's. Only the
			// loops list gets a vertical layout group.
			samples.packsScroller = Ui.Scroll(area.transform, "PacksScroller", out content, 100, 200);
			samples.packsScrollerContent = content;
			samples.loopsScroller = Ui.Scroll(area.transform, "LoopsScroller", out content, 600, 200);
			content.AddComponent<VerticalLayoutGroup>();
			samples.loopsScrollerContent = content;
			samples.recentScroller = Ui.Scroll(area.transform, "RecentScroller", out content, 700, 200);
			samples.recentScrollerContent = content;

			// Open at the start: Start closes it unless it lists the logged-in user's tracks.
			create.tracksPanel = Ui.Node(canvas, "TracksPanel");
			create.animatedTracksPanel = Ui.Size(Ui.Node(create.tracksPanel.transform, "TracksSlider"), 400, 750);
			Ui.Scroll(create.animatedTracksPanel.transform, "TracksScroll", out content, 400, 600);
			create.tracksScoller = content;
			Ui.Button(create.animatedTracksPanel.transform, "NewTrackButton", create, "NewTrack");
			Ui.Button(create.animatedTracksPanel.transform, "CloseTracksButton", create, "CloseTracksButtonTapped");

			create.savePanel = Ui.Node(canvas, "SavePanel", false);
			// TextValidation sits on the title field itself and receives every value change
			// through ValidateCharacter.
			create.saveTrackTitle = Ui.Field(create.savePanel.transform, "TrackTitleField");
			create.saveTrackTitle.GetComponent<InputField>().onValueChanged.AddPersistentListener(create.saveTrackTitle.AddComponent<TextValidation>(), "ValidateCharacter");
			create.saveTrackInfoText = Ui.Label(create.savePanel.transform, "SaveInfo");
			// Both save buttons call SaveTrack, with false for the save button and true for the
			// share button; only the share button is kept in a field.
			Ui.Button(create.savePanel.transform, "SaveTrackButton", create, "SaveTrack", false);
			create.saveTrackShared = Ui.Button(create.savePanel.transform, "ShareTrackButton", create, "SaveTrack", true);
			Ui.Button(create.savePanel.transform, "CloseSaveButton", create, "CloseSaveButtonTapped");

			create.missingSamples = Ui.Node(canvas, "MissingSamples", false);
			create.missingSamplesPackName = Ui.Label(create.missingSamples.transform, "MissingPacks");
			Ui.Button(create.missingSamples.transform, "MissingSamplesOK", create, "CloseMissingSamples");

			create.publishedSongDialog = Ui.Node(canvas, "PublishedSongDialog", false);
			create.publishedSongDialogSongObject = Ui.Node(create.publishedSongDialog.transform, "PublishedSong", false);
			create.publishedSongDialogSongName = Ui.Label(create.publishedSongDialogSongObject.transform, "PublishedSongName");
			// The dialog's OK and the minor message's OK both call ClosePublishedSongDialog. The
			// minor message is a label on the canvas itself, not inside the dialog.
			Ui.Button(create.publishedSongDialog.transform, "PublishedOK", create, "ClosePublishedSongDialog");
			create.publishedSongDialogSongMinorMessage = Ui.Label(canvas, "PublishedMessage", "Your song is published", false);
			Ui.Button(create.publishedSongDialogSongMinorMessage.transform, "PublishedMessageOK", create, "ClosePublishedSongDialog");

			// The tutorial: steps 1-3 follow the drag of its loop, 4-6 have Next, 7 ends it.
			create.ftuePanel = Ui.Node(canvas, "TutorialPanel", false);
			string[] steps = {
				"Hold Lead Theme in the sample menu and drag it onto the empty top line at bar 3",
				"Not there: hold Lead Theme and drop it on the top line at bar 3",
				"Drop it on the top line at bar 3",
				"Great! Press play to hear your track",
				"Tap a loop to preview it, hold and drag it to place it",
				"Drag placed loops around, or onto the trash can",
				"Save your track when you like it" };
			// Label i is named TutorialStep(i+1). Labels 0 to 2 get no button, and 3 to 5 get a
			// Next button passing i+1, so the fourth label's Step4Next passes 4. The last label
			// gets TutorialDone, which calls CompleteFTUE with false.
			create.steps = new GameObject[steps.Length];
			for (int i = 0; i < steps.Length; i++)
			{
				create.steps[i] = Ui.Label(create.ftuePanel.transform, "TutorialStep" + (i + 1), steps[i], false);
				if (i == steps.Length - 1) Ui.Button(create.steps[i].transform, "TutorialDone", create, "CompleteFTUE", false);
				else if (i >= 3) Ui.Button(create.steps[i].transform, "Step" + (i + 1) + "Next", create, "ShowStep", i + 1);
			}
			// Skip is a child of the panel, not of any step label.
			create.skipButton = Ui.Button(create.ftuePanel.transform, "SkipTutorial", create, "SkipFTUE");

			create.loadingPanel = Ui.Node(canvas, "LoadingPanel", false);
			create.hubLoading = Ui.Node(canvas, "HubLoading", false);
		}
	}
}
