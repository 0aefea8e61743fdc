/*
 * Handles the sign-in screen: Facebook login, email and password login, and registration. Each of
 * these raises the shared loading overlay through EventManager and reports failures in one error
 * text. Credentials go to the UserModel found on Camera.main. After a successful login, the user's
 * tracks are loaded through TrackModel before the overlay is hidden. Registration checks the input
 * locally and logs each rejection reason to analytics before sending anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Facebook.Unity;

class LoginController : MonoBehaviour
{
	private UserModel userModel;
	public GameObject usernameLoginField;
	public GameObject passwordLoginField;
	public GameObject errorText;

	public void Awake()
	{
		userModel = Camera.main.GetComponent<UserModel>();
	}

	public void LoginWithFacebook()
	{
		EventManager.TriggerEvent("loading.show");
		errorText.SetActive(false);
		List<string> permissions = new List<string>();
		permissions.Add("public_profile");
		permissions.Add("email");
		// Only the public_profile and email read permissions are requested. Both a result error
		// and a session that is still not logged in count as failure.
		FB.LogInWithReadPermissions(permissions, result => {
			if (result.Error != null || !FB.IsLoggedIn) {
				errorText.GetComponent<Text>().text = "Sorry, there was an error";
				errorText.SetActive(true);
				EventManager.TriggerEvent ("loading.hide");
			} else {
				// The Facebook access token string is handed to UserModel. The overlay stays up
				// through that call and, on success, through loading the user's tracks.
				userModel.LoginWithFacebook(AccessToken.CurrentAccessToken.TokenString, success => {
					if (success) {
						TrackModel tracks = Camera.main.GetComponent<TrackModel>();
						tracks.LoadMyTracks(tracksLoaded => {
							EventManager.TriggerEvent("loading.hide");
						});
					} else {
						errorText.GetComponent<Text>().text = "Sorry, we could not log you in";
						errorText.SetActive(true);
						EventManager.TriggerEvent ("loading.hide");
					}
				});
			}
		});
	}

	public void Login()
	{
		errorText.SetActive(false);
		string usernameText = usernameLoginField.GetComponent<InputField>().text;
		string passwordText = passwordLoginField.GetComponent<InputField>().text;
		// If either field is empty the method returns silently: no message is shown and the
		// overlay is never raised.
		if (usernameText != string.Empty && passwordText != string.Empty)
		{
			EventManager.TriggerEvent("loading.show");
			userModel.Login(usernameText, passwordText, success => {
				if (success) {
					usernameLoginField.GetComponent<InputField>().text = string.Empty;
					passwordLoginField.GetComponent<InputField>().text = string.Empty;

					TrackModel tracks = Camera.main.GetComponent<TrackModel>();
					tracks.LoadMyTracks(tracksLoaded => {
						EventManager.TriggerEvent("loading.hide");
					});
				} else {
					// On failure only the password field is cleared and the email is kept.
					passwordLoginField.GetComponent<InputField>().text = string.Empty;
					errorText.GetComponent<Text>().text = "Sorry, your email or password was incorrect";
					errorText.SetActive(true);
					EventManager.TriggerEvent ("loading.hide");
				}
			});
		}
	}

	public void ContentSupportButton()
	{
    Application.OpenURL("https://support.studio.example/");
	}

	public void RegisterButtonTapped()
	{
		errorText.SetActive(false);
		string usernameText = usernameLoginField.GetComponent<InputField>().text;
		string passwordText = passwordLoginField.GetComponent<InputField>().text;
		// The checks run in order and stop at the first failure, each with its own analytics
		// reason. The order is empty fields, email format, fewer than 6 characters (so abc12 stops
		// here), then a strength score of Blank, VeryWeak or Weak.
		if (usernameText == string.Empty || passwordText == string.Empty)
		{
			errorText.GetComponent<Text>().text = "Sorry, all fields are required";
			AnalyticsManager.LogRegistrationFailure("fields.missing");
			errorText.SetActive(true);
		}
		else if (!PasswordAdvisor.ValidEmail(usernameText))
		{
			errorText.GetComponent<Text>().text = "Please enter a valid email address";
			AnalyticsManager.LogRegistrationFailure("email.invalid");
			errorText.SetActive(true);
		}
		else if (passwordText.Length < 6)
		{
			errorText.GetComponent<Text>().text = "Password must be at least 6 letters";
			AnalyticsManager.LogRegistrationFailure("password.short");
			errorText.SetActive(true);
		}
		else if (PasswordAdvisor.CheckStrength(passwordText) == PasswordScore.Blank
		         || PasswordAdvisor.CheckStrength(passwordText) == PasswordScore.VeryWeak
		         || PasswordAdvisor.CheckStrength(passwordText) == PasswordScore.Weak)
		{
			errorText.GetComponent<Text>().text = "Password must contain uppercase and numbers";
			AnalyticsManager.LogRegistrationFailure("password.weak");
			errorText.SetActive(true);
		}
		else
		{
			errorText.SetActive(false);
			User user = new User();
			user.username = usernameText;
			user.password = passwordText;
			EventManager.TriggerEvent("loading.show");
			userModel.Register(user, success => {
				if (success) {
					usernameLoginField.GetComponent<InputField>().text = string.Empty;
					passwordLoginField.GetComponent<InputField>().text = string.Empty;

					EventManager.TriggerEvent("loading.hide");
				} else {
					errorText.GetComponent<Text>().text = "Sorry, your email or password was invalid";
					errorText.SetActive(true);
				}
				EventManager.TriggerEvent ("loading.hide");
			});
			// Started right after the request is sent. Five seconds later it hides the overlay and
			// shows the details error, whatever the register callback has done by then.
			StartCoroutine(WaitBeforeLoading());
		}
	}

	private IEnumerator WaitBeforeLoading()
	{
		yield return new WaitForSeconds(5.0f);
		EventManager.TriggerEvent ("loading.hide");
		errorText.GetComponent<Text>().text = "Sorry, there was an error with your details";
		errorText.SetActive(true);
	}
}
