/*
 * Runs the app headless for a console or tests. Start resets the engine, points the network
 * classes at the chosen server, sets the data paths and portrait screen, registers both scenes and
 * opens the hub. Run turns one console line into UI actions and reaches objects through Find.
 * Press, drag and release share static pointer state, so a drag or release acts on whatever the
 * last press hit until a release clears it. Show prints an indented tree of active objects with
 * their texts and control states.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RemxHost
{
	/// <summary>The engine's part: settings and paths, the scenes and prefabs, frames, and a person's input as console lines.
	/// The start program and the tests both run the app through it.</summary>
	public static class HostApp
	{
		public const string DefaultApi = "http://127.0.0.1:5080";
		/// <summary>The server the app talks to (the --api option).</summary>
		public static string Api = DefaultApi;
		static PointerEventData pointer;
		static GameObject pressed;
		static bool dragged;

		/// <summary>A fresh engine with the settings, the Application paths, the two scenes and the prefabs; REMX_Hub loads on the first frame.</summary>
		public static void Start(string api, string dataDir)
		{
			Engine.Reset();
			DigitalRuby.Tween.TweenFactory.Clear();
			// Trailing slashes are dropped before the base URL reaches the client and loop
			// downloads. The hub's help-desk address appends /api/v2 to Api, so Api must be set
			// before LoadScene builds the hub.
			Api = api.TrimEnd('/');
			Client.BASE_URL = Api;
			Loop.downloadBaseURL = Api;
			Application.persistentDataPath = Directory.CreateDirectory(dataDir).FullName;
			Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
			Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
			Portrait(true);
			Engine.RegisterScene("REMX_Hub", HubScene.Build);
			Engine.RegisterScene("REMX_Create", CreateScene.Build);
			Engine.Build(Prefabs.Register);
			Engine.LoadScene("REMX_Hub");
		}

		static void Portrait(bool portrait)
		{
			Input.deviceOrientation = portrait ? DeviceOrientation.Portrait : DeviceOrientation.LandscapeLeft;
			Screen.width = portrait ? 750 : 1334;
			Screen.height = portrait ? 1334 : 750;
		}

		public static void Frame(float deltaTime) { Engine.Frame(deltaTime); }

		/// <summary>Runs one console line; returns what it prints. `wait` and `quit` are the caller's (they turn frames or stop).</summary>
		public static string Run(string line)
		{
			// Words are split on spaces with empty ones dropped, so runs of spaces act as one; arg
			// is only the second word.
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return "";
			string arg = words.Length > 1 ? words[1] : null;
			switch (words[0])
			{
				case "tap":
					// Tap takes the rest of the line as the path, so names with spaces work. It
					// climbs to the nearest Button at or above the found object, so tapping a
					// button's label works.
					arg = string.Join(' ', words.Skip(1));
					Button button = Find(arg)?.GetComponentInParent<Button>();
					if (button == null) return "no button at " + arg;
					return button.Tap() ? "" : arg + " is not active or not interactable";
				case "type":
					InputField field = Find(arg)?.GetComponent<InputField>();
					if (field == null) return "no input field at " + arg;
					// The text is everything after the field name, with inner spaces kept; with no
					// text, the field is set to empty.
					string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
					field.text = parts.Length > 2 ? parts[2] : "";
					return "";
				case "back":
					Input.PressEscape();
					return "";
				case "tilt":
					// Only the word landscape switches; any other word, or none, goes back to
					// portrait.
					Portrait(arg != "landscape");
					return "";
				case "press":
				case "drag":
				case "release":
					// The last two words count as coordinates only when both parse and at least
					// one path word precedes them. "press Timeline 300 400" gives path Timeline at
					// (300, 400), but "drag 300 400" has no path word and keeps both numbers in
					// the path.
					int numbers = words.Length > 3 && words.TakeLast(2).All(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) ? 2 : 0;
					return Pointer(words[0], string.Join(' ', words.Skip(1).Take(words.Length - 1 - numbers)), words.Skip(words.Length - numbers).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray());
				case "pull":
					ScrollRect scroll = Find(arg)?.GetComponent<ScrollRect>();
					if (scroll == null) return "no scroll view at " + arg;
					// Simulates a pull-to-refresh: the handlers see the content pulled to y -60,
					// then the button released and a second change, before the old position is put
					// back. In the hub these listeners are ScrollRectScrolled and
					// PacksScrollRectScrolled.
					Vector2 before = scroll.content.anchoredPosition;
					scroll.content.anchoredPosition = new Vector2(before.x, -60f);
					scroll.onValueChanged.Invoke(new Vector2(0, 1));
					Input.ReleaseButton(Input.mousePosition);
					scroll.onValueChanged.Invoke(new Vector2(0, 1));
					scroll.content.anchoredPosition = before;
					return "";
				case "pause":
				case "resume":
					Engine.SendToAll("OnApplicationPause", words[0] == "pause");
					return "";
				case "show":
					return Show(arg);
				default:
					return "unknown command: " + words[0];
			}
		}

		/// <summary>An active object by name or path; PATH#N is the N-th active child of PATH (rows of the same name); else one
		/// showing that text (the name a person sees on a cell), "NAME#2" the second such.</summary>
		public static GameObject Find(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			GameObject found = GameObject.Find(path);
			if (found != null) return found;
			// With no # or a non-number after it, the whole path is the name and n is 1.
			int hash = path.LastIndexOf('#'), n;
			if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out n)) { hash = path.Length; n = 1; }
			string name = path.Substring(0, hash);
			// A name with a slash picks the n-th child of that object, counting from 1 and only
			// children active themselves; #0 finds nothing.
			if (name.Contains('/'))
			{
				GameObject parent = GameObject.Find(name);
				return parent == null ? null : parent.transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf).ElementAtOrDefault(n - 1);
			}
			// Matches come in the depth-first order that Active gives, roots first, so #2 counts
			// the second match from the top.
			return Active(Engine.Roots()).Where(g => g.name == name || g.GetComponent<Text>()?.text == name || g.GetComponent<TextMesh>()?.text == name).Skip(n - 1).FirstOrDefault();
		}

		static IEnumerable<GameObject> Active(IEnumerable<GameObject> objects)
		{
			// Walks depth-first, each object before its children, and skips the whole branch under
			// any object not active in the hierarchy.
			return objects.Where(g => g.activeInHierarchy).SelectMany(g => new[] { g }.Concat(Active(g.transform.Cast<Transform>().Select(t => t.gameObject))));
		}

		static string Pointer(string what, string path, float[] xy)
		{
			GameObject target = what == "press" ? Find(path) : pressed;
			// A press lands on the nearest object at or above the found one that has any
			// event-system handler, so pressing a child label reaches its parent's handlers.
			if (what == "press") target = (target?.GetComponentInParent(typeof(IEventSystemHandler)) as Component)?.gameObject ?? target;
			if (target == null) return "nothing " + (what == "press" ? "at " + path : "pressed");
			Vector2 screen = xy.Length >= 2 ? new Vector2(xy[0], xy[1]) : what == "press" ? ScreenPoint(target) : (Vector2)Input.mousePosition;
			Vector3 world = Camera.main != null ? Camera.main.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0)) : Vector3.zero;
			// Delta is measured from the previous pointer position. A press zeroes it, and release
			// drops the pointer so the next press starts fresh.
			Vector2 delta = pointer == null ? Vector2.zero : screen - pointer.position;
			pointer = pointer ?? new PointerEventData();
			pointer.delta = delta;
			pointer.position = screen;
			pointer.pointerCurrentRaycast = new RaycastResult { worldPosition = world };
			if (what == "press")
			{
				pressed = target;
				dragged = false;
				pointer.delta = Vector2.zero;
				Input.PressButton(screen);
				foreach (var h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(pointer);
			}
			else if (what == "drag")
			{
				Input.mousePosition = screen;
				// Begin-drag goes out only on the first drag after a press, and end-drag goes out
				// on release only if a drag happened.
				if (!dragged) foreach (var h in target.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(pointer);
				dragged = true;
				foreach (var h in target.GetComponents<IDragHandler>()) h.OnDrag(pointer);
			}
			else
			{
				Input.ReleaseButton(screen);
				foreach (var h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(pointer);
				if (dragged) foreach (var h in target.GetComponents<IEndDragHandler>()) h.OnEndDrag(pointer);
				pressed = null;
				pointer = null;
			}
			return "";
		}

		/// <summary>Where an object is on the screen: world objects through the camera, UI objects at the screen's centre.</summary>
		static Vector2 ScreenPoint(GameObject go)
		{
			// In portrait, UI objects give (375, 667).
			if (go.transform is RectTransform || Camera.main == null) return new Vector2(Screen.width / 2f, Screen.height / 2f);
			return Camera.main.WorldToScreenPoint(go.transform.position);
		}

		static string Show(string path)
		{
			var sb = new StringBuilder();
			// Without a path, every active root is printed; an unknown path prints the not-found
			// message.
			IEnumerable<GameObject> roots = path == null
				? Engine.Roots().Where(g => g.activeInHierarchy)
				: new[] { Find(path) }.Where(g => g != null);
			foreach (GameObject go in roots) Show(sb, go, 0);
			return sb.Length == 0 ? "nothing active at " + path : sb.ToString().TrimEnd();
		}

		static void Show(StringBuilder sb, GameObject go, int depth)
		{
			var parts = new List<string> { go.name };
			Text text = go.GetComponent<Text>();
			if (text != null && text.enabled && text.text.Length > 0) parts.Add("\"" + text.text + "\"");
			InputField field = go.GetComponent<InputField>();
			if (field != null) parts.Add("[" + field.text + "]");
			Button button = go.GetComponent<Button>();
			if (button != null) parts.Add(button.interactable ? "(button)" : "(button, disabled)");
			Slider slider = go.GetComponent<Slider>();
			if (slider != null) parts.Add("(" + slider.value.ToString("0.00", CultureInfo.InvariantCulture) + ")");
			TextMesh mesh = go.GetComponent<TextMesh>();
			if (mesh != null && mesh.text.Length > 0) parts.Add("'" + mesh.text + "'");
			sb.Append(new string(' ', depth * 2)).AppendLine(string.Join(" ", parts));
			foreach (Transform child in go.transform)
				if (child.gameObject.activeSelf) Show(sb, child.gameObject, depth + 1);
		}
	}
}
