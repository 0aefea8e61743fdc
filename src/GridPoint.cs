using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GridPoint : MonoBehaviour
{

    public int barNumber;
    public int trackNumber;
    public bool isDisabled;
    public GameObject distributor;

    GridManager gridManagerScript;

    public Material matDisabled;
    public Material matEnabled;

    public bool canPlace = false;

    public List<GameObject> trackGridPoints = new List<GameObject>();

    UserModel userModel;

    private void Awake()
    {
        GameObject _gridOrigin = GameObject.FindGameObjectWithTag("GridOrigin");
        gridManagerScript = _gridOrigin.GetComponentInParent(typeof(GridManager)) as GridManager;
        userModel = Camera.main.GetComponent<UserModel>();
    }

    public void GetTrackList()
    {
        //sorts out which points are on what track so we don't find tracks if they shouldn't exist
        if (barNumber == 0 && trackGridPoints.Count == 0)
        {
            for (int i = 0; i < gridManagerScript.gridPointArray.Length; i++)
            {
                GridPoint gridPointScript = gridManagerScript.gridPointArray[i].GetComponentInParent(typeof(GridPoint)) as GridPoint;
                //add the points onto the list if they are part of the track
                if (trackNumber == gridPointScript.trackNumber)
                {
                    trackGridPoints.Add(gridManagerScript.gridPointArray[i]);
                }
            }
        }
    }
    public void CheckBars(int sampleBeatNumber, int loopID)
    {
        canPlace = true;

        GameObject _trackOrigin = GameObject.FindGameObjectWithTag("Track" + (trackNumber + 1) + "Origin");

        GridPoint originGridScript = _trackOrigin.GetComponent<GridPoint>();

        for (int i = barNumber; i < (sampleBeatNumber + (barNumber - 1)); i++)
        {
            if (canPlace)
            {
                //if the points searched through don't exist any more
                //if the next point searchedd for extends beyond the current amount of tracks neatly laid, then the track cant be placed
                if (i >= originGridScript.trackGridPoints.Count)
                {
                    canPlace = false;
                    return;
                }

                GridPoint checkGridPointScript = originGridScript.trackGridPoints[i].GetComponent<GridPoint>();
                //if the steps to check are not disabled, then the track can be placed if it is on the same track otherwise, it can't be placed
                if (!checkGridPointScript.isDisabled && checkGridPointScript.trackNumber == trackNumber)
                {
                    canPlace = true;
                }
                else
                {
                    canPlace = false;
                }

                //while new player is going through tutorial make sure they can only track the track in the tutorial on the first track
                if (userModel.currentUser.is_virgin)
                {
                    if (!checkGridPointScript.isDisabled && checkGridPointScript.trackNumber == trackNumber)
                    {
                        if (loopID == FTUE.loopId && trackNumber == FTUE.line)
                        {
                            canPlace = true;
                        }
                        else
                        {
                            canPlace = false;
                        }
                    }
                }                
            }
        }
    }
    public void RemoveSample(int sampleBeats)
    {
        trackGridPoints.Clear();
        GameObject _gridOrigin = GameObject.FindGameObjectWithTag("GridOrigin");
        GridManager _gridManagerScript = _gridOrigin.GetComponentInParent<GridManager>();

        //catalogue all the gridpoints into the list array
        foreach (GameObject gridPoints in _gridManagerScript.gridPointArray)
        {
            GridPoint _gridPoint = gridPoints.GetComponentInParent<GridPoint>();
            //sort the points into the track needed
            if (trackNumber == _gridPoint.trackNumber)
            {
                trackGridPoints.Add(gridPoints);
            }
        }
        //find the area of the slider that doesn't include the whole loop (just the bars that it would 
        int endBarNumber = barNumber + (sampleBeats - 1);
        //cycle through all the points in the list that are part of that track
        foreach (GameObject gridPoints in trackGridPoints)
        {
            GridPoint _gridPoint = gridPoints.GetComponentInParent<GridPoint>();
            //cycle through the amount of bars that the sample is placed into
            if (_gridPoint.barNumber >= barNumber && _gridPoint.barNumber <= endBarNumber)
            {
                //then make them free to place a sample
                _gridPoint.isDisabled = false;
            }
        }

        RemoveSampleData(barNumber);

    }

    public void AddSample(Loop loop, Pack pack)
    {
        trackGridPoints.Clear();
        GameObject _gridOrigin = GameObject.FindGameObjectWithTag("GridOrigin");
        GridManager _gridManagerScript = _gridOrigin.GetComponentInParent<GridManager>();

        //catalogue all the gridpoints into the list array
        foreach (GameObject gridPoints in _gridManagerScript.gridPointArray)
        {
            GridPoint _gridPoint = gridPoints.GetComponentInParent<GridPoint>();
            //sort the points into the track needed
            if (trackNumber == _gridPoint.trackNumber)
            {
                trackGridPoints.Add(gridPoints);
            }

        }
        //find the area of the slider that doesn't include the whole loop (just the bars that it would 
        int endBarNumber = barNumber + (loop.Bars-1);
        //cycle through all the points in the list that are part of that track
        foreach (GameObject gridPoints in trackGridPoints)
        {
            GridPoint _gridPoint = gridPoints.GetComponentInParent<GridPoint>();
            //cycle through the amount of bars that the sample is placed into
            if (_gridPoint.barNumber >= barNumber && _gridPoint.barNumber <= endBarNumber)
            {
                //then disable all of those bars
                _gridPoint.isDisabled = true;
            }
        }

        distributor = GameObject.FindGameObjectWithTag("Distributor" + (trackNumber + 1));
        TrackDistributor distributorScriot = distributor.GetComponent<TrackDistributor>();

        Sample sample = new Sample (trackNumber+1, barNumber, loop.Id, pack.Id);
        sample.Loop = loop;
        sample.Pack = pack;
        distributorScriot.samples.Add(sample);
        distributorScriot.ReorderSamples();
    }

    private void RemoveSampleData(int sampleBeatNumber)
    {
        distributor = GameObject.FindGameObjectWithTag("Distributor" + (trackNumber + 1));
        TrackDistributor distributorScriot = distributor.GetComponent<TrackDistributor>();

        for (int i = 0; i < distributorScriot.samples.Count; i++)
        {
            if (distributorScriot.samples[i].Position == sampleBeatNumber)
            {
                distributorScriot.samples.RemoveAt(i);
            }

            distributorScriot.CurrentLengthOfThisTrack();
        }
    }
}
