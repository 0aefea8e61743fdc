/*
 * Builds one pack's block of loop buttons, flowing them left to right and wrapping to a new line
 * when the next one would pass maxWidth. It then sets the block's height to fit the lines used.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class CreateSampleCell : MonoBehaviour {

	public GameObject Title;
	public GameObject SampleArea;
	
	public void ConfigureWithPack (Pack pack, float maxWidth)
	{
		Title.GetComponent<Text> ().text = pack.Title.ToUpper();
		var createLoopCellObj = Resources.Load<GameObject> ("Prefabs/CreateLoopCell");

		float x = 0;
		float y = 0;
		foreach (Loop loop in pack.loops) {

			GameObject createLoopCell = GameObject.Instantiate (createLoopCellObj);
			createLoopCell.GetComponent<CreateLoopCell> ().ConfigureWithLoopAndPack (loop, pack);

			float loopWidth = loop.Bars * 30f;

			// With maxWidth 300, cells 120 wide go at x 0 and 130. The third would need 390, so it
			// wraps to x 0, 34 units lower.
			if (x + loopWidth + 10f > maxWidth) {
				x = 0;
				y -= 34;
			}

			RectTransform cellRect = createLoopCell.GetComponent<RectTransform> ();
			cellRect.offsetMin = new Vector2 (x, y - 28);
			cellRect.offsetMax = new Vector2 (x + loopWidth, y);

			x += loopWidth + 10;

			createLoopCell.transform.SetParent (SampleArea.transform, false);
		}

		float height = (y * -1f) + 52f;
		gameObject.GetComponent<LayoutElement> ().preferredHeight = height;
	}
}
