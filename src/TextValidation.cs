/*
 * Cleans an InputField's text so it holds only ASCII letters, digits, spaces, underscores and
 * hyphens. Each remaining run of whitespace becomes a single space.
 */
using UnityEngine;
using System.Text.RegularExpressions;
public class TextValidation : MonoBehaviour {

	private string text;

	public void ValidateCharacter()
	{
		GetComponent<UnityEngine.UI.InputField>().text = ReplaceInvalid (GetComponent<UnityEngine.UI.InputField>().text);
	}

	public static string ReplaceInvalid(string text)
	{
		text = Regex.Replace(text, "[^a-zA-Z0-9 _-]", string.Empty);
		text = Regex.Replace(text, @"\s+", " ");
		return text;
	}
}
