using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using RemxHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The app as a person starts it: the host's scenes and input, against the server stand-in started once in
/// this process on a free loopback port, with a fresh data folder; frames turn with a fixed step.</summary>
public class App
{
	public const float Step = 0.05f;
	static WebApplication server;
	public readonly string DataDir;

	public static RemxServer.Store Server
	{
		get
		{
			if (server == null) server = RemxServer.ServerApp.Start(0);
			return RemxServer.ServerApp.StoreOf(server);
		}
	}

	public App(string dataDir = null)
	{
		DataDir = dataDir ?? Directory.CreateTempSubdirectory("remx-test").FullName;
		// A new start of the app: the billing store that an earlier start initialised (a static) is gone.
		typeof(IAPManagerScript).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		HostApp.Start(Server.Base, DataDir);
		Frames(0.2f);
	}

	/// <summary>Turns frames for the given app time; a little real time passes too, for the server and downloads.</summary>
	public void Frames(float seconds)
	{
		for (float t = 0; t < seconds; t += Step)
		{
			HostApp.Frame(Step);
			Thread.Sleep(1);
		}
	}

	/// <summary>Turns frames until the condition holds; fails after the given app time.</summary>
	public void Until(Func<bool> condition, float seconds = 30f, string what = "condition")
	{
		for (float t = 0; t < seconds; t += Step)
		{
			if (condition()) return;
			HostApp.Frame(Step);
			Thread.Sleep(2);
		}
		Assert.True(condition(), what + " did not hold within " + seconds + " s");
	}

	/// <summary>One console line, then a frame; a failure message from the host fails the test.</summary>
	public void Do(string line)
	{
		string output = HostApp.Run(line);
		Assert.True(output.Length == 0 || line.StartsWith("show"), output);
		Frames(Step);
	}

	/// <summary>App time allowed for what waits on the server (a frame lets only a little real time pass).</summary>
	public const float Net = 120;

	/// <summary>A start as far as Home showing (the migrations done).</summary>
	public static App Start(string dir = null)
	{
		var app = new App(dir);
		app.Until(() => Active("HomePanel"), Net, "Home");
		return app;
	}

	/// <summary>A new user past the legal screen and the first-time panel, charts and packs loaded.</summary>
	public static App NewUser()
	{
		App app = Start();
		app.Do("tap LegalScreen/Accept");
		app.Do("tap FirstTimePanel/Skip");
		app.Until(() => Rows("TracksScroller") == 3 && DataService.GetConnection().Table<Pack>().Count() > 1, Net, "charts and packs loaded");
		return app;
	}

	/// <summary>Logs in an account made on the server (as the Profile tab's log-in does).</summary>
	public static RemxServer.User LogIn(App app, params int[] packs)
	{
		var user = new RemxServer.User { username = "hub" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com", password = "Secret123", djay_name = "DJ Hub" };
		lock (Server) { Server.AddUser(user); user.Packs.AddRange(packs); }
		UserModel users = Camera.main.GetComponent<UserModel>();
		users.Login(user.username, user.password, null);
		app.Until(() => users.IsLoggedIn() && users.currentUser.Username == user.username, Net, "log in");
		return user;
	}

	/// <summary>Reads the server's state under the lock its API handlers hold.</summary>
	public static T OnServer<T>(Func<RemxServer.Store, T> read) { lock (Server) return read(Server); }

	/// <summary>What is printed while the action runs, by the app or by the server (its e-mails, tickets and achievements
	/// received); the action is handed a reader of what is printed so far.</summary>
	public static string Printed(Action<Func<string>> action)
	{
		TextWriter before = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		TextWriter synced = Console.Out;
		try { action(() => { lock (synced) return output.ToString(); }); } finally { Console.SetOut(before); }
		return output.ToString();
	}

	public static GameObject Row(string list, int n) { return HostApp.Find(list + "/Viewport/Content#" + n); }
	public static int Rows(string list) { return Find(list + "/Viewport/Content").transform.childCount; }
	public static string RowText(string list, int n, string child) { return Row(list, n).transform.Find(child).GetComponent<Text>().text; }

	public static GameObject Find(string path) { return GameObject.Find(path); }
	public static bool Active(string path) { return GameObject.Find(path) != null; }
	public static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }
}
