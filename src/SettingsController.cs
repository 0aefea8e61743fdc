/*
 * Lets the user edit display name, email and password. OnEnable fills the fields from the current
 * user on the main camera's UserModel and subscribes to settings.close. UpdateButtonTapped clears
 * the error markers and validates the fields. Only when none fail does it write the values into
 * the current user and save through UserModel, showing the loading state until the save callback
 * runs. Closing slides the panel off the canvas's left edge and deactivates it when the tween
 * ends.
 */
using UnityEngine;

using UnityEngine.UI;
using DigitalRuby.Tween;

public class SettingsController : MonoBehaviour {
	public GameObject dJName;
	public GameObject emailAddress;
	public GameObject password;
    UnityEngine.Events.UnityAction closeSettingsMenu;

    public GameObject djNameError;
    public GameObject emailError;
    public GameObject passwordError;
    public GameObject generalError;
    public Canvas mainCanvas;

	// Use this for initialization
	public void Awake () {
		// The delegate is stored so that OnDisable removes the same instance OnEnable added.
		closeSettingsMenu = new UnityEngine.Events.UnityAction(CloseButtonTapped);
	}

	public void OnEnable() {
		EventManager.StartListening("settings.close", closeSettingsMenu);
		if (gameObject.activeSelf) {
			UserModel userModel = Camera.main.GetComponent<UserModel>();
			emailAddress.GetComponent<InputField>().text = userModel.currentUser.Username;
			dJName.GetComponent<InputField>().text = userModel.currentUser.DjayName;
		}
	}

	public void OnDisable() {
		EventManager.StopListening("settings.close", closeSettingsMenu);
	}

	public void UpdateButtonTapped () {
        // Every check runs even after one fails, so all invalid fields show their markers at once.
        bool error = false;

        djNameError.SetActive(false);
        emailError.SetActive(false);
        passwordError.SetActive(false);
        generalError.SetActive(false);

        string djName = dJName.GetComponent<InputField>().text;
        string email = emailAddress.GetComponent<InputField>().text;
        string newPassword = password.GetComponent<InputField>().text;

        if (djName.Length == 0) {
            djNameError.SetActive(true);
            error = true;
        }

        if (email.Length == 0) {
            emailError.SetActive(true);
            error = true;
        }

        // The ProfanityFilter must be on the main camera. A flagged name shows the same marker as
        // an empty name.
        if (Camera.main.GetComponent<ProfanityFilter>().CheckForProfanity(djName)) {
            djNameError.SetActive(true);
            error = true;
        }

        // An empty password skips both password checks.
        if (newPassword.Length > 0) {
            // For example, "abc" fails this length check and still goes through the strength check
            // below.
            if (newPassword.Length < 6) {
                passwordError.SetActive(true);
                error = true;
            }
            
            PasswordScore passwordStrength = PasswordAdvisor.CheckStrength(newPassword);
            switch (passwordStrength) {
                case PasswordScore.Blank:
                case PasswordScore.VeryWeak:
                case PasswordScore.Weak:
                    passwordError.SetActive(true);
                    error = true;
                    break;
                default:
					passwordError.SetActive(false);
                    break;
            }
        }

        if (!error) {
            UserModel userModel = Camera.main.GetComponent<UserModel>();
            User user = userModel.currentUser;
            user.DjayName = djName;
            user.Username = email;
            user.password = newPassword;

            EventManager.TriggerEvent("loading.show");
            // On success the track model gets the new artist name; on failure the general marker
            // shows. loading.hide is sent in both cases.
            userModel.Save(user, delegate (bool success){
                if (success) {
                    TrackModel trackModel = Camera.main.GetComponent<TrackModel>();
                    trackModel.UpdateArtistName(user);
                }
                else {
                    generalError.SetActive(true);
                }
                EventManager.TriggerEvent("loading.hide");
            });
        }
    }

    public void CloseButtonTapped() {
        // The canvas width is the slide distance, so the panel ends just past the left edge: a
        // 1080-wide canvas moves it to x=-1080.
        float screenSize = mainCanvas.GetComponent<RectTransform>().rect.size.x;
        RectTransform settingsRect = gameObject.GetComponent<RectTransform>();

        gameObject.Tween("HideSettings", settingsRect.anchoredPosition, new Vector2(-screenSize,0.0f), 0.2f, DigitalRuby.Tween.TweenScaleFunctions.CubicEaseIn,
            delegate(DigitalRuby.Tween.ITween<Vector2> t){
                // Progress
                settingsRect.anchoredPosition = t.CurrentValue;
            },
            delegate(DigitalRuby.Tween.ITween<Vector2> t){
                // Completion
                gameObject.SetActive(false);
            });
    }

    public void TermsButtonTapped() {
        Application.OpenURL("https://app.example/terms.html");
    }
}
