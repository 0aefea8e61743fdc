/*
 * Moves the paused-timeline marker to where the user double-taps. Update runs a timer once a first
 * tap arms it, and MouseUp either arms that timer or, if the second tap comes within a second,
 * moves the marker's x to the tap's world position, clamped at a left edge. Taps are ignored until
 * EnableMove is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TapToMovePauseTimeline : MonoBehaviour
{
    Vector3 curPosition;
    Vector3 screenPoint = new Vector3();
    Vector3 offset = new Vector3();
    Vector3 curScreenPoint;

    float doubleTapTimer = 0f;
    /// <summary>
    /// Window in seconds between the first and second tap of a double tap.
    /// </summary>
    float doubleTapTime = 1f;

    bool doubleTapTiming = false;

    GameObject pauseLine;

    /// <summary>
    /// Starts false, so MouseUp returns early until EnableMove has been called.
    /// </summary>
    bool canMove;

    private void Start()
    {
        pauseLine = GameObject.Find("PausedTimeline");
    }

    private void Update()
    {
        // The timer only grows while a first tap has armed the window.
        if (doubleTapTiming)
        {
            doubleTapTimer += 1f * Time.deltaTime;
        }
    }

    public void DisableMove()
    {
        canMove = false;
    }

    public void EnableMove()
    {
        canMove = true;
    }

    public void MouseUp()
    {
        if(!canMove)
        {
            return;
        }
        if (doubleTapTiming)
        {
            // Example: a first tap arms timing, and a second tap 0.4 s later passes this check and
            // moves the marker.
            if (doubleTapTimer < doubleTapTime)
            {
                doubleTapTimer = 0;
                doubleTapTiming = false;

                curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
                curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;

                // Inside the area, the marker follows the tap's x. A tap left of -14.732 pins it
                // to that edge. A tap at the edge or to its right with y of 7 or more leaves it
                // where it is.
                if (curPosition.x > -14.732f && curPosition.y < 7f)
                {
                    Vector3 pausePos = pauseLine.transform.position;
                    pausePos.x = curPosition.x;
                    pauseLine.transform.position = pausePos;
                }
                else if (curPosition.x < -14.732f)
                {
                    Vector3 pausePos = pauseLine.transform.position;
                    pausePos.x = -14.732f;
                    pauseLine.transform.position = pausePos;
                }
            }
            else if (doubleTapTimer > doubleTapTime)
            {
                doubleTapTimer = 0;
            }
        }
        else
        {
            // First tap: starts the timer that Update advances.
            doubleTapTiming = true;
        }
        
        curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
        curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
        
    }
}
