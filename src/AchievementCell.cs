/*
 * Shows an achievement's title on every title object and toggles the locked and unlocked objects
 * so that exactly one of them is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementCell : MonoBehaviour {

	public GameObject[] titles;
	public GameObject locked;
	public GameObject unlocked;
	
	public void ConfigureWithAchievement(Achievement achievement)
	{
		foreach (GameObject title in titles)
		{
			title.GetComponent<Text> ().text = achievement.Title;
		}
	}

	public void Lock ()
	{
		locked.SetActive (true);
		unlocked .SetActive (false);
	}

	public void Unlock ()
	{
		locked.SetActive (false);
		unlocked.SetActive (true);
	}
}
