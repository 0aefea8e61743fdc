/*
 * Shows or hides its panel and sets the child Icon and Text to the full or faded tab colour to
 * match.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabBarButton : MonoBehaviour {
    public GameObject panel;

    private Color tabColourOn = new Color(1.0f, 1.0f, 1.0f, 1.0f); //FFFFFF
    private Color tabColourOff = new Color(1.0f, 1.0f, 1.0f, 0.494f); //FFFFFF

    public void SetActive(bool active)
    {
        panel.SetActive(active);

        gameObject.transform.Find("Icon").GetComponent<Image>().color = active ? tabColourOn : tabColourOff;
        gameObject.transform.Find("Text").GetComponent<Text>().color = active ? tabColourOn : tabColourOff;
    }
}
