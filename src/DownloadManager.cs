using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Threading;
using UnityEngine;
using System;
/// <summary>
/// Runs queued file downloads on background threads. Update starts at most one per frame and stays
/// under MaxThreads.
/// </summary>
class DownloadManager : MonoBehaviour {
	const int MaxThreads = 10;

	static DownloadManager downloadManager;
	// Completion handlers requeue failed downloads from worker threads, so the queue is synchronised.
	Queue _queue = Queue.Synchronized(new Queue());
	List<Thread> _threads = new List<Thread> ();
	List<string> _activeDownloads = new List<string> ();

	public static DownloadManager instance {
		get {
			if (!downloadManager) {
				downloadManager = FindObjectOfType (typeof(DownloadManager)) as DownloadManager;
				if (!downloadManager) {
					Debug.LogError ("There needs to be one active DownloadManager script on a GameObject in your scene.");
				}
				else
				{
					DontDestroyOnLoad (downloadManager.gameObject);
				}
			}
			return downloadManager;
		}
	}

	public void Update() {
		// When nothing is queued, no thread is started this frame.
		if (instance._queue.Count == 0) {
			return;
		}

		if (instance._threads.Count + instance._activeDownloads.Count < MaxThreads) {
			// start background download
			BackgroundDownload _download = instance._queue.Dequeue () as BackgroundDownload;
			// A download counts as active from its start until its completion handler runs.
			lock (instance._activeDownloads) instance._activeDownloads.Add (_download.Uri);
			Thread _thread = new Thread (() => {
				using (WebClient client = new WebClient ()) {
					client.DownloadFileCompleted += new AsyncCompletedEventHandler ((sender, e) => {
						lock (_activeDownloads) _activeDownloads.Remove (_download.Uri);
						// A finished file that is missing (another download of the same path deleted it)
						// or whose length differs from the response's Content-Length counts as failed.
						if (e.Error != null || e.Cancelled || !File.Exists(_download.Path) || new System.IO.FileInfo(_download.Path).Length != Convert.ToInt64(client.ResponseHeaders[HttpResponseHeader.ContentLength])) {
							Debug.LogError(_download.Uri);
							if (e.Error != null) {
								Debug.LogError (e.Error.Message);
							}
							// A failed or partial file is deleted, so a later attempt or an
							// IsDownloaded check does not find it.
							File.Delete(_download.Path);
							_download.Retries++;
							// The first attempt plus up to three retries makes four in total.
							// After that the download is dropped and Callback never runs.
							if(_download.Retries <= 3) {
								// Requeue it, we'll retry up to 3 times
								_queue.Enqueue (_download);
							}
						}
						else {
							// Callback is run on the main thread because it touches Unity and the
							// database.
							UnityMainThreadDispatcher.Instance().Enqueue(delegate() {
								_download.Callback();
							});
						}
					});
						client.DownloadFileAsync (new System.Uri(_download.Uri), _download.Path);
					}
				});
			_thread.Start ();
			instance._threads.Add (_thread);
		}


		for (int i = 0; i < instance._threads.Count; i++) {
			if(!instance._threads[i].IsAlive) {
				instance._threads.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Clears all future downloads.
	/// </summary>
	public static void Clear() {
		// Only queued items are removed. Downloads already running continue and still call back.
		instance._queue.Clear ();
	}

	public static void QueueFile(string url, string path, System.Action callback) {
		BackgroundDownload download = new BackgroundDownload ();
		download.Uri = url;
		download.Path = path;
		download.Callback = callback;
		// The check uses BackgroundDownload.Equals. A second request for the same url and path
		// while the first is still queued is ignored, along with its callback.
		if (!instance._queue.Contains (download)) {
			instance._queue.Enqueue (download);
		}
	}
}
