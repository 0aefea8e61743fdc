using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using RemxHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The create jobs, each tried through the console as a person would, then the rules they rest on.</summary>
public class CreateTests
{
	/// <summary>Opens REMX_Create from the hub as a person does: the first-time panel's Create, or the tab bar's, tilted.</summary>
	static App Open(App app = null)
	{
		// Without an app, a new one starts with a fresh data folder; passing the test's app
		// reopens the scene in the same run, so what was saved or left on the grid is still there.
		app = app ?? new App();
		if (SceneManager.GetActiveScene().name == "REMX_Create") app.Do("tap HomeButton");
		app.Until(() => App.Active("Home"), 30, "the hub");
		// On a start where the legal screen or first-time panel still shows, it is accepted or
		// used; otherwise the tab bar's Create is tapped.
		if (App.Active("LegalScreen")) app.Do("tap LegalScreen/Accept");
		app.Do(App.Active("FirstTimePanel") ? "tap FirstTimePanel/Create" : "tap TabBar/Create");
		app.Do("tilt landscape");
		app.Until(() => SceneManager.GetActiveScene().name == "REMX_Create", 5, "REMX_Create");
		app.Frames(0.5f);
		return app;
	}

	/// <summary>A user past the tutorial (skipped), on an empty track with the drum tab showing.</summary>
	static App Returning()
	{
		App app = Open();
		app.Do("tap SkipTutorial");
		app.Frames(0.3f);
		return app;
	}

