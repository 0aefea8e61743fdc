/*
 * The tests start the app, often in a fresh data folder, drive it with commands such as tap, pull,
 * back, tilt, pause and type, and check screen state, the local SQLite database, PlayerPrefs,
 * files on disk and the test server's records. Starting again with the same folder, through
 * Start(dir) or Start(app.DataDir), tries what a later launch keeps and skips. Row checks go
 * through Rows, Row and RowText on a scroller, and OnServer reads server counters before and after
 * an action so only the change that action makes is counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RemxHost;
using SQLite4Unity3d;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using static App;

/// <summary>The hub jobs, each from a start of the app through the console's input.</summary>
public class HubTests
{
	[Fact]
	public void FirstStartMigratesOnceAndBringsAnOldDatabaseAcross()
	{
		// A new temp folder, so the first Start finds no database.
		string dir = Directory.CreateTempSubdirectory("remx-test").FullName;
		Start(dir);
		// The first start records one migration, version 100.
		Assert.Equal(new[] { "100" }, DataService.GetConnection().Table<Migration>().ToList().Select(m => m.Version).ToArray());
		// The profanity count is kept to show that the third start adds no duplicate rows.
		int profanity = DataService.GetConnection().Table<Profanity>().Count();

		// An old database file is made by hand beside the current one, holding one pack, loop,
		// track and sample; the using block closes it before the app starts again.
		using (var old = new SQLiteConnection(Path.Combine(dir, "remx-1.0.0.db"), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create))
		{
			old.CreateTable<Pack>(); old.CreateTable<Loop>(); old.CreateTable<Track>(); old.CreateTable<Sample>();
			old.Insert(new Pack { Id = 7, IAP = "remx.pack.old", Title = "Old Pack" });
			old.Insert(new Loop { Id = 701, PackId = 7, Title = "Old Loop" });
			old.Insert(new Track { Title = "Old Track" });
			// The sample names loop 701 but carries no PackId; after the move it has to read 7,
			// the pack of that loop.
			old.Insert(new Sample { TrackId = 1, LoopId = 701 });
		}

		// The second start brings the old data into remx-1.0.5.db and records migration 105 after
		// 100.
		Start(dir);
		SQLiteConnection db = DataService.GetConnection();
		Assert.True(File.Exists(Path.Combine(dir, "remx-1.0.5.db")));
		Assert.Equal(new[] { "100", "105" }, db.Table<Migration>().ToList().Select(m => m.Version).ToArray());
		Assert.Equal("Old Pack", db.Find<Pack>(7).Title);
		Assert.Equal(7, db.Find<Loop>(701).PackId);
		Assert.Equal("Old Track", db.Table<Track>().First().Title);
		Assert.Equal(7, db.Table<Sample>().First().PackId);

		// A third start with nothing new runs no migration again: still two records, and the
		// profanity count unchanged.
		Start(dir);
		Assert.Equal(2, DataService.GetConnection().Table<Migration>().Count());
		Assert.Equal(profanity, DataService.GetConnection().Table<Profanity>().Count());
	}

	[Fact]
	public void LegalScreenOnFirstStartThenTheFirstTimePanel()
	{
		// With no folder given, the legal screen comes first and the first-time panel waits behind
		// it.
		App app = Start();
		Assert.True(App.Active("LegalScreen"));
		Assert.False(App.Active("FirstTimePanel"));
		// Printed returns the text printed while the tap runs, which is where opening a URL shows.
		Assert.Contains("Open URL: https://musicapp.example/terms.html", Printed(_ => app.Do("tap LegalScreen/Terms")));

		app.Do("tap LegalScreen/Accept");
		Assert.False(App.Active("LegalScreen"));
		Assert.True(App.Active("FirstTimePanel"));
		// Accepting stores AgreeTerms in the user that PlayerPrefs holds as JSON under
		// CurrentUser.
		Assert.True(JsonUtility.FromJson<User>(PlayerPrefs.GetString("CurrentUser")).AgreeTerms);
	}

	[Fact]
	public void FirstTimePanelSkipOrCreateOnceTilted()
	{
		App app = Start();
		// Logged in, so skipping saves the account; before is kept to see currentUser replaced.
		LogIn(app);
		UserModel users = Camera.main.GetComponent<UserModel>();
		User before = users.currentUser;
		app.Do("tap LegalScreen/Accept");
		app.Do("tap FirstTimePanel/Skip");
		Assert.False(App.Active("FirstTimePanel"));
		// Compares references: the wait ends once a new User object has been set after the save.
		app.Until(() => users.currentUser != before, Net, "account saved");
		Assert.False(JsonUtility.FromJson<User>(PlayerPrefs.GetString("CurrentUser")).IsVirgin);
		// A later start in the same folder shows neither screen.
		Start(app.DataDir);
		Assert.False(App.Active("LegalScreen") || App.Active("FirstTimePanel"));

		// A second new start tries the Create path.
		app = Start();
		app.Do("tap LegalScreen/Accept");
		app.Do("tap FirstTimePanel/Create");
		app.Frames(2);
		// In portrait, Create only hides the panel and the hub scene stays; the loading panel
		// waits for landscape.
		Assert.False(App.Active("FirstTimePanel") || App.Active("CreateLoadingPanel"));
		Assert.Equal("REMX_Hub", SceneManager.GetActiveScene().name);
		app.Do("tilt landscape");
		// After the tilt, the loading panel and then the REMX_Create scene must come within the
		// short limits given.
		app.Until(() => App.Active("CreateLoadingPanel"), 1, "create loading panel");
		app.Until(() => SceneManager.GetActiveScene().name == "REMX_Create", 3, "REMX_Create");
	}

	[Fact]
	public void TabBarSwitchesPanelsAndBackGoesHomeThenQuits()
	{
		App app = NewUser();
		app.Do("tap TabBar/Store");
		Assert.True(App.Active("StorePanel"));
		Assert.False(App.Active("HomePanel"));
		// The active tab's text is fully opaque, while the other tabs are dimmed; Home's icon
		// reads 0.494 alpha.
		Assert.Equal(1f, App.Find("TabBar/Store/Text").GetComponent<Text>().color.a);
		Assert.Equal(0.494f, App.Find("TabBar/Home/Icon").GetComponent<Image>().color.a);

		app.Until(() => Rows("PacksScroller") == 3, Net, "packs");
		app.Do("tap PacksScroller/Viewport/Content#1");
		// Back first closes the open pack panel and leaves the store showing; a second back goes
		// home.
		app.Do("back");
		Assert.False(App.Active("PackPanel"));
		Assert.True(App.Active("StorePanel"));
		app.Do("back");
		Assert.True(App.Active("HomePanel"));
		Assert.False(App.Active("StorePanel"));

		app.Do("tap TabBar/Profile");
		// The Profile tab's panel is checked through its TabBarButton.panel rather than by name.
		Assert.True(App.Find("TabBar/Profile").GetComponent<TabBarButton>().panel.activeSelf);
		app.Do("back");
		Assert.True(App.Active("HomePanel"));
		// From a tab, back went home; from home, back sets the quit flag.
		Assert.False(Application.isQuitting);
		app.Do("back");
		Assert.True(Application.isQuitting);

		app.Do("tap TabBar/Create");
		// The Create tab loads the REMX_Create scene even with the quit flag set.
		app.Until(() => SceneManager.GetActiveScene().name == "REMX_Create", 3, "REMX_Create");
	}

	[Fact]
	public void HomeChartsLatestAndEditorsAndPullReloads()
	{
		App app = NewUser();
		// Latest is the chart shown first: rows show the title upper-cased, the artist and an m:ss
		// time, with no number.
		Assert.Equal("NIGHT DRIVE", RowText("TracksScroller", 1, "Title"));
		Assert.Equal("Lo-Fi Lena", RowText("TracksScroller", 1, "Artist"));
		Assert.Equal("0:32", RowText("TracksScroller", 1, "Time"));
		Assert.False(Row("TracksScroller", 1).transform.Find("Number").gameObject.activeSelf);

		app.Do("tap Editors");
		// Editors rows carry numbers from "1." on.
		app.Until(() => RowText("TracksScroller", 1, "Title") == "SUNRISE GROOVE", 2, "editors chart");
		Assert.Equal("1.", RowText("TracksScroller", 1, "Number"));
		Assert.Equal("3.", RowText("TracksScroller", 3, "Number"));
		Assert.Equal("0:30", RowText("TracksScroller", 3, "Time"));

		// Kept to see the reload: Unity's == makes a destroyed row read as null.
		GameObject first = Row("TracksScroller", 1);
		app.Do("pull TracksScroller");
		app.Until(() => first == null && Rows("TracksScroller") == 3, Net, "charts reloaded");
		// After the reload the Editors chart is still the one shown.
		Assert.Equal("SUNRISE GROOVE", RowText("TracksScroller", 1, "Title"));
	}

	[Fact]
	public void CarouselsShowBannersAdvanceWrapAndFollowLinks()
	{
		App app = NewUser();
		HorizontalScrollSnap home = App.Find("HomePanel/Carousel").GetComponent<HorizontalScrollSnap>();
		// Two home banners; 2.png under banners/home shows they were also saved to disk.
		app.Until(() => home._screens == 2, Net, "home banners");
		Assert.True(HostApp.Find("HomePanel/Carousel#1").GetComponent<RawImage>().enabled);
		Assert.True(File.Exists(Path.Combine(app.DataDir, "banners", "home", "2.png")));
		// Slides move every five seconds: page 1 within 5.1 s, still page 1 4.8 s later, then
		// within 0.4 s more back to page 0, since page 1 is the last of two.
		app.Until(() => home.CurrentPage == 1, 5.1f, "next slide");
		app.Frames(4.8f);
		Assert.Equal(1, home.CurrentPage);
		app.Until(() => home.CurrentPage == 0, 0.4f, "back to the first slide");

		// The second slide links to the server's news page.
		Assert.Contains("Open URL: " + App.Server.Base + "/news.html", Printed(_ => app.Do("tap HomePanel/Carousel#2")));

		// The store's first showing loads the features again and builds its banners anew; shown again with them loaded,
		// it goes on one slide in five seconds.
		app.Until(() => Camera.main.GetComponent<FeatureModel>().GetBannersForSection("store").Count == 2, Net, "store banners downloaded");
		Assert.Equal("", HostApp.Run("tap TabBar/Store"));
		// The slide that was there is kept; its turning null, with two children under the
		// carousel, shows the banners were built anew.
		GameObject slide = HostApp.Find("StorePanel/Carousel#1");
		app.Until(() => slide == null && App.Find("StorePanel/Carousel").transform.childCount == 2, Net, "store banners");
		app.Do("tap TabBar/Home");
		app.Do("tap TabBar/Store");
		HorizontalScrollSnap store = App.Find("StorePanel/Carousel").GetComponent<HorizontalScrollSnap>();
		// Shown again, the store's carousel also moves on within 5.1 s.
		app.Until(() => store.CurrentPage == 1, 5.1f, "store's next slide");
		app.Do("tap TabBar/Home");
		// The first home slide opens the Create scene instead of a URL.
		app.Do("tap HomePanel/Carousel#1");
		app.Until(() => SceneManager.GetActiveScene().name == "REMX_Create", 3, "banner opens create");
	}

	[Fact]
	public void MediaPlayerPlaysTheChartAndItsControlsWork()
	{
		App app = NewUser();
		LogIn(app);
		// Listen counts for tracks 507 and 505 are read first, so the checks below count only what
		// this test adds.
		int listens = OnServer(s => s.Listens.GetValueOrDefault(507)), tidal = OnServer(s => s.Listens.GetValueOrDefault(505));
		app.Do("tap TracksScroller/Viewport/Content#1");
		app.Until(() => App.Active("MediaPlayer/Bar/Pause"), Net, "playing");
		Assert.Equal("NIGHT DRIVE", App.Text("MediaPlayer/Bar/Title"));
		Assert.Equal("Lo-Fi Lena", App.Text("MediaPlayer/Bar/DJ"));
		app.Frames(0.3f);
		Assert.Equal(-(667f - 108f), App.Find("MediaPlayer").GetComponent<RectTransform>().anchoredPosition.y);

		app.Do("tap MediaPlayer/Bar/Maximise");
		app.Frames(2);
		// 2 s of the 0:32 shown for this row is 0.0625 of the slider, above the 0.06 checked.
		Assert.Equal("0:02", App.Text("MediaPlayer/Full/Elapsed"));
		Assert.Equal("-0:29", App.Text("MediaPlayer/Full/Remaining"));
		Assert.True(App.Find("MediaPlayer/Progress").GetComponent<Slider>().value > 0.06f);
		app.Do("tap MediaPlayer/Full/Pause");
		app.Frames(1);
		// Paused for a second, the elapsed time stays at 0:02.
		Assert.Equal("0:02", App.Text("MediaPlayer/Full/Elapsed"));
		app.Do("tap MediaPlayer/Full/Play");
		Assert.True(App.Active("MediaPlayer/Full/Pause"));

		// played to the end, the next row plays; one listen reported after 28 s
		app.Until(() => App.Active("MediaPlayer/Full/Pause") && App.Text("MediaPlayer/Full/Title") == "BASEMENT BOUNCE", Net, "next row at the end");
		Assert.Equal(listens + 1, OnServer(s => s.Listens.GetValueOrDefault(507)));
		// The queue's first row is the one that comes next, TIDAL; tapping it plays it at once.
		Assert.Equal("TIDAL", RowText("MediaPlayer/Full/Queue", 1, "Title"));
		app.Do("tap MediaPlayer/Full/Queue/Viewport/Content#1");
		app.Until(() => App.Active("MediaPlayer/Full/Pause") && App.Text("MediaPlayer/Full/Title") == "TIDAL", Net, "queued row");

		// Two taps reach repeat-one; one tap, as FaultTests shows, repeats without the One mark.
		app.Do("tap MediaPlayer/Full/Repeat");
		app.Do("tap MediaPlayer/Full/Repeat");
		Assert.True(App.Active("MediaPlayer/Full/Repeat/One"));
		// 37 s outlasts the track, so with repeat-one TIDAL plays again from the start, elapsed
		// 0:00 to 0:04, and one more listen is counted for 505.
		app.Frames(37);
		app.Until(() => App.Active("MediaPlayer/Full/Pause"), Net, "played again");
		Assert.Equal("TIDAL", App.Text("MediaPlayer/Full/Title"));
		Assert.Matches("^0:0[0-4]$", App.Text("MediaPlayer/Full/Elapsed"));
		Assert.Equal(tidal + 1, OnServer(s => s.Listens.GetValueOrDefault(505)));

		app.Do("tap MediaPlayer/Full/Minimise");
		Assert.True(App.Active("MediaPlayer/Bar") && !App.Active("MediaPlayer/Full"));
		// The repeat-one setting survives a restart in the same folder.
		Start(app.DataDir);
		Assert.True(App.Find("MediaPlayer").GetComponent<MediaPlayer>().RepeatOne.activeSelf);
	}

	[Fact]
	public void StoreListsPaidPacksOnNewAndSaleTabsAndPullReloads()
	{
		App app = NewUser();
		app.Do("tap TabBar/Store");
		app.Until(() => Rows("PacksScroller") == 3, Net, "packs");
		// Pack rows show the genre in capitals and the loop count; row 2 shows the Sale mark and
		// row 3 does not.
		Assert.Equal("DRUM & BASS - 6 loops", RowText("PacksScroller", 1, "Title"));
		Assert.Equal("HIP HOP - 6 loops", RowText("PacksScroller", 2, "Title"));
		Assert.True(Row("PacksScroller", 2).transform.Find("Sale").gameObject.activeSelf);
		Assert.False(Row("PacksScroller", 3).transform.Find("Sale").gameObject.activeSelf);
		// pack2.png appears under packs once the covers have downloaded.
		app.Until(() => File.Exists(Path.Combine(app.DataDir, "packs", "pack2.png")), Net, "cover downloaded");

		app.Do("tap Sale");
		// The Sale tab narrows the list to the one sale pack; New brings back all three.
		app.Until(() => Rows("PacksScroller") == 1, 2, "sale tab");
		Assert.Equal("HIP HOP - 6 loops", RowText("PacksScroller", 1, "Title"));
		app.Do("tap New");
		app.Until(() => Rows("PacksScroller") == 3, 2, "new tab");

		GameObject first = Row("PacksScroller", 1);
		app.Do("pull PacksScroller");
		app.Until(() => first == null && Rows("PacksScroller") == 3, Net, "store reloaded");
	}

	[Fact]
	public void PackPanelShowsThePackPlaysItsDemoAndBuys()
	{
		App app = NewUser();
		app.Do("tap TabBar/Store");
		app.Until(() => Rows("PacksScroller") == 3, Net, "packs");
		app.Do("tap PacksScroller/Viewport/Content#2");
		Assert.Equal("Boom Bap Basics", App.Text("PackPanel/Title"));
		Assert.Equal("6 SAMPLES - Hip Hop", App.Text("PackPanel/Info"));
		Assert.StartsWith("Dusty drums", RowText("PackPanel/LoopsScroller", 1, "Background/Text"));
		// The loops list starts with a description row, so "1." is on row 2 and the seventh row is
		// the sixth loop.
		Assert.Equal("1.", RowText("PackPanel/LoopsScroller", 2, "Number"));
		Assert.Equal("Vinyl Crackle", RowText("PackPanel/LoopsScroller", 7, "Title"));
		// The price has the form Buy $N.99; the leading digit is not fixed.
		Assert.Matches(@"^Buy \$\d\.99$", App.Text("PackPanel/Buy/Price"));

		app.Do("tap PackPanel/Demo");
		app.Until(() => App.Text("PackPanel/Demo/Text") == "Stop Demo", Net, "demo playing");
		app.Do("tap PackPanel/Demo");
		Assert.Equal("Play Demo", App.Text("PackPanel/Demo/Text"));

		// With no user logged in, Buy asks to sign in instead of buying.
		app.Do("tap PackPanel/Buy");
		Assert.True(App.Active("PackPanel/SignInPopup"));
		app.Do("tap SignInPopup/OK");
		app.Do("tap PackPanel/Close");
		Assert.False(App.Active("PackPanel"));

		// After LogIn(app, 4), a pull reloads the store until pack 4 reads as purchased in the
		// local database.
		LogIn(app, 4);
		app.Do("pull PacksScroller");
		app.Until(() => DataService.GetConnection().Find<Pack>(4).IsPurchased, Net, "my packs");
		app.Until(() => Rows("PacksScroller") == 3, Net, "packs");
		// Row 1 is that pack: its Buy shows Purchased and cannot be tapped.
		app.Do("tap PacksScroller/Viewport/Content#1");
		Assert.Equal("Purchased", App.Text("PackPanel/Buy/Price"));
		Assert.False(App.Find("PackPanel/Buy").GetComponent<Button>().interactable);
		app.Do("tap PackPanel/Close");

		app.Do("tap PacksScroller/Viewport/Content#2");
		// Buying row 2, product remx.pack.boombap, is declined; both panels close and pack 3 stays
		// unbought.
		string printed = Printed(_ => app.Do("tap PackPanel/Buy"));
		Assert.Contains("remx.pack.boombap", printed);
		Assert.Contains("declined", printed);
		Assert.False(App.Active("PackPanel") || App.Active("LoadingPanel"));
		Assert.False(DataService.GetConnection().Find<Pack>(3).IsPurchased);
	}

	[Fact]
	public void RateTheAppAfterFifteenSecondsOnALaterStart()
	{
		App app = NewUser();
		RemxServer.User user = LogIn(app);
		// Backdating the server's registration by three days, then fetching the account again,
		// makes ShouldShowRatePopup true.
		lock (App.Server) user.registered_at = DateTime.Now.AddDays(-3).ToString("s");
		UserModel users = Camera.main.GetComponent<UserModel>();
		users.GetAccount(null);
		app.Until(() => users.currentUser.ShouldShowRatePopup(), Net, "account reloaded");
		// create.visited is set and saved before the restart so the next start reads it.
		PlayerPrefs.SetInt("create.visited", 1);
		PlayerPrefs.Save();

		app = Start(app.DataDir);
		Image overlay = App.Find("RatePopup").GetComponent<Image>();
		RectTransform rating = App.Find("RatePopup/RatingPanel").GetComponent<RectTransform>();
		// At 14 s the overlay is still off; by 16 s it is on with the rating panel at x 0,
		// matching the fifteen seconds in the test's name.
		app.Frames(14);
		Assert.False(overlay.enabled);
		app.Frames(2);
		Assert.True(overlay.enabled);
		Assert.Equal(0f, rating.anchoredPosition.x);

		int tickets = OnServer(s => s.Tickets.Count);
		// Two stars lead to the feedback panel rather than the store page.
		app.Do("tap RatePopup/RatingPanel/Star2");
		app.Do("tap RatePopup/RatingPanel/Rate");
		Assert.True(App.Active("RatePopup/FeedbackPanel"));
		app.Do("type RatePopup/FeedbackPanel/Message Too many steps, café");
		app.Do("tap RatePopup/FeedbackPanel/Send");
		// The feedback becomes one helpdesk ticket whose body keeps the accented text and which
		// carries the rating "2", the platform and the app version.
		app.Until(() => OnServer(s => s.Tickets.Count) == tickets + 1, Net, "helpdesk ticket");
		string ticket = OnServer(s => s.Tickets.Last().ToJsonString());
		Assert.Equal("Too many steps, café", OnServer(s => s.Tickets.Last()["comment"]["body"].GetValue<string>()));
		Assert.Contains("\"2\"", ticket);
		Assert.Contains("Android", ticket);
		Assert.Contains(Application.version, ticket);
		Assert.False(overlay.enabled || App.Active("RatePopup/FeedbackPanel"));
		// user is the server's record, so has_rated shows the server was told.
		Assert.True(user.has_rated);

		// The rate event shows the popup again; this time four stars open the store page instead
		// of feedback.
		EventManager.TriggerEvent("rateapp.show");
		string printed = Printed(_ => {
			app.Do("tap RatePopup/RatingPanel/Star4");
			app.Do("tap RatePopup/RatingPanel/Rate");
			app.Frames(0.5f);
		});
		Assert.Contains("Open URL: market://details?id=", printed);
		Assert.False(overlay.enabled);
		// Hidden again, the rating panel sits at x 456.
		Assert.Equal(456f, rating.anchoredPosition.x);

		EventManager.TriggerEvent("rateapp.show");
		// No thanks only closes the popup: the ticket count is unchanged.
		app.Do("tap RatePopup/RatingPanel/NoThanks");
		app.Frames(0.5f);
		Assert.False(overlay.enabled);
		Assert.Equal(tickets + 1, OnServer(s => s.Tickets.Count));
	}

	[Fact]
	public void PauseThenResumeReloadsTheCharts()
	{
		App app = NewUser();
		GameObject first = Row("TracksScroller", 1);
		// Pausing alone keeps the rows; resuming rebuilds them, as first turning null shows.
		app.Do("pause");
		app.Frames(1);
		Assert.True(first != null);
		app.Do("resume");
		app.Until(() => first == null && Rows("TracksScroller") == 3, Net, "charts reloaded");
	}
}
