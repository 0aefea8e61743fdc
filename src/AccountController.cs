/*
 * Drives the account screen, switching among the login, profile, forgot-password and recovery
 * panels in response to button taps, login and logout events and a stored recovery token. Panel
 * state follows the UserModel on the main camera, and login and logout arrive as EventManager
 * broadcasts that it listens for only while enabled. Password reset and recovery requests go to
 * UserModel with callbacks, and each request is bracketed by loading.show and loading.hide events
 * so a loading indicator covers the wait.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AccountController : MonoBehaviour
{
    private UserModel userModel = null;
    private UnityAction userLoggedInListener = null;
    private UnityAction userLoggedoutListener = null;

    public GameObject loginPanel = null;
    public GameObject profilePanel = null;
    public GameObject forgotPanel = null;

    public GameObject resetEmailField = null;
    public GameObject settingsPanel = null;

    public GameObject recoverPanel = null;
    public GameObject recoverCodeInput = null;
    public GameObject recoverPasswordInput = null;

    public GameObject forgotPopup = null;
    public GameObject errorText = null;

    public void Awake()
    {
        // The model is taken from the main camera, so a camera tagged MainCamera that carries a
        // UserModel must exist by the time Awake runs.
        userModel = Camera.main.GetComponent<UserModel>();
        // Both delegates are built once here so that OnEnable and OnDisable register and remove
        // the same instances.
        userLoggedInListener = new UnityAction(UserLoggedIn);
        userLoggedoutListener = new UnityAction(UserLoggedOut);
    }

    public void OnEnable()
    {
        EventManager.StartListening("user.login", userLoggedInListener);
        EventManager.StartListening("user.logout", userLoggedoutListener);

        settingsPanel.SetActive(false);
        forgotPanel.SetActive(false);
        errorText.SetActive(false);

        // A pending recovery token takes priority over login state. It opens the recovery panel
        // with the code prefilled, then deletes the key so the next enable falls through to the
        // login or profile choice.
        if (PlayerPrefs.HasKey("forgot.token")) {
          recoverPanel.SetActive(true);
          loginPanel.SetActive(false);
          profilePanel.SetActive(false);

          recoverCodeInput.GetComponent<InputField>().text = PlayerPrefs.GetString("forgot.token");

          PlayerPrefs.DeleteKey("forgot.token");
          // Save writes the deletion to disk at once rather than leaving it until the application
          // quits.
          PlayerPrefs.Save();
        } else if (userModel.IsLoggedIn()) {          
            recoverPanel.SetActive(false);
            loginPanel.SetActive(false);
            profilePanel.SetActive(true);
        } else {
            recoverPanel.SetActive(false);
            loginPanel.SetActive(true);
            profilePanel.SetActive(false);
        }
    }

    public void OnDisable()
    {
        EventManager.StopListening("user.login", userLoggedInListener);
        EventManager.StopListening("user.logout", userLoggedoutListener);
    }

    public void UserLoggedIn()
    {
        loginPanel.SetActive(false);
        profilePanel.SetActive(true);
    }

    public void UserLoggedOut()
    {
        loginPanel.SetActive(true);
        profilePanel.SetActive(false);
    }

    public void ForgotButtonTapped()
    {
      forgotPanel.SetActive(true);
      loginPanel.SetActive(false);
      forgotPopup.SetActive(false);
    }

    public void LoginButtonTapped()
    {
      loginPanel.SetActive(true);
      forgotPanel.SetActive(false);
      recoverPanel.SetActive(false);
    }

    public void ResetPassword()
    {
      string email = resetEmailField.GetComponent<InputField>().text;
      // An empty field sends no request and shows no feedback.
      if(email != string.Empty) {
        EventManager.TriggerEvent("loading.show");
        userModel.ResetPassword(email, delegate (bool success) {
          if(success) {
            resetEmailField.GetComponent<InputField>().text = string.Empty;
          }
          // The popup appears whether or not the request succeeded; only a success clears the
          // typed address.
          forgotPopup.SetActive(true);
          EventManager.TriggerEvent("loading.hide");
        });
      }
    }

    public void RecoverButtonTapped()
    {
      forgotPanel.SetActive(false);
      forgotPopup.SetActive(false);
      recoverPanel.SetActive(true);
    }

    public void UpdatePassword()
    {
      string code = recoverCodeInput.GetComponent<InputField>().text;
      string password = recoverPasswordInput.GetComponent<InputField>().text;

      // The checks run in order. Blank fields return silently, then a length under 6 (for example
      // 'Ab1', which has 3 characters) shows an error, and only after that is the strength score
      // checked.
      if(code == string.Empty || password == string.Empty) return;
      if(password.Length < 6) {
        errorText.GetComponent<Text>().text = "Password must be at least 6 letters";
        AnalyticsManager.LogRegistrationFailure("password.short");
        errorText.SetActive(true);
        return;
      }

      // Blank, VeryWeak and Weak scores reject the password. Any other score hides an error left
      // from an earlier attempt and carries on.
      switch (PasswordAdvisor.CheckStrength(password))
      {
        case PasswordScore.Blank:
        case PasswordScore.VeryWeak:
        case PasswordScore.Weak:
          errorText.GetComponent<Text>().text = "Password must contain uppercase and numbers";
          AnalyticsManager.LogRegistrationFailure("password.weak");
          errorText.SetActive(true);
          return;
        default:
          errorText.SetActive(false);
          break;
      }

      // The password field is cleared before the request is sent, and a successful callback clears
      // both fields. Either way, the view returns to the login panel.
      recoverPasswordInput.GetComponent<InputField>().text = string.Empty;
      EventManager.TriggerEvent("loading.show");
      userModel.RecoverPassword(code, password, delegate (bool success) {
        if(success) {
          recoverCodeInput.GetComponent<InputField>().text = string.Empty;
          recoverPasswordInput.GetComponent<InputField>().text = string.Empty;
        }
        loginPanel.SetActive(true);
        forgotPanel.SetActive(false);
        recoverPanel.SetActive(false);
        EventManager.TriggerEvent("loading.hide");
      });
    }
}