	/// <summary>The screen point over a grid line (0-7) at the start of a bar (1-32), dx units to its right.</summary>
	static string At(int line, float bar, float dx = 0)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(CreateScene.StartX + (bar - 1) * CreateScene.GridSpaceX + dx, 0.21f + (line - 3.5f) * CreateScene.GridSpaceY, 0));
		return p.x.ToString("0.#", CultureInfo.InvariantCulture) + " " + p.y.ToString("0.#", CultureInfo.InvariantCulture);
	}

	/// <summary>Holds a loop in the menu past 0.13 s and drags it, the pointer where a fresh sample's grip is (0.8 units a bar).</summary>
	static void Drag(App app, string loop, int bars, int line, float bar)
	{
		app.Do("press " + loop);
		// The 0.2 s of frames make the press a hold; a press released one frame later is a tap,
		// which previews the loop instead.
		app.Frames(0.2f);
		// For Break Run (8 bars) at bar 3, the pointer lands 6.4 units right of bar 3's start, and
		// the sample's left edge still lands on bar 3.
		app.Do("drag " + loop + " " + At(line, bar, 0.8f * bars));
	}

	static void Place(App app, string loop, int bars, int line, float bar)
	{
		Drag(app, loop, bars, line, bar);
		app.Do("release " + loop);
	}

	/// <summary>
	/// A refused title (empty, New Track, bad language or one already used) leaves the panel open
	/// with the reason in SaveInfo, as the save tests check.
	/// </summary>
	static void Save(App app, string title, string button = "SaveTrackButton")
	{
		app.Do("tap SaveButton");
		app.Do("type TrackTitleField " + title);
		app.Do("tap " + button);
	}

	static GameObject[] Placed() { return GameObject.FindGameObjectsWithTag("PlacedSample"); }
	static TrackDistributor Line(int line) { return GameObject.Find("Track " + (line + 1) + " Distributor").GetComponent<TrackDistributor>(); }
	/// <summary>
	/// The bar number indexes gridPointsList as given, with nothing subtracted.
	/// </summary>
	static GridPoint Point(int line, int bar) { return Line(line).gridPointsList[bar].GetComponent<GridPoint>(); }
	static T OnCamera<T>() { return Camera.main.GetComponent<T>(); }

	[Fact]
	public void FirstVisitTeachesPlacingLeadThemeOnTheEighthLine()
	{
		App app = Open();
		Assert.Equal(5, Placed().Length);
		Assert.True(App.Active("TutorialStep1"));

		Place(app, "Soft Keys", 4, 7, 3);
		Assert.Equal(5, Placed().Length);
		Place(app, "Lead Theme", 8, 0, 9);
		Assert.Equal(5, Placed().Length);
		Assert.True(App.Active("TutorialStep2"));
		Place(app, "Lead Theme", 8, 7, 3);
		Assert.Equal(6, Placed().Length);
		// An 8-bar loop from bar 3 holds bars 3 to 10 (3 + 8 − 1), leaving bar 11 free.
		Assert.True(Point(7, 3).isDisabled && Point(7, 10).isDisabled && !Point(7, 11).isDisabled);
		Assert.True(App.Active("TutorialStep4"));

		foreach (string button in new[] { "Step4Next", "Step5Next", "Step6Next", "TutorialDone" }) app.Do("tap " + button);
		app.Frames(0.3f);
		Assert.False(App.Active("TutorialPanel"));
		// Finishing clears the grid, tutorial samples included, and stores the user in PlayerPrefs
		// with IsVirgin false.
		Assert.Empty(Placed());
		Assert.False(JsonUtility.FromJson<User>(PlayerPrefs.GetString("CurrentUser")).IsVirgin);
	}

	[Fact]
	public void ReturningVisitBringsBackTheArrangementTheEditedTrackOrMyTracks()
	{
		App app = Returning();
		Place(app, "Basic Beat", 2, 0, 1);
		app.Do("tap HomeButton");
		app.Frames(0.6f);
		Assert.Equal("REMX_Hub", SceneManager.GetActiveScene().name);
		Open(app);
		Assert.Equal(1, PlayerPrefs.GetInt("create.visited"));
		Assert.Equal("Basic Beat", Placed().Single().transform.GetChild(0).GetComponent<TextMesh>().text);

		Save(app, "Morning");
		app.Do("tap HomeButton");
		app.Frames(0.6f);
		Open(app);
		Assert.Equal("Morning", App.Text("TrackTitle"));
		Assert.Single(Placed());

		App.LogIn(app);
		app.Do("tap TracksButton");
		app.Do("tap NewTrackButton");
		app.Do("tap HomeButton");
		app.Frames(0.6f);
		Open(app);
		// After a new track is started and left empty, the next visit opens the tracks panel
		// instead, listing the saved track under its upper-cased title.
		Assert.Empty(Placed());
		Assert.True(App.Active("TracksPanel/TracksSlider"));
		Assert.NotNull(HostApp.Find("MORNING"));
	}

	[Fact]
	public void SampleMenuListsRecentLoopsAndPurchasedPacksLoopsByPack()
	{
		App app = Returning();
		string user = App.LogIn(app).username;
		// The purchase is made on the server's side, under the lock its handlers take; the app
		// sees it only after LoadStorePacks, which the wait below polls for.
		lock (App.Server) App.Server.FindUser(user).Packs.Add(2);
		PackModel packs = OnCamera<PackModel>();
		packs.LoadStorePacks();
		app.Until(() => packs.GetPacksForUser(null).Any(p => p.Id == 2), 60, "purchase");
		packs.DownloadPack(packs.GetPack(2));
		app.Until(() => packs.GetDownloadedLoopsInPack(packs.GetPack(2)).Count() == 6, 60, "download");

		app.Do("tap BassTab");
		app.Frames(0.3f);
		Transform loops = App.Find("LoopsScroller/Viewport/Content").transform;
		// The bass tab lists one cell per pack with upper-cased titles, the starter pack ahead of
		// the bought one.
		Assert.Equal(new[] { "STARTER PACK", "DEEP HOUSE SESSIONS" }, loops.Cast<Transform>().Select(cell => cell.Find("Title").GetComponent<Text>().text));
		// Each loop's label sits three levels under its pack's cell, here the second cell.
		Assert.Equal(loops.GetChild(1), HostApp.Find("Sub Roller").transform.parent.parent.parent);
		app.Do("tap CreatePackCell(Clone)#2");
		Assert.Equal(new Vector2(0, 86), ((RectTransform)loops).anchoredPosition);

		Place(app, "Low Pulse", 2, 1, 1);
		app.Do("tap RecentTab");
		app.Frames(0.3f);
		Assert.Equal("Low Pulse", App.Text("RecentScroller/Viewport/Content/CreateLoopCell(Clone)/Title"));

		SamplesController menu = App.Find("SampleMenu").GetComponent<SamplesController>();
		app.Do("tap SliderButton");
		Assert.Equal(SamplesController.SampleMenuState.Down, menu._state);
		app.Do("tap SliderButton");
		Assert.Equal(SamplesController.SampleMenuState.Up, menu._state);
	}

	[Fact]
	public void TapPreviewsALoopUntilItEndsOrIsStopped()
	{
		App app = Returning();
		AudioSource preview = OnCamera<AudioSource>();
		// The loop cell's Image (the label's parent) changes colour while its loop is previewed;
		// off keeps the idle colour to compare with.
		Image basicBeat = HostApp.Find("Basic Beat").transform.parent.GetComponent<Image>();
		Color off = basicBeat.color;

		// A press released one frame later is a tap, which starts the preview on the camera's
		// AudioSource.
		app.Do("press Basic Beat");
		app.Do("release Basic Beat");
		Assert.True(preview.isPlaying);
		Assert.Equal("starter_drum_51", preview.clip.name);
		Assert.NotEqual(off, basicBeat.color);
		app.Do("press Basic Beat");
		app.Do("release Basic Beat");
		Assert.False(preview.isPlaying);
		Assert.Equal(off, basicBeat.color);

		app.Do("press Basic Beat");
		app.Do("release Basic Beat");
		app.Do("press Steady Groove");
		app.Do("release Steady Groove");
		Assert.Equal("starter_drum_52", preview.clip.name);
		Assert.Equal(off, basicBeat.color);
		app.Frames(8.5f);
		Assert.False(preview.isPlaying);
		Assert.Equal(off, HostApp.Find("Steady Groove").transform.parent.GetComponent<Image>().color);

		// a preview that played to its end plays again on the next tap, and a stopped one's end does not cut the next short
		foreach (string tap in new[] { "play", "stop", "play" })
		{
			app.Do("press Steady Groove");
			app.Do("release Steady Groove");
			Assert.Equal(tap == "play", preview.isPlaying);
			app.Frames(3f);
		}
		// Trace: taps come at about 0 s (play), 3 s (stop) and 6 s (play), then the check runs at
		// about 12.5 s. Steady Groove ended within 8.5 s of a start above, so an end still due
		// from the stopped 0 s preview would cut the 6 s one short before this check.
		app.Frames(3.5f);
		Assert.True(preview.isPlaying);
		Assert.NotEqual(off, HostApp.Find("Steady Groove").transform.parent.GetComponent<Image>().color);
	}

	[Fact]
	public void HeldLoopIsPlacedNearAFreePointOrRemovedOnTheTrashOrFarAway()
	{
		App app = Returning();
		Place(app, "Break Run", 8, 2, 3);
		Assert.Equal(new Vector3(CreateScene.StartX + 2 * CreateScene.GridSpaceX, 0.21f - 1.5f * CreateScene.GridSpaceY, 0), Placed().Single().transform.position);
		Assert.True(Point(2, 3).isDisabled && Point(2, 10).isDisabled && !Point(2, 11).isDisabled);
		Assert.Equal("0:22", App.Text("TrackTime"));
		Assert.True(App.Find("SaveButton").GetComponent<Button>().interactable);
		Assert.Equal(3, OnCamera<TrackModel>().LoadSnapshot().samples.Single().Position);

		Drag(app, "Basic Beat", 2, 0, 1);
		Vector3 trash = Camera.main.WorldToScreenPoint(GameObject.FindGameObjectWithTag("TrashCan").transform.position);
		// The trash can's world position is turned into screen pixels so the drag ends over it;
		// released there, the held loop is dropped.
		app.Do("drag Basic Beat " + trash.x + " " + trash.y);
		app.Do("release Basic Beat");
		// Bar −0.9 with the 12.8-unit grip offset (16 × 0.8) leaves the sample's left edge 1.9 bar
		// widths left of bar 1, too far from any point, so it is removed and only Break Run stays.
		Place(app, "Long Rhythm", 16, 4, -0.9f);
		Assert.Single(Placed());

		// a hold let go without moving leaves the next quick swipe scrolling the list
		app.Do("press Basic Beat");
		app.Frames(0.2f);
		app.Do("release Basic Beat");
		// Pressed and dragged at once, without the hold, the gesture scrolls the loop list: no
		// sample is added and the list leaves its top, where the normalized position is 1.
		app.Do("press Basic Beat");
		app.Do("drag Basic Beat 667 450");
		Assert.Single(Placed());
		Assert.True(App.Find("LoopsScroller").GetComponent<ScrollRect>().verticalNormalizedPosition < 1);
		app.Do("release Basic Beat");
	}

	[Fact]
	public void PlacedSampleMovesToAnotherPointOrOntoTheTrashCanWhichOpens()
	{
		App app = Returning();
		Place(app, "Steady Groove", 4, 0, 1);
		app.Do("press SpawnedSample4(Clone) " + At(0, 1, 1));
		app.Do("drag SpawnedSample4(Clone) " + At(3, 5, 1));
		app.Do("release SpawnedSample4(Clone)");
		Assert.False(Point(0, 1).isDisabled);
		Assert.True(Point(3, 5).isDisabled && Point(3, 8).isDisabled);
		Assert.Equal(5, Line(3).samples.Single().Position);
		Assert.Empty(Line(0).samples);

		GameObject trash = GameObject.FindGameObjectWithTag("TrashCan");
		Vector3 over = Camera.main.WorldToScreenPoint(trash.transform.position);
		app.Do("press SpawnedSample4(Clone) " + At(3, 5, 1));
		app.Do("drag SpawnedSample4(Clone) " + over.x + " " + over.y);
		Assert.Same(Resources.Load<Sprite>("Images/TrashOpen"), trash.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite);
		app.Do("release SpawnedSample4(Clone)");
		Assert.Empty(Placed());
		Assert.Empty(Line(3).samples);
	}

	[Fact]
	public void PlayHandsEachLinesLoopsToItsPlayersAndStopsAfterTheLastSample()
	{
		App app = Returning();
		// The Basic Beat at bar 3 follows the one at bar 1 straight after its 2 bars, so player A
		// gets one entry at bar 1 set to loop and player B gets none.
		Place(app, "Basic Beat", 2, 0, 1);
		Place(app, "Basic Beat", 2, 0, 3);
		Place(app, "Steady Groove", 4, 1, 2);
		app.Do("tap PlayButton");
		TrackPlay a = Line(0).trackA.GetComponent<TrackPlay>();
		Assert.Equal(1, a.nextSample.Single().Position);
		Assert.True(a.loops[0].loop);
		Assert.Empty(Line(0).trackB.GetComponent<TrackPlay>().nextSample);
		Assert.Equal(2, Line(1).trackA.GetComponent<TrackPlay>().nextSample.Single().Position);
		Assert.True(App.Active("Visualiser") && App.Active("Timeline") && App.Active("PauseButton"));

		app.Frames(1f);
		Assert.Equal(18 * 5 * 4, App.Find("Visualiser").transform.childCount);
		Assert.True(a.GetComponent<AudioSource>().isPlaying);
		Assert.True(App.Find("Timeline").transform.position.x > CreateScene.StartX + 2.5f);
		app.Do("tap PauseButton");
		Assert.False(App.Active("Visualiser") || App.Active("Timeline") || a.GetComponent<AudioSource>().isPlaying);
		Assert.Equal("00:01", App.Text("PlayTime"));

		app.Do("tap PlayButton");
		// the clip resumes at the play-head's time into the sample (TrackPlay counts 22,050 samples a second)
		Assert.Equal(OnCamera<PlayAudioController>().currentTimecodeInSong - a.timeOfNextSample, a.GetComponent<AudioSource>().time, 0.06);
		// Nine more seconds in, the track is still playing; one second later it has stopped by
		// itself after the last sample, and the paused line is back at StartX.
		app.Frames(9f);
		Assert.True(App.Active("PauseButton"));
		app.Frames(1f);
		Assert.True(App.Active("PlayButton") && !App.Active("Timeline"));
		Assert.Equal(CreateScene.StartX, App.Find("PausedTimeline").transform.position.x);

		// a loop moved on to the bar where it ended last time plays there on the next play
		app.Do("press SpawnedSample4(Clone) " + At(1, 2, 1));
		// Steady Groove ran from bar 2 for 4 bars, ending at bar 6; once moved there, the next
		// play must start it at 6 rather than at the old position.
		app.Do("drag SpawnedSample4(Clone) " + At(1, 6, 1));
		app.Do("release SpawnedSample4(Clone)");
		app.Do("tap PlayButton");
		Assert.Equal(6, Line(1).trackA.GetComponent<TrackPlay>().nextSample.Single().Position);
	}

	[Fact]
	public void PlayHeadIsDraggedOrDoubleTappedAndTheViewFollowsOrPans()
	{
		App app = Returning();
		Transform head = App.Find("PausedTimeline").transform;
		// Dragging the paused play line to bar 3 puts it 12 units right of StartX, which the time
		// label reads as 00:04.
		app.Do("press PausedTimeline");
		app.Do("drag PausedTimeline " + At(3, 3));
		app.Do("release PausedTimeline");
		Assert.Equal(CreateScene.StartX + 12, head.position.x, 2);
		Assert.Equal("00:04", App.Text("PlayTime"));
		// Two taps on the grid's Video object, a frame apart, make a double tap that moves the
		// line to bar 2's start, StartX + 6.
		for (int i = 0; i < 2; i++)
		{
			app.Do("press Video " + At(3, 2));
			app.Do("release Video");
		}
		Assert.Equal(CreateScene.StartX + 6, head.position.x, 2);

		Transform view = Camera.main.transform;
		float x = view.position.x;
		Pan(app);
		Assert.True(view.position.x > x + 3);

		Place(app, "Long Rhythm", 16, 0, 1);
		app.Do("tap PlayButton");
		app.Frames(5f);
		Assert.Equal(App.Find("Timeline").transform.position.x, view.position.x);
		Assert.True(view.position.x > 2);

		// paused, panned on, played again: the view stays where it was panned to
		app.Do("tap PauseButton");
		Pan(app);
		app.Frames(2.5f);
		x = view.position.x;
		app.Do("tap PlayButton");
		Assert.Equal(x, view.position.x);
	}

	/// <summary>Drags the view to the left across the grid, so it pans on to later bars.</summary>
	static void Pan(App app)
	{
		app.Do("press Video 900 300");
		app.Do("drag Video 600 300");
		app.Frames(0.3f);
		app.Do("release Video");
	}

	[Fact]
	public void SaveRefusesBadNamesStoresTheTrackAndSharesLongTracksWhenLoggedIn()
	{
		App app = Returning();
		Place(app, "Basic Beat", 2, 0, 1);
		app.Do("tap SaveButton");
		Assert.False(App.Find("ShareTrackButton").GetComponent<Button>().interactable);
		Assert.Equal("You must be logged in to share your song", App.Text("SaveInfo"));
		// An empty title, New Track and a name with bad language are each refused and the panel
		// stays open; the last message shown is the bad-language one.
		foreach (string title in new[] { "", "New Track", "damn loops" })
		{
			app.Do("type TrackTitleField " + title);
			app.Do("tap SaveTrackButton");
			Assert.True(App.Active("SavePanel"));
		}
		Assert.Equal("Bad language detected. That name is not allowed", App.Text("SaveInfo"));
		app.Do("type TrackTitleField Night Drive");
		app.Do("tap SaveTrackButton");
		Assert.False(App.Active("SavePanel"));
		Assert.True(OnCamera<TrackModel>().TrackNameExists("Night Drive"));
		app.Do("tap TracksButton");
		app.Do("tap NewTrackButton");
		Place(app, "Basic Beat", 2, 0, 1);
		Save(app, "Night Drive");
		Assert.Equal("You already have a song by that name!", App.Text("SaveInfo"));
		app.Do("tap CloseSaveButton");

		string user = App.LogIn(app).username;
		app.Do("tap SaveButton");
		// Logged in, a track holding only the 2-bar Basic Beat still cannot be shared; adding the
		// 16-bar Long Rhythm below makes it long enough.
		Assert.False(App.Find("ShareTrackButton").GetComponent<Button>().interactable);
		app.Do("tap CloseSaveButton");
		Place(app, "Long Rhythm", 16, 1, 1);
		Save(app, "Big Tune", "ShareTrackButton");
		app.Until(() => App.Active("PublishedSongDialog"), 60, "published dialog");
		Assert.Equal("Big Tune", App.Text("PublishedSongName"));
		Assert.True(ServerHas(user, "Big Tune"));
		app.Do("tap PublishedOK");
		app.Do("tap SaveButton");
		app.Do("tap ShareTrackButton");
		app.Until(() => App.Active("PublishedMessage"), 60, "published message");
		Assert.Equal("Big Tune V2", App.Text("TrackTitle"));
		Assert.True(ServerHas(user, "Big Tune V2"));
	}

	[Fact]
	public void TrackSavedLoggedInComesBackOnTheNextVisitAndSavesInPlace()
	{
		App app = Returning();
		string user = App.LogIn(app).username;
		Place(app, "Basic Beat", 2, 0, 1);
		Place(app, "Long Rhythm", 16, 1, 1);
		Save(app, "Night");
		app.Until(() => !App.Active("SavePanel") && ServerHas(user, "Night"), 60, "saved and sent");
		app.Do("tap HomeButton");
		app.Frames(0.6f);
		Open(app);
		Assert.Equal("Night", App.Text("TrackTitle"));
		Assert.Equal(2, Placed().Length);
		Save(app, "Night");
		app.Until(() => !App.Active("SavePanel"), 60, "saved again");
		// Saving again under the same title updates the server's copy, leaving one Night by this
		// user.
		Assert.Equal(1, App.OnServer(s => s.Tracks.Count(t => t.title == "Night" && t.authorId == s.FindUser(user).id)));
	}

	static bool ServerHas(string user, string title)
	{
		// The store is read under its lock, as the server's handlers write under it; the user is
		// looked up again for each track compared.
		lock (App.Server) return App.Server.Tracks.Any(t => t.title == title && t.authorId == App.Server.FindUser(user).id);
	}

	[Fact]
	public void TracksPanelOpensMyTracksNamesMissingPacksAndStartsNewTracks()
	{
		App app = Returning();
		string user = App.LogIn(app).username;
		PackModel packs = OnCamera<PackModel>();
		packs.LoadStorePacks();
		app.Until(() => packs.GetLoop(201) != null, 60, "store packs");
		// The server gets a track whose one sample is loop 201 of pack 2, a pack this user has not
		// bought, so opening it names that pack as missing.
		lock (App.Server) App.Server.SaveTrack(App.Server.FindUser(user), new RemxServer.Track { title = "Club Mix", samples = { new RemxServer.Sample { line = 1, position = 1, loop_id = 201, pack_id = 2 } } });
		TrackModel tracks = OnCamera<TrackModel>();
		tracks.LoadMyTracks(list => { });
		app.Until(() => tracks.TrackNameExists("Club Mix"), 60, "my tracks");
		Place(app, "Basic Beat", 2, 0, 1);
		Save(app, "Sunrise");

		app.Do("tap TracksButton");
		app.Do("tap CLUB MIX");
		Assert.Equal("Deep House Sessions", App.Text("MissingPacks"));
		app.Do("tap MissingSamplesOK");
		app.Do("tap TracksButton");
		app.Do("tap SUNRISE");
		app.Frames(0.3f);
		Assert.False(App.Active("TracksPanel"));
		Assert.Equal("Sunrise", App.Text("TrackTitle"));
		Assert.Equal("Basic Beat", Placed().Single().transform.GetChild(0).GetComponent<TextMesh>().text);
		app.Do("tap TracksButton");
		app.Do("tap NewTrackButton");
		Assert.Empty(Placed());
		Assert.Equal("", App.Text("TrackTitle"));
	}

	[Fact]
	public void HomeAndBackCloseThePanelsSlideTheMenuDownAndGoHome()
	{
		App app = Returning();
		app.Do("tap TracksButton");
		// Back closes the open panel first; with none open and the menu up, it slides the menu
		// down; with the menu down, it goes home.
		app.Do("back");
		app.Frames(0.3f);
		Assert.False(App.Active("TracksPanel"));
		Place(app, "Basic Beat", 2, 0, 1);
		app.Do("tap SaveButton");
		app.Do("back");
		Assert.False(App.Active("SavePanel"));
		app.Do("back");
		Assert.Equal(SamplesController.SampleMenuState.Down, App.Find("SampleMenu").GetComponent<SamplesController>()._state);
		app.Do("back");
		app.Frames(0.6f);
		Assert.Equal("REMX_Hub", SceneManager.GetActiveScene().name);

		Open(app);
		app.Do("tap HomeButton");
		Assert.True(App.Active("HubLoading"));
		app.Frames(0.6f);
		Assert.Equal("REMX_Hub", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TracksNotOnTheServerAreSentAfterLogInAndAtEachStart()
	{
		App app = Returning();
		Place(app, "Basic Beat", 2, 0, 1);
		Save(app, "Offline One");
		string user = App.LogIn(app).username;
		app.Until(() => ServerHas(user, "Offline One"), 60, "sync after log-in");

		app.Do("tap TracksButton");
		app.Do("tap NewTrackButton");
		Place(app, "Basic Beat", 2, 0, 1);
		// Pointing at this loopback address keeps Offline Two from reaching the server, so it
		// stays unsent locally.
		Client.BASE_URL = "http://127.0.0.1:9";
		Save(app, "Offline Two");
		app.Frames(0.5f);
		Client.BASE_URL = App.Server.Base;
		Assert.False(ServerHas(user, "Offline Two"));
		bool loaded = false;
		// Fetching my tracks from the server must not drop the unsent local track or its sample.
		OnCamera<TrackModel>().LoadMyTracks(list => loaded = true);
		app.Until(() => loaded, 60, "my tracks");
		Track offline = DataService.GetConnection().Table<Track>().Where(t => t.Title == "Offline Two").Single();
		Assert.Single(OnCamera<TrackModel>().LoadLocalTrack(offline.LocalId.Value).samples);
		app.Do("tap HomeButton");
		app.Frames(0.6f);
		Open(app);
		app.Until(() => ServerHas(user, "Offline Two"), 60, "sync at start");

		// At log-in the unsent tracks are sent as mine are fetched: with the fetch's answer handled before the send's,
		// the track is still held once, with its samples.
		TrackModel tracks = OnCamera<TrackModel>();
		Client.BASE_URL = "http://127.0.0.1:9";
		tracks.SaveTrack(new Track { Title = "Offline Three", samples = { new Sample(0, 1, 51, 1) } }, null);
		app.Frames(0.5f);
		var release = new ManualResetEventSlim();
		// An address that hands the request on to the server at once and holds back its answer until released.
		Client.BASE_URL = ProfileTests.Listen(request => {
			var ask = new HttpRequestMessage(new HttpMethod(request.HttpMethod), App.Server.Base + request.RawUrl) { Content = new StreamContent(request.InputStream) };
			ask.Headers.TryAddWithoutValidation("Authorization", request.Headers["Authorization"]);
			HttpResponseMessage answer = new HttpClient().Send(ask);
			string body = answer.Content.ReadAsStringAsync().Result;
			// The server has already stored the track; only the answer to the app waits for
			// release.
			release.Wait();
			return ((int)answer.StatusCode, body);
		});
		tracks.SyncTracks();
		app.Until(() => ServerHas(user, "Offline Three"), 60, "track sent");
		Client.BASE_URL = App.Server.Base;
		loaded = false;
		tracks.LoadMyTracks(list => loaded = true);
		app.Until(() => loaded, 60, "my tracks");
		// Release comes only after the fetch's answer is handled, so the send's answer arrives
		// second.
		release.Set();
		var db = DataService.GetConnection();
		app.Until(() => db.Table<Track>().Where(t => t.Synced == false).Count() == 0, 60, "answer handled");
		Track sent = db.Table<Track>().Where(t => t.Title == "Offline Three").Single();
		Assert.Single(tracks.LoadLocalTrack(sent.LocalId.Value).samples);
		var held = db.Table<Track>().ToList().Select(t => t.LocalId.Value);
		// No sample row is left pointing at a track that is no longer held.
		Assert.All(db.Table<Sample>().ToList().Select(s => s.TrackId), id => Assert.Contains(id, held));
	}

	[Fact]
	public void CheckBarsRefusesALoopLongerThanTheFreeBars()
	{
		App app = Returning();
		Place(app, "Basic Beat", 2, 0, 5);
		// Basic Beat holds bars 5 and 6, so a 4-bar loop from bar 2, needing bars 2 to 5, is
		// refused.
		Assert.False(CanPlace(0, 2, 4));
		// On a 32-bar line, 16 bars from bar 17 end at bar 32 and fit; from bar 18 they would need
		// bar 33.
		Assert.True(CanPlace(0, 17, 16));
		Assert.False(CanPlace(0, 18, 16));
	}

	static bool CanPlace(int line, int bar, int bars)
	{
		GridPoint point = Point(line, bar);
		point.CheckBars(bars, 51);
		return point.canPlace;
	}

	[Fact]
	public void DistributorLoopsARepeatedLoopAlternatesItsPlayersAndMeasuresTheLine()
	{
		App app = Returning();
		PackModel packs = OnCamera<PackModel>();
		TrackDistributor line = Line(0);
		foreach (var at in new[] { (51, 1), (51, 3), (52, 7), (51, 11) })
			line.LoadSample(new Sample(1, at.Item2, at.Item1, 1) { Loop = packs.GetLoop(at.Item1), Pack = packs.GetPack(1) });
		line.DistributeTracks();
		TrackPlay a = line.trackA.GetComponent<TrackPlay>(), b = line.trackB.GetComponent<TrackPlay>();
		Assert.Equal(new[] { 1, 11 }, a.nextSample.Select(s => s.Position));
		// Bar 3's copy of loop 51 directly follows bar 1's, so it becomes one repeat (loopCount 1)
		// on player A; bar 11's copy follows nothing and plays once.
		Assert.True(a.loops[0].loop && a.loops[0].loopCount == 1 && !a.loops[1].loop);
		Assert.Equal(new[] { 7 }, b.nextSample.Select(s => s.Position));
		Assert.Equal(26f, line.endTimeOfLastSample);
	}

	[Fact]
	public void SavingUnderASharedVersionNameTakesTheNextNumber()
	{
		App app = Returning();
		TrackModel tracks = OnCamera<TrackModel>();
		tracks.SaveTrack(new Track { Title = "Song V2", Shared = true }, null);
		var track = new Track { Title = "Song V2" };
		tracks.SaveTrack(track, null);
		// A shared Song V2 already exists, so saving another Song V2 moves on to the next number,
		// V3, and the title label shows it.
		Assert.Equal("Song V3", track.Title);
		Assert.Equal("Song V3", App.Text("TrackTitle"));
	}
}
