/// <summary>
/// Carries token and password as public fields; the constructor sets nothing.
/// </summary>
public class RecoverCredentials {
	public string token;
	public string password;

	public RecoverCredentials() {
	}
}
