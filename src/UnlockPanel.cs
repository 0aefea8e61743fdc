/*
 * Fills the title and description Text from an Achievement, and hides its own GameObject when
 * CloseButtonTapped runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockPanel: MonoBehaviour {
    public GameObject title;
    public GameObject description;

    public void UpdateDetails(Achievement achievement)
    {
        title.GetComponent<Text>().text = achievement.Title;
        description.GetComponent<Text>().text = achievement.Description;
    }

    public void CloseButtonTapped()
    {
        gameObject.SetActive(false);
    }
}
