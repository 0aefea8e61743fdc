// Stand-in for the UnityMainThreadDispatcher component: actions queued from any thread run in a later frame on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
	static readonly Queue<Action> queue = new Queue<Action>();
	static UnityMainThreadDispatcher instance;

	public static UnityMainThreadDispatcher Instance()
	{
		if (!instance) instance = FindObjectOfType<UnityMainThreadDispatcher>();
		if (!instance) throw new Exception("UnityMainThreadDispatcher could not find the UnityMainThreadDispatcher object.");
		return instance;
	}

	public void Enqueue(Action action) { lock (queue) queue.Enqueue(action); }

	public void Update()
	{
		lock (queue)
		{
			while (queue.Count > 0)
			{
				Action action = queue.Dequeue();
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
