/*
 * Reports whether the text matches any row of the Profanity table, checking rows in turn and
 * stopping at the first match.
 */
using UnityEngine;
using SQLite4Unity3d;

public class ProfanityFilter : MonoBehaviour
{
	public bool CheckForProfanity (string text)
	{
		SQLiteConnection connection = DataService.GetConnection ();
		var profanityTable = connection.Table<Profanity> ();
		foreach (var prof in profanityTable) {
			if (prof.Matches (text)) {
				return true;
			}
		}
		return false;
	}
	
	
}
