using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GridManager : MonoBehaviour
{
    public int gridXValue;
    public int gridYValue;

    public float gridXSpace;
    public float gridYSpace;

    public GameObject gridPoints;
    public GameObject gridPointsTop;
    public GameObject gridPointsTopLeft;
    public GameObject gridPointsLeft;
    public GameObject gridPointsBottomLeft;
    public GameObject gridPointsBottom;

    public GameObject gridPointsStart;

    public GameObject[] gridPointArray;

    private GridPoint gridPointScript;

    private GameObject justspawned;

    public List<GameObject>trackStartGridPoints = new List<GameObject>();

    private void Awake()
    {
        GenerateGrid();
    }

    //generate the grid at the start
    void GenerateGrid()
    {
        int barNumber, trackNumber;

        Vector3 spawnPosition = transform.position;

        for (int y = 0; y < gridYValue; y++)
        {
            //add to the y position as we want to move up
            spawnPosition.y += gridYSpace;
            //set the x as the start point each time
            Vector3 spawnPositionReset = spawnPosition;

            GameObject _distributor = GameObject.Find("Track "+ (y+1) + " Distributor");

            for (int x = 0; x < gridXValue; x++)
            {
                barNumber = x;
                trackNumber = y;
                //spawn the grid points in the x axis
                spawnPositionReset.x += gridXSpace;


                //bottom left
                if (y == 0)
                {
                    if (x == 1)
                    {
                        justspawned = Instantiate(gridPointsBottomLeft, spawnPositionReset, transform.rotation);
                    }

                    //bottom straight
                    if (x > 1)
                    {
                        justspawned = Instantiate(gridPointsBottom, spawnPositionReset, transform.rotation);
                    }
                }

                //top left
                if (y == gridYValue - 1)
                {
                    if (x == 1)
                    {
                        justspawned = Instantiate(gridPointsTopLeft, spawnPositionReset, transform.rotation);
                    }

                    //top
                    if (x > 1)
                    {
                        justspawned = Instantiate(gridPointsTop, spawnPositionReset, transform.rotation);
                    }
                }

                //left
                if (x == 1 && y != 0 && y != gridYValue - 1)
                {
                    justspawned = Instantiate(gridPointsLeft, spawnPositionReset, transform.rotation);
                }

                //centre
                if (x != 0 && x != 1 && y != 0 && y != gridYValue - 1)
                {
                    justspawned = Instantiate(gridPoints, spawnPositionReset, transform.rotation);
                }

                if (x == 0)
                {
                    justspawned = Instantiate(gridPointsStart, spawnPositionReset, transform.rotation);
                }

                //make the gridpoint a child of the origin
                justspawned.transform.parent = this.gameObject.transform;
                //gets the gridpoint script on the new grid point
                gridPointScript = justspawned.GetComponentInParent(typeof(GridPoint)) as GridPoint;
                //gets the number of the track so we can check what track the grid point is on later on
                gridPointScript.barNumber = barNumber;
                gridPointScript.trackNumber = trackNumber;

                //find the start points of the grid and make them "isDisabled" and tag them so we know what track they belong to
                if (x == 0)
                {
                    gridPointScript.isDisabled = true;
                    trackStartGridPoints.Add(justspawned);
                    justspawned.tag = "Track"+ (y+1) + "Origin";
                }

                _distributor.GetComponent<TrackDistributor>().gridPointsList.Add(justspawned);

            }
        }

        //find all grid points when they've all finished spawning
        gridPointArray = GameObject.FindGameObjectsWithTag("GridPoint");

        //find the lists for the starting points that contain each track
        for (int i = 0; i < trackStartGridPoints.Count; i++)
        {
            GridPoint gridPointScript = trackStartGridPoints[i].GetComponentInParent(typeof(GridPoint)) as GridPoint;
            gridPointScript.GetTrackList();
        }

    }
}
