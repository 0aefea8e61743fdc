/*
 * Runs the host from a console. It takes the API address and data folder from environment
 * variables, which flags override, and starts the app. It then runs frames about every 16 ms while
 * a background thread queues console lines, handling at most one line per frame until quit or the
 * end of input.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace RemxHost
{
	/// <summary>The start: `dotnet run --project host -- [--api URL] [--data DIR]`, then console lines between frames until quit.</summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string api = Environment.GetEnvironmentVariable("REMX_API") ?? HostApp.DefaultApi;
			string data = Environment.GetEnvironmentVariable("REMX_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".remx");
			// Flags are read in pairs: a last flag with no value is ignored, and an unknown flag
			// is skipped together with its value.
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--api") api = args[i + 1];
				else if (args[i] == "--data") data = args[i + 1];
			}
			HostApp.Start(api, data);
			Console.WriteLine("REMX on " + HostApp.Api + ", data in " + Application.persistentDataPath + ". Type commands; quit ends.");

			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.Add("quit");
			}) { IsBackground = true }.Start();

			var clock = Stopwatch.StartNew();
			double last = 0, waitUntil = 0;
			while (!Application.isQuitting)
			{
				double now = clock.Elapsed.TotalSeconds;
				// Frame time is capped at 0.1 s, so after a 2 s stall the frame still gets 0.1.
				HostApp.Frame((float)Math.Min(now - last, 0.1));
				last = now;
				while (now >= waitUntil && lines.TryTake(out string line))
				{
					string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (words.Length > 0 && words[0] == "quit") return 0;
					// `wait 1.5` holds back further lines for 1.5 s while frames go on; a value
					// that is not a number throws.
					if (words.Length > 1 && words[0] == "wait") { waitUntil = now + double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture); break; }
					string output = HostApp.Run(line);
					if (output.Length > 0) Console.WriteLine(output);
					break;
				}
				Thread.Sleep(16);
			}
			return 0;
		}
	}
}
