using UnityEngine;
using System.Text.RegularExpressions;
public class TextValidation : MonoBehaviour {

	private string text;

	public void ValidateCharacter()
	{
		string ProcessedReplaceText = ReplaceInvalid (GetComponent<UnityEngine.UI.InputField>().text);
		GetComponent<UnityEngine.UI.InputField>().text = ProcessedReplaceText;
	}

	public static string ReplaceInvalid(string text)
	{
		text = Regex.Replace(text, "[^a-zA-Z0-9 _-]", string.Empty);
		text = Regex.Replace(text, @"\s+", " ");
		return text;
	}
}
