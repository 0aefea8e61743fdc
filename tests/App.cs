using System;
using System.IO;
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

	public static GameObject Find(string path) { return GameObject.Find(path); }
	public static bool Active(string path) { return GameObject.Find(path) != null; }
	public static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }
}
