// Stand-in for the game engine's UI: RectTransform, Canvas and UnityEngine.UI's Graphic, Image, RawImage, Text, Button,
// InputField, ScrollRect, Slider, LayoutElement and VerticalLayoutGroup. Nothing is drawn; sizes come from what the host sets.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		/// <summary>The local position's x and y (anchors at the parent's centre).</summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta;
		public Vector2 offsetMin, offsetMax;
		/// <summary>The laid-out size: set by the host, or by SetSizeWithCurrentAnchors.</summary>
		public Vector2 size;

		public Rect rect { get { return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y); } }

		public void SetSizeWithCurrentAnchors(Axis axis, float value)
		{
			if (axis == Axis.Horizontal) { size.x = value; sizeDelta.x = value; }
			else { size.y = value; sizeDelta.y = value; }
		}
	}

	public sealed class Canvas : Behaviour
	{
		/// <summary>Runs the layout groups, as a canvas update does.</summary>
		public static void ForceUpdateCanvases()
		{
			foreach (UI.VerticalLayoutGroup group in Engine.AllComponents().OfType<UI.VerticalLayoutGroup>()) group.Layout();
		}
	}

	public class Sprite : Object { }

	public class Material : Object
	{
		public Color color = Color.white;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		protected virtual void Awake() { }
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { color.a = alpha; }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0, 0, 1, 1);
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		/// <summary>A tap as the event system delivers it: only an active, enabled, interactable button reacts.</summary>
		public bool Tap()
		{
			if (!isActiveAndEnabled || !interactable) return false;
			onClick.Invoke();
			return true;
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		string value = "";

		public string text
		{
			get { return value; }
			set
			{
				string v = value ?? "";
				if (v == this.value) return;
				this.value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		public RectTransform content;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		float normalized = 1f;

		public float verticalNormalizedPosition
		{
			get { return normalized; }
			set { normalized = Mathf.Clamp01(value); onValueChanged.Invoke(new Vector2(0, normalized)); }
		}
	}

	public class Slider : Selectable
	{
		public float minValue, maxValue = 1f;
		float current;
		public float value { get { return current; } set { current = Mathf.Clamp(value, minValue, maxValue); } }
	}

	public class LayoutElement : MonoBehaviour
	{
		public float preferredHeight = -1;
	}

	/// <summary>Stacks the active children top down by their preferred (else laid-out) heights.</summary>
	public class VerticalLayoutGroup : MonoBehaviour
	{
		internal void Layout()
		{
			float y = 0;
			foreach (Transform child in transform)
			{
				if (!child.gameObject.activeSelf || !(child is RectTransform rect)) continue;
				rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -y);
				LayoutElement element = child.GetComponent<LayoutElement>();
				y += (element != null && element.preferredHeight >= 0 ? element.preferredHeight : rect.size.y);
			}
		}
	}
}
