// Stand-in for the game engine's static services: Time, Input, Screen, Application, Debug, Resources and the enums the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale = 1f;
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; timeScale = 1f; frameCount = 0; }
	}

	public enum KeyCode { None, Escape }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
	public static class SleepTimeout { public const int NeverSleep = -1; }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	/// <summary>Input as the host delivers it: the pointer, its button, the Escape key and the device's tilt.</summary>
	public static class Input
	{
		public static Vector3 mousePosition;
		public static DeviceOrientation deviceOrientation = DeviceOrientation.Portrait;
		static bool buttonUp, escapeUp;

		public static bool GetMouseButtonUp(int button) { return button == 0 && buttonUp; }
		public static bool GetKeyUp(KeyCode key) { return key == KeyCode.Escape && escapeUp; }
		/// <summary>
		/// Always 0, whatever the axis; Unity reads the named input axis.
		/// </summary>
		public static float GetAxis(string axisName) { return 0f; }

		public static void PressButton(Vector3 position) { mousePosition = position; }
		public static void ReleaseButton(Vector3 position) { mousePosition = position; buttonUp = true; }
		public static void PressEscape() { escapeUp = true; }

		internal static void EndFrame() { buttonUp = escapeUp = false; }
		internal static void Reset() { EndFrame(); mousePosition = Vector3.zero; deviceOrientation = DeviceOrientation.Portrait; }
	}

	public static class Screen
	{
		public static int width = 750;
		public static int height = 1334;
		public static bool fullScreen;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
		public static int sleepTimeout;
		public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown;
	}

	public static class Application
	{
		public static string persistentDataPath;
		public static string dataPath;
		public static string streamingAssetsPath;
		public static string version = "1.0.5";
		/// <summary>
		/// Always Android, whatever the host.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate;
		public static bool runInBackground;
		public static bool isQuitting { get; private set; }

		/// <summary>
		/// Prints the URL instead of opening it.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("Open URL: " + url); }
		/// <summary>
		/// Only sets isQuitting and prints; the process keeps running, unlike Unity's Quit, which
		/// closes the player.
		/// </summary>
		public static void Quit() { isQuitting = true; Console.WriteLine("Application quit"); }
		internal static void ClearQuit() { isQuitting = false; }
	}

	public static class Debug
	{
		public static bool quiet;
		public static void Log(object message) { if (!quiet) Console.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	/// <summary>What the host registered under a path: prefab templates and blank sprites.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object[]> assets = new Dictionary<string, Object[]>();

		public static void Register(string path, params Object[] items) { assets[path] = items; }
		internal static void Clear() { assets.Clear(); }

		public static Object Load(string path) { return assets.TryGetValue(path, out Object[] items) ? items[0] : null; }
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
		public static T[] LoadAll<T>(string path) where T : Object
		{
			return assets.TryGetValue(path, out Object[] items) ? items.OfType<T>().ToArray() : new T[0];
		}
		/// <summary>
		/// Unloads nothing and gives an operation that is already done.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.LoadScene(sceneName); }
		public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
	}
}
