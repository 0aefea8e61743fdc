/*
 * Fills a chart row with a hit's upper-cased title, DJ name and length. SetChartNumber shows a
 * rank and shifts the title and artist to make room for it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChartCell : MonoBehaviour 
{
	public GameObject Title;
	public GameObject Artist;
	public GameObject Time;
	public GameObject TrackNumber;
	private UnityEngine.Events.UnityAction trackLoadingListener;
	private UnityEngine.Events.UnityAction trackPlayingListener;
	private UnityEngine.Events.UnityAction trackStoppedListener;

	public void ConfigureWithHit(ChartHit hit)
	{
		Title.GetComponent<Text> ().text = hit.Title.ToUpper ();
		Artist.GetComponent<Text> ().text = hit.DJayName;

		// Length is in seconds. 125 gives 2 minutes and 5 seconds, shown as 2:05.
		var minutes = (int) hit.Length / 60;
		var seconds = (int) hit.Length % 60;

		Time.GetComponent<Text> ().text = string.Format("{0}:{1:00}", minutes.ToString(), seconds);
	}

	public void SetChartNumber(int number)
	{
		TrackNumber.SetActive (true);
		TrackNumber.GetComponent<Text> ().text = string.Format("{0}.", number.ToString());

		// Fix bounds:
		RectTransform titleRect = Title.GetComponent<RectTransform> ();
		// Setting both x offsets to 54 puts each side 54 units right of its anchor, which keeps
		// the text clear of the number.
		titleRect.offsetMin = new Vector2 (54f, titleRect.offsetMin.y);
		titleRect.offsetMax = new Vector2 (54f, titleRect.offsetMax.y);

		RectTransform artistRect = Artist.GetComponent<RectTransform> ();
		artistRect.offsetMin = new Vector2 (54f, artistRect.offsetMin.y);
		artistRect.offsetMax = new Vector2 (54f, artistRect.offsetMax.y);
	}
}
