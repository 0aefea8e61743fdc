/*
 * Drives song playback by turning elapsed real time into a timecode, moving the playing and paused
 * timeline markers to match, and showing the time as mm:ss. PlayAudioBack starts from the paused
 * timecode and has each of the eight track objects distribute its tracks. PauseAudio keeps the
 * timecode, while StopAudio zeroes it and returns the paused marker to its start. Both stop paths
 * broadcast the same four messages to child objects. While paused, the timecode is read back from
 * the paused marker's position, so dragging that marker picks where playback resumes.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;

public class PlayAudioController : MonoBehaviour {
	
	public GameObject playButton;
	public GameObject pauseButton;
	public GameObject audioPlayback1;
	public GameObject audioPlayback2;
	public GameObject audioPlayback3;
	public GameObject audioPlayback4;
	public GameObject audioPlayback5;
	public GameObject audioPlayback6;
	public GameObject audioPlayback7;
	public GameObject audioPlayback8;

	public GameObject trackPlayTime;
	public GameObject gridOrigin;

	public bool playingAudio;
	public float currentTimecodeInSong;
	public float songStartTime;
	public int BPM;
	public float pausedTimecodeInSong;

	public float timePerBeat;
	public float xValuePerBeat;
	public float xValuePerTime;

	public GameObject timeline;
	public GameObject pausedTimeline;
	public Vector3 timelineStartPosition;
	public Vector3 pauseTimelineStartPoisition;
	public float timelineXPosition;
	public float pauseTimelineXPosition;
	public int lastSampleTime = 0;

	public float beatsPerSecond;
	public float lastSampleEndTime;

	/// <summary>
	/// Camera x used when playback starts from zero; Start picks it from the aspect ratio, with
	/// wider screens getting a larger value.
	/// </summary>
	float xClampLeft;
	
	public GameObject mainCam;
	public GameObject visualiser;

	private CreateController createController;
	private UserModel userModel;

	void Start () {
		
		mainCam = GameObject.FindGameObjectWithTag("MainCamera");

		if(Camera.main.aspect >= 1.7f)
		{
			xClampLeft = 1;
		}
		else if(Camera.main.aspect >= 1.5f)
		{
			xClampLeft = -1.5f;
		}
		else
		{
			xClampLeft = -3f;
		}

		//Distance of space between beats
		xValuePerBeat = gridOrigin.GetComponent<GridManager>().gridXSpace / 4;

		//Beats per second of song
		beatsPerSecond = BPM / 60f;

		//Time per beat of song
		timePerBeat = 1 / beatsPerSecond;
		
		//Distance space per time of song
		xValuePerTime = xValuePerBeat / timePerBeat;

		//Gets original position of pause line
		StartCoroutine(getStartPosition());
	}

	/// <summary>
	/// Captures both markers' positions after a 0.01 second wait; until then, Update works from the
	/// default zero start vectors.
	/// </summary>
	IEnumerator getStartPosition () {
		yield return new WaitForSeconds(0.01f);
		timelineStartPosition = timeline.transform.position;
		pauseTimelineStartPoisition = pausedTimeline.transform.position;
	}

	void Update () {
		if(playingAudio){

			// For example, BPM 120 and gridXSpace 8 give xValuePerBeat 2 and timePerBeat 0.5 s, so
			// xValuePerTime is 4 units per second, and 3 seconds in puts the marker 12 units right
			// of its start.
			timelineXPosition = currentTimecodeInSong * xValuePerTime + timelineStartPosition.x;
			pauseTimelineXPosition = currentTimecodeInSong * xValuePerTime + pauseTimelineStartPoisition.x;

			pausedTimeline.transform.position = new Vector3(pauseTimelineXPosition, pauseTimelineStartPoisition.y, pauseTimelineStartPoisition.z);
			timeline.transform.position = new Vector3(timelineXPosition, timelineStartPosition.y, timelineStartPosition.z);

			//Turns raw seconds into minutes in seconds text
			TimeSpan time = TimeSpan.FromSeconds(Math.Round(currentTimecodeInSong));
			trackPlayTime.GetComponent<Text>().text = String.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
		}

		if(!playingAudio){

			// Inverse of the playing mapping: with 4 units per second, a marker 12 units right of
			// its start gives 3 seconds.
			pausedTimecodeInSong = (pausedTimeline.transform.position.x - pauseTimelineStartPoisition.x) / xValuePerTime;

			//Turns raw seconds into minutes in seconds text
			TimeSpan time = TimeSpan.FromSeconds(Math.Round(pausedTimecodeInSong));
			trackPlayTime.GetComponent<Text>().text = String.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
		}

		if(playingAudio){
			// Adds the unscaled real time since PlayAudioBack set songStartTime to the paused
			// timecode. StopAudio zeroes lastSampleEndTime, so unless something raises it,
			// playback ends on the first frame with a positive timecode.
			currentTimecodeInSong = pausedTimecodeInSong + Time.unscaledTime - songStartTime;
			if(lastSampleEndTime < currentTimecodeInSong) {
				StopAudio();
			}
		}
	}

	public void PlayAudioBack(){		
		EventManager.TriggerEvent("preview.stop");
		visualiser.SetActive(true);
		GameObject.Find("SampleMenu").GetComponent<SamplesController>().SlideDown();

		// The camera jumps to xClampLeft only when the timecode is exactly zero, as after
		// StopAudio, so resuming from a pause keeps the current view.
		if(currentTimecodeInSong == 0){
			Vector3 newPos = mainCam.transform.position;
			newPos.x = xClampLeft;
			mainCam.transform.position = newPos;
		}

		

		currentTimecodeInSong = pausedTimecodeInSong;
		songStartTime = Time.unscaledTime;
		playingAudio = true;

		//Sets pauseButton to variable and sets it to active
		pauseButton.GetComponent<Button>().interactable = true;
		pauseButton.SetActive(true);

		//Sets playButton to variable and sets it to not active
		playButton.GetComponent<Button>().interactable = false;
		playButton.SetActive(false);

		audioPlayback1.GetComponent<TrackDistributor>().DistributeTracks();
		audioPlayback2.GetComponent<TrackDistributor>().DistributeTracks();
		audioPlayback3.GetComponent<TrackDistributor>().DistributeTracks();
		audioPlayback4.GetComponent<TrackDistributor>().DistributeTracks();
		audioPlayback5.GetComponent<TrackDistributor>().DistributeTracks();
		audioPlayback6.GetComponent<TrackDistributor>().DistributeTracks();
		audioPlayback7.GetComponent<TrackDistributor>().DistributeTracks();
		audioPlayback8.GetComponent<TrackDistributor>().DistributeTracks();

		timeline.SetActive(true);
		//Turns off the pauselines static spot		
		pausedTimeline.GetComponent<SpriteRenderer>().enabled = false;
	}

	public void StopAudio(){
		// Unlike PauseAudio, both timecodes are zeroed, so the next PlayAudioBack starts from the
		// beginning.
		pausedTimecodeInSong = 0;
		currentTimecodeInSong = 0;
		BroadcastMessage("StopPlayAudio");
		BroadcastMessage("ResetPlayback");
		BroadcastMessage("ClearOutTracks");
		BroadcastMessage("ClearOutLooping");
		playingAudio = false;
		pauseButton.GetComponent<Button>().interactable = false;
		pauseButton.SetActive(false);
		playButton.GetComponent<Button>().interactable = true;
		playButton.SetActive(true);

		timeline.SetActive(false);
		pauseTimelineXPosition = pauseTimelineStartPoisition.x;
		pausedTimeline.transform.position = new Vector3(pauseTimelineXPosition, pauseTimelineStartPoisition.y, pauseTimelineStartPoisition.z);
		timeline.transform.position = new Vector3(timelineXPosition, timelineStartPosition.y, timelineStartPosition.z);
		pausedTimeline.GetComponent<SpriteRenderer>().enabled = true;

		visualiser.SetActive(false);
		
		lastSampleTime = 0;
		lastSampleEndTime = 0 ;

		EventManager.TriggerEvent("highlight.off");
	}

	public void PauseAudio(){
		// Update's paused branch recomputes this value each frame from the paused marker, which
		// playback last moved to this same timecode.
		pausedTimecodeInSong = currentTimecodeInSong;
		playingAudio = false;
		BroadcastMessage("StopPlayAudio");
		BroadcastMessage("ResetPlayback");
		BroadcastMessage("ClearOutTracks");
		BroadcastMessage("ClearOutLooping");
		pauseButton.GetComponent<Button>().interactable = false;
		pauseButton.SetActive(false);
		playButton.GetComponent<Button>().interactable = true;
		playButton.SetActive(true);

		timeline.SetActive(false);
		pausedTimeline.GetComponent<SpriteRenderer>().enabled = true;
		
		visualiser.SetActive(false);

		EventManager.TriggerEvent("highlight.off");

	}
}
