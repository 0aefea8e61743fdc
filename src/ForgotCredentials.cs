/// <summary>
/// Carries one public email field; its constructor sets nothing.
/// </summary>
public class ForgotCredentials {
	public string email;

	public ForgotCredentials() {

	}
}
