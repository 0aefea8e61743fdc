/*
 * Holds the samples placed on the song grid and splits them into play queues for two TrackPlay
 * tracks. ReorderSamples sorts them by Position and works out where the last one ends.
 * DistributeTracks alternates new samples between trackA and trackB, folds back-to-back repeats of
 * one loop into a loop count, raises the controller's lastSampleEndTime, and then broadcasts so
 * the tracks choose their next sample. It clears the nextSample queues but not the loops lists,
 * which ClearOutLooping resets. TrackPlay reads loops[i] alongside nextSample[i].
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrackDistributor : MonoBehaviour
{
    public GameObject trackA;
    public GameObject trackB;
    public GameObject mainCamera;

    /// <summary>
    /// Sorts ascending by Position. List.Sort is not stable, so samples at equal positions may come
    /// out in any order.
    /// </summary>
    public class sort : IComparer<Sample>
    {
        int IComparer<Sample>.Compare(Sample _objA, Sample _objB)
        {
            return _objA.Position.CompareTo(_objB.Position);
        }
    }

    public List<Sample> samples = new List<Sample>() { };
    public List<GameObject> gridPointsList = new List<GameObject>() { };

    /// <summary>
    /// These describe the last sample DistributeTracks handled. previousSampleTime holds that
    /// sample's bar count, not a time.
    /// </summary>
    public int previousSampleID = 0;
    public int previousSampleTime = 0;
    public int previousSamplePostition = 0;

    /// <summary>
    /// Index into trackAorB's loops list of the entry that a repeat would extend.
    /// </summary>
    public int positionInList = 0;

    public GameObject trackAorB;

    public float waitTime;
    public float timeOfNextSample;
    public float endOfSample;
    public float pausedTimecodeInSong;

    public bool distributeToTrackA = true;

    public float endTimeOfLastSample;


    // Use this for initialization
    public void Start()
    {
        // Seconds per beat. Until Start runs it is 0, so every computed time is 0.
        waitTime = mainCamera.GetComponent<PlayAudioController>().timePerBeat;
    }


    public void DistributeTracks()
    {

        trackA.GetComponent<TrackPlay>().nextSample.Clear();
        trackB.GetComponent<TrackPlay>().nextSample.Clear();
        previousSampleID = 0;

        pausedTimecodeInSong = mainCamera.GetComponent<PlayAudioController>().pausedTimecodeInSong;

        if (samples.Count >= 1)
        {
            int numberOfTracks = 0;

            for (int i = 0; i < samples.Count; i++)
            {
                // Positions count bars from 1. Example: with waitTime 0.5 and Position 3, addABeat
                // is 9, so the sample starts at 4.5 s. With 2 bars it ends at 4.5 + 0.5 × 8 = 8.5
                // s.
                int addABeat = (samples[i].Position - 1) * 4 + 1;
                timeOfNextSample = waitTime * addABeat;

                endOfSample = timeOfNextSample + waitTime * (samples[i].Loop.Bars * 4);

                // Samples that end at or before the paused time are skipped, and they do not
                // update the previous* fields.
                if (endOfSample > pausedTimecodeInSong)
                {
                    


                    if (numberOfTracks % 2 == 0)
                    {
                        // A repeat is the same loop Id starting exactly where the previous one
                        // ends, measured in bars. Example: a 2-bar loop at Position 1 followed by
                        // the same loop at Position 3 is merged.
                        if (previousSampleID == samples[i].Loop.Id && previousSampleTime + previousSamplePostition == samples[i].Position) //if its the same sample as the previous one, set it to loop and increase the loop counter
                        {
                            trackAorB.GetComponent<TrackPlay>().loops[positionInList].loop = true;
                            trackAorB.GetComponent<TrackPlay>().loops[positionInList].loopCount++;
                        }

                        else //if not the same as the previous one, add to the appropriate track and create a new loop class
                        {
                            // Only a new entry flips the track, so merged repeats stay on the
                            // track that holds the first copy.
                            numberOfTracks++;
                            trackA.GetComponent<TrackPlay>().nextSample.Add(samples[i]);
                            distributeToTrackA = false;

                            LoopClass LC = new LoopClass(false, 0);
                            trackA.GetComponent<TrackPlay>().loops.Add(LC);
                            positionInList = trackA.GetComponent<TrackPlay>().loops.Count - 1;

                            trackAorB = trackA;
                        }
                    }

                    else if (numberOfTracks % 2 == 1)
                    {
                        if (previousSampleID == samples[i].Loop.Id && previousSampleTime + previousSamplePostition == samples[i].Position) //if its the same sample as the previous one, set it to loop and increase the loop counter
                        {
                            trackAorB.GetComponent<TrackPlay>().loops[positionInList].loop = true;
                            trackAorB.GetComponent<TrackPlay>().loops[positionInList].loopCount++;
                        }
                        else //if not the same as the previous one, add to the appropriate track and create a new loop class
                        {
                            numberOfTracks++; //we only want to add this number if something is actually added to the tracks
                            trackB.GetComponent<TrackPlay>().nextSample.Add(samples[i]);
                            distributeToTrackA = true;

                            LoopClass LC = new LoopClass(false, 0);
                            trackB.GetComponent<TrackPlay>().loops.Add(LC);
                            positionInList = trackB.GetComponent<TrackPlay>().loops.Count - 1;

                            trackAorB = trackB;
                        }
                    }

                    // lastSampleEndTime only ever grows here.
                    if (endOfSample > mainCamera.GetComponent<PlayAudioController>().lastSampleEndTime)
                    {
                        mainCamera.GetComponent<PlayAudioController>().lastSampleEndTime = endOfSample;
                    }

                    previousSampleID = samples[i].Loop.Id;
                    previousSampleTime = samples[i].Loop.Bars;
                    previousSamplePostition = samples[i].Position;


                }

                
            }

            // BroadcastMessage reaches only this object and its children, so it calls
            // WhenIsTheNextSampleStartTime on any TrackPlay found there.
            BroadcastMessage("WhenIsTheNextSampleStartTime");
        }

    }


    public void ClearOutTracks()
    {
        trackA.GetComponent<TrackPlay>().nextSample.Clear();
        trackB.GetComponent<TrackPlay>().nextSample.Clear();
    }

    public void ReorderSamples()
    {
        // DistributeTracks' repeat check compares neighbours, so it needs this sorted order.
        samples.Sort(new sort());
        CurrentLengthOfThisTrack();


    }

    public void LoadSample(Sample sample)
    {
        // The prefab is picked by bar count, for example Prefabs/SpawnedSample2 for a 2-bar loop.
        string pathToLoad = string.Format("Prefabs/SpawnedSample{0}", sample.Loop.Bars);
        GameObject sampleObj = Instantiate((GameObject)Resources.Load(pathToLoad));
        sampleObj.tag = "PlacedSample";

        SpawnedSample spawnedSample = sampleObj.GetComponent<SpawnedSample>();
        spawnedSample.Configure(sample.Pack, sample.Loop);

        // Position is used directly as a list index, so it must be below gridPointsList.Count.
        GameObject gridPoint = gridPointsList[sample.Position];

        spawnedSample.placedGridPoint = gridPoint;

        sampleObj.transform.position = gridPoint.transform.position;

        GridPoint gridPointObj = gridPoint.GetComponent<GridPoint>();
        gridPointObj.isDisabled = true;

        gridPointObj.AddSample(sample.Loop, sample.Pack);
    }

    public void ClearOutLooping()
    {
        trackA.GetComponent<TrackPlay>().loops.Clear();
        trackB.GetComponent<TrackPlay>().loops.Clear();

        // Resets the index so that it points at the start of the now-empty loops lists.
        positionInList = 0;

    }

    public void CurrentLengthOfThisTrack()
    {
        if (samples.Count > 0)
        {
            Sample lastSample = samples.Last();
            // Uses the last sample in list order, which after sorting has the highest Position.
            // Example: waitTime 0.5, Position 3 and 2 bars give 0.5 × 12 + 0.5 × 8 = 10 s.
            int lastSampleStart = lastSample.Position * 4;
            int lastSampleLength = lastSample.Loop.Bars * 4;

            endTimeOfLastSample = waitTime * lastSampleStart + waitTime * lastSampleLength;
        }

        if (samples.Count == 0)
        {
            endTimeOfLastSample = 0f;
        }


    }
}
