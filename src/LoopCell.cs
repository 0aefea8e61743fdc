/*
 * Fills a list row with a loop's number, title, bar count and type. It tints the type panel with a
 * fixed colour for each of five type names, and any other type leaves the panel's colour
 * unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LoopCell : MonoBehaviour
{
	public GameObject Title;
	public GameObject Id;
	public GameObject Bars;
	public GameObject Type;

	public GameObject TypePanel;
	
	public void ConfigureWithLoop (Loop loop, int i)
	{
		// i is shown as given, so 3 reads "3.".
		Id.GetComponent<Text> ().text = string.Format ("{0}.", i);
		Title.GetComponent<Text> ().text = loop.Title;
		Bars.GetComponent<Text> ().text = string.Format ("{0} bars", loop.Bars);
		Type.GetComponent<Text> ().text = loop.Type;

		switch (loop.Type) {
		case "drum":
			TypePanel.GetComponent<Image> ().color = new Color (173/255f, 159/255f, 229/255f);
			break;
		case "bass":
			TypePanel.GetComponent<Image> ().color = new Color (81/255f, 224/255f, 232/255f);
			break;
		case "melody":
			TypePanel.GetComponent<Image> ().color = new Color (241/255f, 97/255f, 100/255f);
			break;
		case "vocal":
			TypePanel.GetComponent<Image> ().color = new Color (172/255f, 247/255f, 136/255f);
			break;
		case "effect":
			TypePanel.GetComponent<Image> ().color = new Color (245/255f, 220/255f, 152/255f);
			break;
		}
	}

}
