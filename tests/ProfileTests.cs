/*
 * The tests add users straight to the shared server, log in through the Profile tab and check the
 * profile's tracks, packs, settings and log-out against server records and local state. The later
 * tests aim the download queue and the HTTP client at small HttpListener servers made by Listen,
 * whose answer callbacks count requests, hold them open or record headers, so that attempts,
 * concurrency, token refresh and authorisation headers can be checked. Changes to App.Server are
 * made under a lock on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The Profile tab's jobs, then the download and client rules they rest on. A successful registration and the
/// recover panel are tried in FaultTests.</summary>
public class ProfileTests
{
	/// <summary>
	/// Adds a user with a unique address, password Secret123 and the given DJ name, and saves one
	/// 12-second track per title, all under the server lock.
	/// </summary>
	static RemxServer.User NewUser(string dj = "", params string[] tracks)
	{
		lock (App.Server)
		{
			var u = App.Server.AddUser(new RemxServer.User { username = "p" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com", password = "Secret123", djay_name = dj });
			foreach (string title in tracks) App.Server.SaveTrack(u, new RemxServer.Track { title = title, length = 12 });
			return u;
		}
	}

	/// <summary>
	/// Expects the log-in panel to be showing; returns once ProfilePanel is up.
	/// </summary>
	static void LogIn(App app, RemxServer.User u)
	{
		app.Do("type LoginEmail " + u.username);
		app.Do("type LoginPassword " + u.password);
		app.Do("tap LoginButton");
		app.Until(() => App.Active("ProfilePanel"), what: "profile shown");
	}

	static App Profile(RemxServer.User u)
	{
		var app = new App();
		app.Do("tap Profile");
		LogIn(app, u);
		return app;
	}

	[Fact]
	public void RegisterShowsEachMessage()
	{
		// taken is already registered, so the last try passes the panel's checks and is refused by
		// the server.
		string taken = NewUser().username, email = "new" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
		var app = new App();
		app.Do("tap Profile");
		// Each case fails a check in the panel before anything is sent, so its message shows at
		// once.
		foreach (var (mail, password, message) in new[] {
			("", "", "Sorry, all fields are required"),
			("someone", "Abcdefgh1", "Please enter a valid email address"),
			(email, "Ab1", "Password must be at least 6 letters"),
			(email, "abcdefgh1", "Password must contain uppercase and numbers") })
		{
			app.Do("type LoginEmail " + mail);
			app.Do("type LoginPassword " + password);
			app.Do("tap RegisterButton");
			Assert.Equal(message, App.Text("LoginError"));
		}

		app.Do("type LoginEmail " + taken);
		app.Do("type LoginPassword Abcdefgh1");
		app.Do("tap RegisterButton");
		// Real time passes for the server's answer, before the 5 s notice.
		app.Until(() => { Thread.Sleep(10); return App.Active("LoginError"); }, 4.5f, "the refused registration reported");
		// The server's refusal shows this message first, with the loading panel already hidden;
		// five seconds later the panel shows a second one.
		Assert.Equal("Sorry, your email or password was invalid", App.Text("LoginError"));
		Assert.False(Camera.main.GetComponent<HubController>().loadingPanel.activeSelf);
		app.Frames(5f);
		Assert.Equal("Sorry, there was an error with your details", App.Text("LoginError"));
	}

	[Fact]
	public void LogInWithPasswordThenWithFacebook()
	{
		var u = NewUser("", "Night Drive");
		var app = new App();
		app.Do("tap Profile");
		app.Do("tap LoginButton");
		// With empty fields, log-in does nothing: no error and no loading panel.
		Assert.False(App.Active("LoginError") || Camera.main.GetComponent<HubController>().loadingPanel.activeSelf);
		app.Do("type LoginEmail " + u.username);
		app.Do("type LoginPassword Wrong1234");
		app.Do("tap LoginButton");
		app.Until(() => App.Active("LoginError"));
		Assert.Equal("Sorry, your email or password was incorrect", App.Text("LoginError"));
		// A wrong password also empties the password field.
		Assert.Equal("", App.Find("LoginPassword").GetComponent<InputField>().text);

		LogIn(app, u);
		app.Until(() => App.Active("TrackCell(Clone)/DetailsPanel/Title"), what: "my tracks loaded");
		// Track titles show upper-cased in the profile.
		Assert.Equal("NIGHT DRIVE", App.Text("TrackCell(Clone)/DetailsPanel/Title"));

		app.Do("tap SettingsButton");
		app.Do("tap LogoutButton");
		app.Do("tap FacebookButton");
		app.Until(() => App.Active("ProfilePanel"), what: "Facebook log-in");
		Assert.Equal("1001@facebook.example", Camera.main.GetComponent<UserModel>().currentUser.Username);
	}

	[Fact]
	public void ResetLinkFillsTheRecoverCode()
	{
		// A fresh data folder, with a reset token left in PlayerPrefs; the start fills the recover
		// code from it and removes the key, so it is used once.
		Application.persistentDataPath = Directory.CreateTempSubdirectory("remx-test").FullName;
		PlayerPrefs.SetString("forgot.token", "123456");
		new App(Application.persistentDataPath);
		Assert.Equal("123456", App.Find("RecoverPanel/RecoverCode").GetComponent<InputField>().text);
		Assert.False(PlayerPrefs.HasKey("forgot.token"));
	}

	[Fact]
	public void ProfileNameTracksPacksPullAndLogout()
	{
		var app = Profile(NewUser());
		// A user with no tracks sees the no-tracks button; log-out then removes CurrentUser.
		app.Until(() => App.Active("NoTracksButton"), what: "no-tracks button");
		app.Do("tap SettingsButton");
		app.Do("tap LogoutButton");
		Assert.True(App.Active("LoginPanel"));
		Assert.False(PlayerPrefs.HasKey("CurrentUser"));

		var u = NewUser("DJ Pixel", "First Light");
		lock (App.Server) u.Packs.Add(2);
		LogIn(app, u);
		Assert.Equal("DJ Pixel", App.Text("ProfilePanel/DjName"));
		app.Until(() => App.Rows("TracksScroller") == 1, what: "my tracks");
		lock (App.Server) App.Server.SaveTrack(u, new RemxServer.Track { title = "Second Wind", length = 10 });
		// Game time passes before each pull, here and below, and the pull must then bring the new
		// data.
		app.Frames(5.5f);
		app.Do("pull TracksScroller");
		app.Until(() => App.Rows("TracksScroller") == 2, what: "tracks reloaded");

		app.Do("tap PacksTab");
		app.Until(() => App.Active("PacksScroller"));
		// Owning pack 2 gives two rows and owning packs 2 and 3 gives three, so the list has one
		// row more than the packs owned.
		app.Until(() => App.Rows("PacksScroller") == 2, what: "my packs");
		lock (App.Server) u.Packs.Add(3);
		app.Frames(5.5f);
		app.Do("pull PacksScroller");
		app.Until(() => App.Rows("PacksScroller") == 3, what: "packs reloaded");
	}

	[Fact]
	public void DownloadAndDeleteAPurchasedPack()
	{
		var u = NewUser();
		lock (App.Server) u.Packs.Add(4);
		var app = Profile(u);
		app.Do("tap PacksTab");
		app.Until(() => App.Active("DownloadButton"), what: "download offered");
		app.Do("tap DownloadButton");
		// Downloading pack 4's loops may take up to 120 s; the action sheet shows when it is done.
		app.Until(() => App.Active("MyPackCell(Clone)/ActionSheet"), 120f, "download finished");
		Pack pack = Camera.main.GetComponent<PackModel>().GetPack(4);
		string folder = Path.Combine(Application.persistentDataPath, "packs", "4");
		// Finds the cell by id rather than by position and checks that its progress reads 100%.
		Assert.Equal("100%", App.Find("PacksScroller/Viewport/Content").transform.Cast<Transform>().Select(t => t.GetComponent<MyPackCell>()).First(c => c.id == 4).ProgressText.GetComponent<Text>().text);
		// Six files in packs/4, and the model counts six loops downloaded.
		Assert.Equal(6, Directory.GetFiles(folder).Length);
		Assert.Equal(6, Camera.main.GetComponent<PackModel>().GetDownloadedLoopsInPack(pack).Count());

		// Deleting empties the folder but keeps it, and the download is offered again.
		app.Do("tap MyPackCell(Clone)/ActionSheet/DeleteButton");
		app.Until(() => App.Active("DownloadButton"), what: "download offered again");
		Assert.Empty(Directory.GetFiles(folder));
	}

	[Fact]
	public void TrackActionSheetDeleteAndEdit()
	{
		var u = NewUser("", "Drop Me", "Keep Me");
		var app = Profile(u);
		app.Until(() => App.Rows("TracksScroller") == 2, what: "my tracks");
		app.Frames(1f);
		Assert.Equal("DROP ME", App.Text("TrackCell(Clone)/DetailsPanel/Title"));
		RectTransform sheet = App.Find("TrackCell(Clone)/ActionSheet").GetComponent<RectTransform>();
		// ActionButton toggles the sheet: open at x 0 and closed at x 144, each after 0.2 s.
		app.Do("tap TrackCell(Clone)/DetailsPanel/ActionButton");
		app.Frames(0.2f);
		Assert.Equal(0f, sheet.anchoredPosition.x);
		app.Do("tap TrackCell(Clone)/DetailsPanel/ActionButton");
		app.Frames(0.2f);
		Assert.Equal(144f, sheet.anchoredPosition.x);

		int dropped = App.OnServer(s => s.Tracks.First(t => t.title == "Drop Me").id);
		app.Do("tap TrackCell(Clone)/ActionSheet/DeleteButton");
		// Delete removes the track on the server and from the local TrackModel, leaving one row.
		app.Until(() => !App.OnServer(s => s.Tracks.Any(t => t.id == dropped)), what: "deleted on the server");
		Assert.False(Camera.main.GetComponent<TrackModel>().TrackExists(dropped));
		Assert.Equal(1, App.Rows("TracksScroller"));

		// Edit on the remaining track stores its local id under EditTrack and opens Create.
		app.Do("tap TrackCell(Clone)/ActionSheet/EditButton");
		app.Until(() => SceneManager.GetActiveScene().name == "REMX_Create", what: "create opened");
		int edit = PlayerPrefs.GetInt("EditTrack");
		Assert.Equal("Keep Me", DataService.GetConnection().Table<Track>().ToList().First(t => t.LocalId == edit).Title);
	}

	[Fact]
	public void SettingsRefuseThenSaveAndClose()
	{
		var u = NewUser("DJ Old");
		var app = Profile(u);
		app.Do("tap SettingsButton");
		Assert.Equal("DJ Old", App.Find("SettingsDjName").GetComponent<InputField>().text);
		Assert.Equal(u.username, App.Find("SettingsEmail").GetComponent<InputField>().text);
		// Each case must show its own error view: empty name, empty email, a name with a rude
		// word, a short password, and a password with no upper case or digit.
		foreach (var (name, email, password, error) in new[] {
			("", u.username, "", "DjNameError"),
			("DJ New", "", "", "EmailError"),
			("damn DJ", u.username, "", "DjNameError"),
			("DJ New", u.username, "Ab1", "PasswordError"),
			("DJ New", u.username, "abcdefgh", "PasswordError") })
		{
			app.Do("type SettingsDjName " + name);
			app.Do("type SettingsEmail " + email);
			app.Do("type SettingsPassword " + password);
			app.Do("tap UpdateButton");
			Assert.True(App.Active(error), error + " for " + name + "/" + email + "/" + password);
		}
		// The name and email typed for the last case stay, so a valid password now saves DJ New
		// and Newpass12 on the server record.
		app.Do("type SettingsPassword Newpass12");
		app.Do("tap UpdateButton");
		app.Until(() => u.djay_name == "DJ New" && u.password == "Newpass12", what: "saved on the server");
		app.Until(() => App.Text("ProfilePanel/DjName") == "DJ New", what: "name shown");
		app.Do("tap CloseButton");
		app.Frames(0.3f);
		Assert.False(App.Active("SettingsPanel"));
	}

	[Fact]
	public void ExpiredTokenIsRefreshedAndAFailedRefreshDropsCredentials()
	{
		var u = NewUser("", "One");
		var app = Profile(u);
		app.Until(() => App.Rows("TracksScroller") == 1, what: "my tracks");
		lock (App.Server)
		{
			// Only the access tokens are removed and the refresh tokens stay, so the next pull has
			// to refresh and retry; ToList copies the keys first so the dictionary can change
			// during the loop.
			foreach (string token in App.Server.Tokens.Where(t => t.Value == u.id).Select(t => t.Key).ToList()) App.Server.Tokens.Remove(token);
			App.Server.SaveTrack(u, new RemxServer.Track { title = "Two", length = 10 });
		}
		app.Frames(5.5f);
		app.Do("pull TracksScroller");
		app.Until(() => App.Rows("TracksScroller") == 2, what: "tracks reloaded with a refreshed token");
		Assert.True(App.OnServer(s => s.Tokens.ContainsValue(u.id)), "a new token issued");

		lock (App.Server)
		{
			// With both kinds gone the refresh fails, and the client drops its stored credentials,
			// PlayerPrefs key included.
			foreach (var d in new[] { App.Server.Tokens, App.Server.Refresh })
				foreach (string token in d.Where(t => t.Value == u.id).Select(t => t.Key).ToList()) d.Remove(token);
		}
		app.Frames(5.5f);
		app.Do("pull TracksScroller");
		app.Until(() => !Client.HasCredentials(), what: "credentials dropped");
		Assert.False(PlayerPrefs.HasKey("credentials"));
	}

	/// <summary>A loopback server answering every request with answer(request), each on its own thread: status and body.</summary>
	internal static string Listen(Func<HttpListenerRequest, (int, string)> answer)
	{
		// A TcpListener on port 0 finds a free port, which is released again and handed to
		// HttpListener.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var http = new HttpListener();
		http.Prefixes.Add(address + "/");
		http.Start();
		// The accept loop runs for the rest of the test process; each request is answered on a
		// long-running task, so answer may block without stopping new requests.
		Task.Run(async () => {
			while (true)
			{
				HttpListenerContext c = await http.GetContextAsync();
				Task.Factory.StartNew(() => {
					var (status, body) = answer(c.Request);
					byte[] bytes = Encoding.UTF8.GetBytes(body);
					c.Response.StatusCode = status;
					c.Response.ContentLength64 = bytes.Length;
					c.Response.OutputStream.Write(bytes);
					c.Response.Close();
				}, TaskCreationOptions.LongRunning);
			}
		});
		return address;
	}

	[Fact]
	public void DownloadIsDroppedAfterFourFailedAttempts()
	{
		int requests = 0, callbacks = 0;
		// Every request gets a 404.
		string address = Listen(r => { Interlocked.Increment(ref requests); return (404, "missing"); });
		var app = new App();
		string path = Path.Combine(app.DataDir, "missing.ogg");
		DownloadManager.QueueFile(address + "/missing.ogg", path, () => callbacks++);
		// Four attempts are allowed 120 s; two more seconds then show no fifth request, no
		// callback and no file.
		app.Until(() => requests == 4, 120f, "four attempts");
		app.Frames(2f);
		Assert.Equal(4, requests);
		Assert.Equal(0, callbacks);
		Assert.False(File.Exists(path));
	}

	[Fact]
	public void DownloadQueuedTwiceRunsOnceWithTheFirstCallback()
	{
		int requests = 0, first = 0, second = 0;
		string address = Listen(r => { Interlocked.Increment(ref requests); return (200, "loop data"); });
		var app = new App();
		string path = Path.Combine(app.DataDir, "loop.ogg");
		// The same URL and path queued twice: one request, and only the first callback runs.
		DownloadManager.QueueFile(address + "/loop.ogg", path, () => first++);
		DownloadManager.QueueFile(address + "/loop.ogg", path, () => second++);
		app.Until(() => first == 1, what: "download finished");
		app.Frames(1f);
		Assert.Equal((1, 1, 0), (requests, first, second));
		Assert.Equal("loop data", File.ReadAllText(path));
	}

	[Fact]
	public void DownloadsRunAtMostTenAtATime()
	{
		int open = 0, most = 0, done = 0;
		var release = new ManualResetEventSlim();
		// Each request counts itself open, records the highest count seen and blocks until
		// release.
		string address = Listen(r => {
			int now = Interlocked.Increment(ref open);
			lock (release) most = Math.Max(most, now);
			release.Wait(20000);
			Interlocked.Decrement(ref open);
			return (200, "loop data");
		});
		var app = new App();
		// Twelve are queued; once ten are open, or after 5 s, and 300 ms more, release lets all
		// finish, and the peak must be exactly ten.
		for (int i = 0; i < 12; i++) DownloadManager.QueueFile(address + "/" + i + ".ogg", Path.Combine(app.DataDir, i + ".ogg"), () => done++);
		app.Frames(1f);
		SpinWait.SpinUntil(() => open >= 10, 5000);
		Thread.Sleep(300);
		release.Set();
		app.Until(() => done == 12, what: "every download");
		Assert.Equal(10, most);
	}

	[Fact]
	public void ClientRefreshesOnceWhenTheRepeatedCallIsRefusedToo()
	{
		int calls = 0, refreshes = 0;
		bool? answered = null;
		// The token path hands out new tokens; any other path answers 403.
		string address = Listen(r => {
			if (r.Url.AbsolutePath == "/security/token")
			{
				Interlocked.Increment(ref refreshes);
				return (200, "{\"access_token\":\"a2\",\"refresh_token\":\"r2\"}");
			}
			Interlocked.Increment(ref calls);
			return (403, "{}");
		});
		var app = new App();
		// BASE_URL is pointed at the local server only after the app has started.
		Client.BASE_URL = address;
		Client.SetCredentials("{\"access_token\":\"a1\",\"refresh_token\":\"r1\"}");
		Client.Get("/tracks", (data, ok) => answered = ok);
		app.Until(() => answered != null, 30, "the answer");
		Thread.Sleep(300);
		// 403, one refresh, a retry, 403 again: the call ends false after two calls and one
		// refresh, with no second refresh.
		Assert.Equal((false, 2, 1), (answered.Value, calls, refreshes));
	}

	[Fact]
	public void ClientSendsBasicWithoutATokenAndBearerWithOne()
	{
		string seen = null;
		string address = Listen(r => { seen = r.Headers["Authorization"]; return (200, "{}"); });
		new App();
		Client.BASE_URL = address;
		Client.ClearCredentials();
		Client.Get("/account");
		SpinWait.SpinUntil(() => seen != null, 5000);
		// Without a token the client sends Basic with the base64 of its id and secret pair; with
		// one, it sends Bearer and the access token.
		Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("YOUR_CLIENT_ID:YOUR_CLIENT_SECRET")), seen);
		seen = null;
		Client.SetCredentials("{\"access_token\":\"abc123\",\"refresh_token\":\"r1\"}");
		Client.Get("/account");
		SpinWait.SpinUntil(() => seen != null, 5000);
		Assert.Equal("Bearer abc123", seen);
	}
}
