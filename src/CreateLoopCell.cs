/*
 * Turns a loop button into both a preview player and a drag source. A short press plays the loop
 * through the main camera's AudioSource. Holding for 0.13 s before moving spawns a SpawnedSample
 * prefab that follows the drag, while moving earlier scrolls the loops list instead. Previews
 * coordinate through the "preview.stop" event: each press or new preview triggers it, and the
 * playing cell listens for it so it can reset itself. While the user's IsVirgin flag is set, only
 * the loop whose Id equals FTUE.loopId responds, and the other cells are faded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class CreateLoopCell : MonoBehaviour,
	IPointerDownHandler,
	IPointerUpHandler,
	IDragHandler,
	IEndDragHandler
{
	
	public GameObject Title;
	
	private Pack pack;
	private Loop loop;
	private GameObject spawnedSample;
	private bool dragEnabled;
	private ScrollRect scrollRect;
	private UnityEngine.Events.UnityAction previewListener;
	private Color32 highlightSampleOff;
	private Color32 highlightSampleOn;

	/// <summary>
	/// True when a press started while no preview was playing. It is cleared once the press turns
	/// into a drag, so the release then does not start a preview.
	/// </summary>
	private bool canPreview;
	private bool isPlayingPreview = false;
	/// <summary>
	/// Length in seconds of the last clip this cell loaded; it stays 0 until the first load
	/// finishes.
	/// </summary>
	private float clipLength;

	public void Awake ()
	{
		scrollRect = GameObject.Find ("LoopsScroller").GetComponent<ScrollRect> ();
		previewListener = new UnityEngine.Events.UnityAction (ResetPreview);
	}

	public void OnDisable ()
	{
		CancelInvoke ();
	}

	public void OnDestroy ()
	{
		EventManager.StopListening ("preview.stop", previewListener);
	}
	
	public void OnPointerDown (PointerEventData eventData)
	{
		UserModel userModel = Camera.main.GetComponent<UserModel>();
		if (userModel.currentUser.IsVirgin && loop.Id != FTUE.loopId) {
			return;
		}

		// Pressing a cell that is already previewing only stops it. canPreview is false and the
		// preview.stop below resets the cell, so the release just clears the highlight.
		if (!isPlayingPreview) {
			canPreview = true;
		} else {
			canPreview = false;
		}

		EventManager.TriggerEvent ("preview.stop");

		// Delay drag enabling by some time
		dragEnabled = false;
		// EnableDrag runs after 0.13 s unless the pointer is released or moves first, since either
		// one cancels it.
		Invoke ("EnableDrag", 0.13f);
	}
	
	public void OnPointerUp (PointerEventData eventData)
	{
		CancelInvoke ("EnableDrag");
		
		if (canPreview) {
			PlaySample();
		} else {
			if (!isPlayingPreview) {
				HighlightOff ();
			}
		}
	}
	
	private void EnableDrag ()
	{
		gameObject.GetComponent<Image> ().color = highlightSampleOn;
		canPreview = false;
		dragEnabled = true;
	}
	
	public void OnDrag (PointerEventData eventData)
	{

		UserModel userModel = Camera.main.GetComponent<UserModel>();
		if (userModel.currentUser.IsVirgin) 
		{
			if (loop.Id != FTUE.loopId || dragEnabled == false) { return; }
		}

		canPreview = false;
		if (dragEnabled) {

			if (spawnedSample == null) {
				SpawnSample (eventData);
			}
			spawnedSample.GetComponent<SpawnedSample> ().BeginDragging(eventData);
			spawnedSample.GetComponent<SpawnedSample> ().dragging = true;
		} else {
			CancelInvoke ("EnableDrag");
			// Outside drag mode, vertical motion scrolls the list. A delta of a tenth of the
			// screen height lowers the normalized position by 0.1.
			scrollRect.verticalNormalizedPosition -= eventData.delta.y / Screen.height;
		}
	}
	
	public void OnEndDrag (PointerEventData eventData)
	{
		if (!dragEnabled) { return; }

		spawnedSample.GetComponent<SpawnedSample> ().EndDragging(eventData);
		spawnedSample.GetComponent<SpawnedSample> ().dragging = false;
		// Toggles the sample menu a second time, pairing with the toggle in SpawnSample.
		GameObject.Find ("SampleMenu").GetComponent<SamplesController> ().ToggleMenu ();
		dragEnabled = false;
		spawnedSample = null;
		PackModel packModel = Camera.main.GetComponent<PackModel> ();
		packModel.UpdateRecent (loop);
	}
	
	private void SpawnSample (PointerEventData eventData)
	{
		GameObject.Find ("SampleMenu").GetComponent<SamplesController> ().ToggleMenu ();
		// The prefab is chosen by bar count, so a 4-bar loop loads Prefabs/SpawnedSample4.
		string prefabName = string.Format ("Prefabs/SpawnedSample{0}", loop.Bars);
		var spawnedSampleObj = Resources.Load<GameObject> (prefabName);
		spawnedSample = GameObject.Instantiate (spawnedSampleObj, new Vector3(), Quaternion.identity);
		spawnedSample.GetComponent<SpawnedSample> ().Configure (pack, loop);
	}

	public void ConfigureWithLoopAndPack (Loop loop, Pack pack)
	{
		this.loop = loop;
		this.pack = pack;

		Title.GetComponent<Text> ().text = loop.Title;
		switch (loop.Type) {
		case "drum":
			highlightSampleOff = new Color (173 / 255f, 159 / 255f, 229 / 255f);
			highlightSampleOn = new Color (135 / 255f, 105 / 255f, 255 / 255f);
			break;
		case "bass":
			highlightSampleOff = new Color (81 / 255f, 224 / 255f, 232 / 255f);
			highlightSampleOn = new Color (0 / 255f, 210 / 255f, 255 / 255f);
			break;
		case "melody":
			highlightSampleOff = new Color (241 / 255f, 97 / 255f, 100 / 255f);
			highlightSampleOn = new Color (255 / 255f, 47 / 255f, 51 / 255f);
			break;
		case "vocal":
			highlightSampleOff = new Color (172 / 255f, 247 / 255f, 136 / 255f);
			highlightSampleOn = new Color (143 / 255f, 255 / 255f, 88 / 255f);
			break;
		case "effect":
			highlightSampleOff = new Color (245 / 255f, 220 / 255f, 152 / 255f);
			highlightSampleOn = new Color (255 / 255f, 204 / 255f, 64 / 255f);
			break;
		}

		HighlightOff ();

		// Width is 32 units per bar, so 4 bars make the cell 128 wide.
		gameObject.GetComponent<RectTransform> ().sizeDelta = new Vector2 (loop.Bars * 32, 28);
		
		UserModel userModel = Camera.main.GetComponent<UserModel> ();
		if (userModel.currentUser.IsVirgin
		    && this.loop.Id != FTUE.loopId) {
			gameObject.GetComponent<Image> ().CrossFadeAlpha (0.2f, 0f, false);
		}
	}

	public void HighlightOff ()
	{
		gameObject.GetComponent<Image> ().color = highlightSampleOff;
	}

	public void PlaySample ()
	{
		if (isPlayingPreview) {
			EventManager.TriggerEvent ("preview.stop");
		} else {
			EventManager.TriggerEvent ("preview.stop");
			gameObject.GetComponent<Image> ().color = highlightSampleOn;
			dragEnabled = false;
			isPlayingPreview = true;

			// Load and play audio
			string path = pack.PathForLoop (loop);
			StartCoroutine (loadAudiClip (path));
			// The cell subscribes only while previewing, so any later preview.stop resets it.
			EventManager.StartListening("preview.stop", previewListener);

			StartCoroutine (TurnHighlightOffAtEndOfClip ());
		}
	}

	IEnumerator TurnHighlightOffAtEndOfClip ()
	{
		// If no clip length is known yet, it first waits 0.1 s and then waits for clipLength as it
		// stands at that moment.
		if (clipLength == 0f) {
			yield return new WaitForSeconds (0.1f);
		}

		yield return new WaitForSeconds (clipLength);
			ResetPreview ();
	}

	IEnumerator loadAudiClip (string clipPath)
	{
		WWW www = new WWW (clipPath);
		while (!www.isDone) {
			yield return www;
		}
		if (string.IsNullOrEmpty (www.error)) {
			AudioClip clip = www.GetAudioClip (false, true, AudioType.OGGVORBIS);
			// The clip is requested as streamed, so playback waits until its loadState reports
			// Loaded.
			while (clip.loadState != AudioDataLoadState.Loaded) {
				yield return null;
			}
			AudioSource player = Camera.main.GetComponent<AudioSource> ();
			player.clip = clip;
			player.Play ();
			clipLength = player.clip.length;
		} else {
			Debug.LogError (www.error);
		}
		www.Dispose ();
		www = null;
		yield return null;
	}
	
	public void ResetPreview ()
	{
		EventManager.StopListening("preview.stop", previewListener);
		// A load or end-of-clip wait still running must not act on a later preview.
		StopAllCoroutines ();
		isPlayingPreview = false;
		AudioSource player = Camera.main.GetComponent<AudioSource> ();
		player.Stop ();
		player.clip = null;
		HighlightOff ();
	}
}
