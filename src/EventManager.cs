/*
 * Routes named, argument-less events between components. Listeners register against a string key,
 * each key owns one UnityEvent created on its first subscription, and TriggerEvent invokes every
 * listener for that key. The instance property finds the manager in the scene on first use,
 * creates its dictionary and keeps its GameObject across scene loads.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.UI;

public class EventManager : MonoBehaviour {

	private Dictionary <string, UnityEvent> eventDictionary;

	private static EventManager eventManager;

	public static EventManager instance {
		get {
			if (!eventManager) {
				eventManager = FindObjectOfType(typeof(EventManager)) as EventManager;

				if (!eventManager) {
					Debug.LogError ("There needs to be one active EventManger script on a GameObject in your scene.");
				} else {
					eventManager.Init();
					DontDestroyOnLoad(eventManager.gameObject);
				}
			}

			return eventManager;
		}
	}


	void Init () {
		if (eventDictionary == null) {
			eventDictionary = new Dictionary<string, UnityEvent>();
		}
	}

	/// <summary>
	/// Goes through instance, so the first subscriber triggers the scene lookup. Repeated
	/// subscriptions to one name share a single UnityEvent.
	/// </summary>
	public static void StartListening (string eventName, UnityAction listener) {
		if (instance == null) {
			return; 
		}

		UnityEvent thisEvent = null;
		if (instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
			thisEvent.AddListener(listener);
		} else {
			thisEvent = new UnityEvent ();
			thisEvent.AddListener(listener);
			instance.eventDictionary.Add(eventName, thisEvent);
		}
	}

	public static void StopListening (string eventName, UnityAction listener) {
		// Checks the cached field rather than instance, so if nothing has subscribed yet, no
		// lookup happens and the call simply returns.
		if (eventManager == null) {
			return; 
		}

		UnityEvent thisEvent = null;
		if (instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
			thisEvent.RemoveListener(listener);
		}
	}

	public static void TriggerEvent (string eventName) {
		if (eventManager == null) {
			return; 
		}

		UnityEvent thisEvent = null;
		// Names with no listeners are ignored.
		if (instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
			thisEvent.Invoke();
		}
	}

	public static void TriggerEvent(string eventName, Loop loop) {
		if (eventManager == null) {
			return; 
		}

		UnityEvent thisEvent = null;
		if (instance.eventDictionary.TryGetValue(eventName, out thisEvent)) {
			thisEvent.Invoke();
		}
	}
}
