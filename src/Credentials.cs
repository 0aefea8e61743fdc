/// <summary>
/// Access and refresh token pair that Client converts to and from JSON.
/// </summary>
[System.Serializable]
public class Credentials {
	public string access_token;
	public string refresh_token;

	public Credentials() {
	}

	public Credentials(string access, string refresh) {
		access_token = access;
		refresh_token = refresh;
	}
}
