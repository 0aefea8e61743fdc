// Stand-in for the game engine's UnityEngine.EventSystems: pointer event data, the handler interfaces and EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class BaseEventData { }

	public struct RaycastResult
	{
		public Vector3 worldPosition;
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public Vector2 delta;
		public RaycastResult pointerCurrentRaycast;
	}

	/// <summary>
	/// Only five of Unity's trigger types exist here, and their numeric values differ from Unity's,
	/// where PointerEnter and PointerExit come first.
	/// </summary>
	public enum EventTriggerType { PointerDown, PointerUp, Drag, BeginDrag, EndDrag }

	/// <summary>Event triggers as a scene file wires them: a list of entries, each an event type and its callback.</summary>
	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IEndDragHandler, IBeginDragHandler
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }
		public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }
		public List<Entry> triggers = new List<Entry>();

		void Fire(EventTriggerType type, BaseEventData data)
		{
			foreach (Entry e in triggers) if (e.eventID == type) e.callback.Invoke(data);
		}

		public void OnPointerDown(PointerEventData eventData) { Fire(EventTriggerType.PointerDown, eventData); }
		public void OnPointerUp(PointerEventData eventData) { Fire(EventTriggerType.PointerUp, eventData); }
		public void OnBeginDrag(PointerEventData eventData) { Fire(EventTriggerType.BeginDrag, eventData); }
		public void OnDrag(PointerEventData eventData) { Fire(EventTriggerType.Drag, eventData); }
		public void OnEndDrag(PointerEventData eventData) { Fire(EventTriggerType.EndDrag, eventData); }
	}
}
