/*
 * Plays one track's queue of samples on an AudioSource in step with PlayAudioController's song
 * timecode. WhenIsTheNextSampleStartTime picks the first queued sample that has not yet ended,
 * starts loading its clip, and sets its start time, end time and any loop count. Each frame,
 * Update starts playback once the timecode is inside that window, seeking into the clip, and stops
 * and advances when the window ends. The nextSample and loops lists are filled by
 * TrackDistributor, and loops must have an entry at each index of nextSample.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrackPlay : MonoBehaviour
{
    public AudioSource aud1;
    public float BPM;
    public int startTime;
    public float timeOfNextSample;
    public GameObject mainTimerObject;

    // Sample Based Playback Test
    public float totalTimeSamples;

    private int howManyLoops;
    private float loopTime;

    private float lengthOfClip;

    public float whenToStartTheClip;
    public float samplesPerSecond;

    private float currentTimecodeInSong;
    private float endOfCurrentClip;

    public float waitTime;

    public List<Sample> nextSample = new List<Sample>() { };
    public List<LoopClass> loops = new List<LoopClass>() { };

    // Use this for initialization
    void Start()
    {
        BPM = mainTimerObject.GetComponent<PlayAudioController>().BPM;
        float bps = BPM / 60f;
        // Seconds per beat: at 120 BPM this gives 2 beats per second, so 0.5 s.
        waitTime = 1 / bps;
        aud1 = GetComponent<AudioSource>();
        // Keeps the device screen from dimming during playback.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void Update()
    {
        currentTimecodeInSong = mainTimerObject.GetComponent<PlayAudioController>().currentTimecodeInSong;

        if(nextSample.Count >= 1)
        {

            if (!aud1.isPlaying)
            {
                // Starts only when the timecode lies between the sample's start and its end,
                // including any loop repeats.
                if (endOfCurrentClip >= currentTimecodeInSong && timeOfNextSample <= currentTimecodeInSong)
                {

                    PlayAudio();
                }

            }
            else
            {
                // Past the end: stop, clear the clip and choose the following sample.
                if (endOfCurrentClip <= currentTimecodeInSong)
                {
                    StopPlayAudio();
                    WhenIsTheNextSampleStartTime();
                }
            }
        }

        if (aud1.clip != null)
        {
            if (howManyLoops >= 1)
            {
                // Once the timecode passes start plus loopTime, looping is switched off so the
                // current pass plays out. howManyLoops is cleared once the source stops.
                if (timeOfNextSample + loopTime < currentTimecodeInSong)
                {
                    aud1.loop = false;

                    if (!aud1.isPlaying)
                    {
                        howManyLoops = 0;
                    }
                }

            }
            else
            {

                // A single play has run its length, so the next sample is chosen.
                if (timeOfNextSample + lengthOfClip <= currentTimecodeInSong)
                {
                    WhenIsTheNextSampleStartTime();
                }
            }

        }
    }

    public void PlayAudio()
    {
        if (!aud1.isPlaying)
        {
            
            // Seconds into the clip the timecode already is. Example: timecode 5.2 and start 4.5
            // give 0.7 s, so 0.7 × 22050 = 15435 samples.
            whenToStartTheClip = currentTimecodeInSong - timeOfNextSample;

            float sampleToStartAt = whenToStartTheClip * samplesPerSecond;
            // timeSamples is set before Play, so playback resumes partway through rather than from
            // the clip's start.
            aud1.timeSamples = (int)sampleToStartAt;

            aud1.Play();
        }
    }

    public void StopPlayAudio()
    {

        if (aud1.isPlaying)
        {

            aud1.Stop();
            // With no clip, Update's loop-handling block is skipped until a new clip has loaded.
            aud1.clip = null;
        }
    }

    public void PauseAudio()
    {
        aud1.Pause();


    }

    public void UnPauseAudio()
    {
        aud1.Play();
    }

    public void ResetPlayback()
    {
    }

    public void WhenIsTheNextSampleStartTime()
    {
        // The first sample that has not ended wins, and every later one is skipped.
        bool isTheLoadedSampleOK = false;  //if the sample is loaded and going to be played then break out of the loop
        aud1.loop = false;
        howManyLoops = 0;

        for (int i = 0; i < nextSample.Count; i++)
        {
            if (!isTheLoadedSampleOK)
            {
                Sample sample = nextSample[i];


                int addABeat = (sample.Position - 1) * 4 + 1; //the +1 is added because sample positions cant be zero, but if they are 1 then they should occur straight... if we wanted every
                //split by four sample to start on a beat, instead of every fourth beat


                lengthOfClip = sample.Loop.Bars * 4 * waitTime;


                // The sample's end time is compared with the timecode, so a clip that is already
                // underway is still chosen.
                if (addABeat * waitTime + lengthOfClip >= currentTimecodeInSong)
                {

                    var path = sample.Pack.PathForLoop(sample.Loop);
                    // The clip arrives asynchronously, while the timing fields below are set at
                    // once. The source keeps no clip until loading finishes.
                    StartCoroutine(loadAudiClip(path));


                    startTime = addABeat;

                    timeOfNextSample = waitTime * startTime;

                    isTheLoadedSampleOK = true;

                    ///=================================================FOR PLAYBACK SAMPLING TEST===================================================================//
                    totalTimeSamples = lengthOfClip * 22050;
                    // totalTimeSamples divided by lengthOfClip always gives 22050 for a nonzero
                    // length.
                    samplesPerSecond = totalTimeSamples / lengthOfClip;

                    ///===============================================END OF PLAYBACK SAMPLING TEST============================================//

                    if (loops[i].loop) //activate looping on the loop if there is more than one sample in a row
                    {
                        aud1.loop = true;
                        howManyLoops = loops[i].loopCount;
                        // Example: a 4 s clip with loopCount 2 gives loopTime 10 s. Looping
                        // switches off during the third pass, which ends at start plus 12 s,
                        // matching endOfCurrentClip.
                        loopTime = lengthOfClip * howManyLoops + lengthOfClip / 2;
                    }

                    endOfCurrentClip = timeOfNextSample + lengthOfClip * (howManyLoops + 1);

                }
            }
        }

    }

    /// <summary>
    /// Downloads the clip, requests it as streamed Ogg Vorbis, waits until its data is loaded, and
    /// only then assigns it to the source. On failure it logs the error and leaves the current clip
    /// in place.
    /// </summary>
    IEnumerator loadAudiClip(string clipPath)
    {



        WWW www = new WWW(clipPath);

        while (!www.isDone)
            yield return www;

        if (string.IsNullOrEmpty(www.error))
        {


            AudioClip clip = www.GetAudioClip(false, true, AudioType.OGGVORBIS);

            while (!clip.loadState.Equals(AudioDataLoadState.Loaded))
                yield return null;

            aud1.clip = clip;
        }
        else
        {
            Debug.LogError(www.error);
        }
        www.Dispose();
        www = null;
        
        yield return null;
    }

}
