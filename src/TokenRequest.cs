/// <summary>
/// grant_type defaults to password; Client's refresh call overrides it with refresh_token.
/// </summary>
public class TokenRequest {
	public string username;
	public string password;
	public string refresh_token;
	public string grant_type = "password";
}
