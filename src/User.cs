/*
 * Holds an account record in two forms: lowercase public fields in the [Serializable] shape, and
 * PascalCase properties over them, with Id as the SQLite primary key. Registration time is kept
 * apart in a nullable DateTime that starts at construction time. FixRegisteredAt parses the
 * registered_at string into it when one is present, and ShouldShowRatePopup measures elapsed days
 * from it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using SQLite4Unity3d;

[Serializable]
public class User
{
	public int id;
	public string username;
	public string password;
	public bool agree_terms;
	public string registered_at;
	public bool has_rated;
	public string djay_name;
	public string first_name;
	public string last_name;
	public string access_token;

	private DateTime? _registeredAt;

	public bool is_virgin = true;

	public User() {
		// Setting a value here means the RegisteredAt getter's .Value has something to return even
		// when registered_at is never parsed.
		_registeredAt = DateTime.Now;
	}

	[PrimaryKey]
	public int Id
	{
		set { this.id = value; }
		get { return this.id; }
	}
	public string Username
	{
		set { this.username = value; }
		get { return this.username; }
	}
	public bool AgreeTerms
	{
		set { this.agree_terms = value; }
		get { return this.agree_terms; }
	}
	public DateTime RegisteredAt
	{
		set { _registeredAt = value;  }
		get { return _registeredAt.Value; }
	}
	public bool HasRated
	{
		set { this.has_rated = value; }
		get { return this.has_rated; }
	}
	public bool IsVirgin
	{
		set { this.is_virgin = value; }
		get { return this.is_virgin; }
	}
	public string DjayName
	{
		set { this.djay_name = value; }
		get { return this.djay_name; }
	}
	public string FirstName
	{
		set { this.first_name = value; }
		get { return this.first_name; }
	}
	public string LastName
	{
		set { this.last_name = value; }
		get { return this.last_name; }
	}
  
	public void FixRegisteredAt() {
		if ( this.registered_at != null && this.registered_at.Length > 0 ) {
			// Convert.ToDateTime parses with the current culture and throws FormatException on
			// text it cannot read.
			this._registeredAt = Convert.ToDateTime(this.registered_at);
		}
	}


  public override string ToString()
  {
    return string.Format("[User: Id={0}, Username={1}, AgreeTerms={2}]", Id, Username, AgreeTerms);
  }


  public bool ShouldShowRatePopup()
  {
    // Registered three days ago and not rated gives true; exactly two days gives false, because
    // the test is strictly greater.
    return DateTime.Now.Subtract(RegisteredAt).TotalDays > 2 && !HasRated;
  }
}
