/*
 * Stores one filter pattern in SQLite.
 */
using System;
using SQLite4Unity3d;

[Serializable]
public class Profanity {
	public Profanity() {

	}

	public Profanity(string match) {
		Match = match;
	}

	[PrimaryKey][AutoIncrement]
	public int Id { get; set; } 
	public string Match { get; set; }

	public bool Matches(string text) {
		// Match is a case-insensitive regex that is not anchored, so the pattern bad also matches
		// Badge.
		return System.Text.RegularExpressions.Regex.IsMatch(text, Match, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
	}
}
