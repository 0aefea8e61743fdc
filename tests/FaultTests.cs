/*
 * The tests start the app, drive it with console commands such as tap, pull and type, and check
 * what a fault would change: on-screen text, files on disk or the test server's records. The tests
 * share App.Server, so changes to its data are made under a lock on it, and WithFirstTrackAt puts
 * its change back in a finally block. SlowServer sits between the app and App.Server and holds one
 * download back until a test releases it. A file whose write time is set to Old and keeps it
 * afterwards was not written again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using RemxHost;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using static App;

/// <summary>The own-code faults, each tried through the job it breaks.</summary>
public class FaultTests
{
	/// <summary>A write time set on files on disk: a download that writes them again changes it.</summary>
	static readonly DateTime Old = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	[Fact]
	public void HotTabListsTheServersHotChart()
	{
		App app = NewUser();
		app.Do("tap Hot");
		app.Frames(0.5f);
		// Compares the whole title list in order: each Hot entry's title, upper-cased as the rows
		// show it, against rows 1 through Rows(...), so a missing, extra or reordered row makes
		// the sequences differ.
		Assert.Equal(App.Server.Charts.hot.Select(h => h.title.ToUpperInvariant()), Enumerable.Range(1, Rows("TracksScroller")).Select(n => RowText("TracksScroller", n, "Title")));
		// Hot rows carry numbers, so the third row reads "3.".
		Assert.Equal("3.", RowText("TracksScroller", 3, "Number"));
	}

	[Fact]
	public void FeaturesLoadedAgainDownloadNoBannerOnDisk()
	{
		App app = NewUser();
		// Waits until every feature in the local database is marked downloaded, counted against
		// the server's feature list, so all banners are on disk before their times are set.
		app.Until(() => DataService.GetConnection().Table<Feature>().ToList().Count(f => f.Downloaded) == App.Server.Features.Count, Net, "banners downloaded");
		// AllDirectories takes in the banners of every section subfolder, such as home.
		string[] banners = Directory.GetFiles(Path.Combine(app.DataDir, "banners"), "*.png", SearchOption.AllDirectories);
		foreach (string banner in banners) File.SetLastWriteTimeUtc(banner, Old);

		// The next start loads the features again; its carousel fills after that load, or after a banner fetched again.
		app = new App(app.DataDir);
		// The carousel is looked up after the restart, so it is the new start's; _screens counts
		// its slides.
		HorizontalScrollSnap home = App.Find("HomePanel/Carousel").GetComponent<HorizontalScrollSnap>();
		app.Until(() => home._screens > 0, Net, "home banners after the features loaded");
		// Any banner fetched again would have a write time newer than Old.
		Assert.All(banners, banner => Assert.Equal(Old, File.GetLastWriteTimeUtc(banner)));
	}

	[Fact]
	public void StoreLoadedAgainDownloadsNoPackBannerOnDisk()
	{
		App app = NewUser();
		app.Do("tap TabBar/Store");
		// Three packs must fill the store list before a row can be tapped; showing row 2's cover
		// makes the panel save the banner file checked below.
		app.Until(() => Rows("PacksScroller") == 3, Net, "packs");
		app.Do("tap PacksScroller/Viewport/Content#2");
		app.Until(() => App.Active("PackPanel/Cover"), Net, "banner shown");
		app.Do("tap PackPanel/Close");
		string banner = Path.Combine(app.DataDir, "packs", "banner3.png");
		File.SetLastWriteTimeUtc(banner, Old);

		// Kept to see the reload: Unity's overloaded == reports a destroyed GameObject as null, so
		// first == null means the rows were rebuilt.
		GameObject first = Row("PacksScroller", 1);
		app.Do("pull PacksScroller");
		app.Until(() => first == null && Rows("PacksScroller") == 3, Net, "store reloaded");
		app.Do("tap PacksScroller/Viewport/Content#2");
		app.Until(() => App.Active("PackPanel/Cover"), Net, "banner shown again");
		// The reopened panel must have used the saved file, leaving its write time at Old.
		Assert.Equal(Old, File.GetLastWriteTimeUtc(banner));
	}

	/// <summary>Taps a chart row and, once it plays, maximises the media player.</summary>
	static void PlayMaximised(App app, int row)
	{
		// Rows are children of the scroller's Content, picked by a 1-based index after the #.
		app.Do("tap TracksScroller/Viewport/Content#" + row);
		app.Until(() => App.Active("MediaPlayer/Bar/Pause"), Net, "playing");
		// Game time runs between the taps so the player's layout can follow each change before the
		// next tap.
		app.Frames(0.3f);
		app.Do("tap MediaPlayer/Bar/Maximise");
		app.Frames(0.3f);
	}

	[Fact]
	public void NextThenPreviousFromTheThirdRowPlaysTheSecond()
	{
		App app = NewUser();
		// Starts on row 2, so Next reaches row 3 (TIDAL) and Previous has to come back to row 2's
		// BASEMENT BOUNCE.
		PlayMaximised(app, 2);
		app.Do("tap MediaPlayer/Full/Next");
		app.Until(() => App.Active("MediaPlayer/Full/Pause") && App.Text("MediaPlayer/Full/Title") == "TIDAL", Net, "third row");
		app.Do("tap MediaPlayer/Full/Previous");
		app.Until(() => App.Active("MediaPlayer/Full/Pause"), Net, "previous playing");
		Assert.Equal("BASEMENT BOUNCE", App.Text("MediaPlayer/Full/Title"));
	}

	[Fact]
	public void RepeatAllPlaysTheFirstRowAfterTheLast()
	{
		App app = NewUser();
		PlayMaximised(app, 3);
		// One tap turns repeat on without the Repeat/One mark; two taps, as in HubTests, show that
		// mark.
		app.Do("tap MediaPlayer/Full/Repeat");
		Assert.False(App.Active("MediaPlayer/Full/Repeat/One"));
		// Still the last row's title when the mode changes; the wait then lets the track play out
		// until the first row, NIGHT DRIVE, starts.
		Assert.Equal("TIDAL", App.Text("MediaPlayer/Full/Title"));
		app.Until(() => App.Active("MediaPlayer/Full/Pause") && App.Text("MediaPlayer/Full/Title") == "NIGHT DRIVE", Net, "the first row after the last");
	}

	/// <summary>Runs the action for a new user while the server gives the first Latest row's track at another address.</summary>
	static void WithFirstTrackAt(string address, Action<App> action)
	{
		// The Hit is changed in place, so the app reads the new demo address from the shared
		// server; the old one is kept to put back.
		RemxServer.Hit hit = OnServer(s => s.Charts.latest[0]);
		string demo = hit.demo;
		lock (App.Server) hit.demo = address;
		// The finally block restores the address even when an assertion inside action throws, so
		// later tests see the usual chart.
		try { action(NewUser()); }
		finally { lock (App.Server) hit.demo = demo; }
	}

	/// <summary>A slow network: a second server on a free port that answers with the server's file at the same path
	/// only once release completes, then completes served.</summary>
	static WebApplication SlowServer(Task release, TaskCompletionSource served)
	{
		// The handler fetches each requested path from this origin.
		string origin = App.Server.Base;
		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
		builder.Logging.ClearProviders();
		// Port 0 lets the system pick a free port; slow.Urls gives the address it got once Start
		// has run.
		builder.WebHost.UseUrls("http://127.0.0.1:0");
		WebApplication slow = builder.Build();
		slow.MapGet("/{**path}", async (HttpContext c) => {
			// The file is fetched in full before the wait, so only release holds the answer back.
			byte[] bytes = await new HttpClient().GetByteArrayAsync(origin + c.Request.Path);
			await release;
			// The content length comes from the fetched bytes, and the response is completed
			// before served is signalled, so a test waiting on served knows the body was sent.
			c.Response.ContentLength = bytes.Length;
			await c.Response.Body.WriteAsync(bytes);
			await c.Response.CompleteAsync();
			// TrySetResult lets later requests finish without throwing once served is already set.
			served.TrySetResult();
		});
		slow.Start();
		return slow;
	}

	[Fact]
	public void TappingAnotherRowWhileATrackLoadsPlaysThatRow()
	{
		var release = new TaskCompletionSource();
		var served = new TaskCompletionSource();
		// Leaving the using block disposes the slow server.
		using (WebApplication slow = SlowServer(release.Task, served))
			WithFirstTrackAt(slow.Urls.First() + "/demos/track507.ogg", app => {
				app.Do("tap TracksScroller/Viewport/Content#1");
				app.Do("tap TracksScroller/Viewport/Content#2");
				app.Until(() => App.Active("MediaPlayer/Bar/Pause"), Net, "second row playing");
				// Released only after row 2 plays, so row 1's late download arrives while row 2 is
				// current and must not replace it.
				release.SetResult();
				Assert.True(served.Task.Wait(10000), "first row's track served");
				// The sleep and the frame give the app time to take in the late answer before the
				// checks.
				System.Threading.Thread.Sleep(200);
				app.Frames(1);
				Assert.Equal("BASEMENT BOUNCE", App.Text("MediaPlayer/Bar/Title"));
				// The clip name shows the audio source still holds row 2's track, track506, not
				// the late track507.
				Assert.Equal("track506", App.Find("MediaPlayer").GetComponent<AudioSource>().clip.name);
			});
	}

	[Fact]
	public void ATrackThatFailsToLoadShowsThePlayerStopped()
	{
		// A path the server has no file for makes the load fail.
		WithFirstTrackAt(App.Server.Base + "/demos/missing.ogg", app => {
			app.Do("tap TracksScroller/Viewport/Content#1");
			app.Until(() => App.Active("MediaPlayer/Bar/Play"), Net, "play button after the failed load");
			// The player is left neither loading nor playing: the play button shows and the
			// loading mark is hidden.
			Assert.False(App.Active("MediaPlayer/Bar/Loading"));
		});
	}

	[Fact]
	public void RecoverPanelAsksForSixLettersAndTakesSeven()
	{
		RemxServer.User u;
		// A fresh address on each run keeps this user apart from others on the shared server.
		lock (App.Server) u = App.Server.AddUser(new RemxServer.User { username = "f" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com", password = "Secret123" });
		var app = new App();
		app.Do("tap Profile");
		app.Do("tap ForgotButton");
		app.Do("type ResetEmail " + u.username);
		// The reset mail appears in what is printed while the tap runs; its code is read from that
		// text below.
		string mail = Printed(_ => {
			app.Do("tap ResetButton");
			app.Until(() => App.Active("ForgotPopup"), what: "reset sent");
		});
		app.Do("tap EnterCodeButton");
		// Group 1 is the digits after "code is"; Escape keeps the address's dots literal in the
		// pattern.
		app.Do("type RecoverCode " + Regex.Match(mail, "E-mail to " + Regex.Escape(u.username) + ": your REMX password reset code is (\\d+)").Groups[1].Value);
		// Five characters fail on length and an all-lower-case password on case; each refusal
		// shows its message before the next try.
		foreach (var (password, message) in new[] { ("Ab1cd", "Password must be at least 6 letters"), ("abcdefg1", "Password must contain uppercase and numbers") })
		{
			app.Do("type RecoverPassword " + password);
			app.Do("tap UpdatePasswordButton");
			Assert.Equal(message, App.Text("RecoverError"));
		}
		// Seven characters with upper case and a digit are taken, as the test's name says.
		app.Do("type RecoverPassword Secr3t!");
		app.Do("tap UpdatePasswordButton");
		app.Until(() => App.Active("LoginPanel"), what: "back to log-in");
		// u is the server's own record, so the new password shows there in place.
		Assert.Equal("Secr3t!", u.password);
		app.Do("type LoginEmail " + u.username);
		app.Do("type LoginPassword Secr3t!");
		app.Do("tap LoginButton");
		app.Until(() => App.Active("ProfilePanel"), what: "logged in with the new password");
	}

	[Fact]
	public void RegisteringShowsTheAchievementAndPostsItUnlocked()
	{
		string email = "f" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
		var app = new App();
		// sofar returns the text printed so far, so the wait below can watch for the achievement
		// line while still inside Printed.
		Printed(sofar => {
			app.Do("tap Profile");
			app.Do("type LoginEmail " + email);
			app.Do("type LoginPassword Abcdefgh1");
			app.Do("tap RegisterButton");
			app.Until(() => App.Active("ProfilePanel"), what: "registered user logged in");
			Assert.Equal(email, Camera.main.GetComponent<UserModel>().currentUser.Username);
			Assert.True(App.Active("UnlockPanel"), "unlock panel shown");
			Assert.Equal("Welcome to REMX", App.Text("UnlockPanel/Title"));
			Assert.Equal("Create your account", App.Text("UnlockPanel/Description"));
			// The achievement must reach the server marked unlocked, not just show in the panel.
			app.Until(() => sofar().Contains("Achievement received: register unlocked"), what: "achievement posted unlocked");
		});
	}
}
