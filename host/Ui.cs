using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RemxHost
{
	/// <summary>Builds scene objects the way the engine's scene files lay them out: named objects with their components.</summary>
	public static class Ui
	{
		/// <summary>A UI object (RectTransform) under parent, active or not.</summary>
		public static GameObject Node(Transform parent, string name, bool active = true)
		{
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			go.SetActive(active);
			return go;
		}

		/// <summary>A plain world object (Transform) under parent.</summary>
		public static GameObject World(Transform parent, string name, Vector3 position, bool active = true)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			go.transform.localPosition = position;
			go.SetActive(active);
			return go;
		}

		public static GameObject Label(Transform parent, string name, string text = "", bool active = true)
		{
			var go = Node(parent, name, active);
			go.AddComponent<Text>().text = text;
			return go;
		}

		public static GameObject Picture(Transform parent, string name, bool active = true)
		{
			var go = Node(parent, name, active);
			go.AddComponent<Image>();
			return go;
		}

		/// <summary>A button whose tap calls method on target with args, as a scene file's persistent call does.</summary>
		public static GameObject Button(Transform parent, string name, UnityEngine.Object target = null, string method = null, params object[] args)
		{
			var go = Node(parent, name);
			go.AddComponent<Image>();
			var button = go.AddComponent<Button>();
			if (target != null) button.onClick.AddPersistentListener(target, method, args);
			return go;
		}

		/// <summary>Adds one more persistent call to a button.</summary>
		public static GameObject Also(GameObject button, UnityEngine.Object target, string method, params object[] args)
		{
			button.GetComponent<Button>().onClick.AddPersistentListener(target, method, args);
			return button;
		}

		public static GameObject Field(Transform parent, string name)
		{
			var go = Node(parent, name);
			go.AddComponent<Image>();
			go.AddComponent<InputField>();
			return go;
		}

		/// <summary>A scroll view with Viewport/Content; content is the object the scripts fill.</summary>
		public static GameObject Scroll(Transform parent, string name, out GameObject content, float width = 375, float height = 500, bool active = true)
		{
			var go = Node(parent, name, active);
			Size(go, width, height);
			var viewport = Node(go.transform, "Viewport");
			Size(viewport, width, height);
			content = Node(viewport.transform, "Content");
			Size(content, width, height);
			var scroll = go.AddComponent<ScrollRect>();
			scroll.content = content.GetComponent<RectTransform>();
			return go;
		}

		public static GameObject Size(GameObject go, float width, float height)
		{
			go.GetComponent<RectTransform>().size = new Vector2(width, height);
			return go;
		}

		public static GameObject At(GameObject go, float x, float y)
		{
			go.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
			return go;
		}
	}
}
