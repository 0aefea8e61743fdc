/*
 * Fills a playlist row with the upper-cased track title, the name and the length as minutes and
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerCell : MonoBehaviour
{
    public GameObject Title = null;
    public GameObject Artist = null;
    public GameObject Time = null;

    public void Configure(PlayerItem item)
    {
        Title.GetComponent<Text>().text = item.TrackTitle.ToUpper();
        Artist.GetComponent<Text>().text = item.DJayName;

        // Length is treated as seconds. For example, 125.7 gives 2 minutes and 5 seconds, shown as
        // 2:05 because the seconds are zero-padded.
        int mins = (int)(item.Length / 60f);
        int secs = (int)(item.Length % 60f);
        Time.GetComponent<Text>().text = string.Format("{0}:{1:00}", mins.ToString(), secs);
    }
}
