/*
 * Holds the signed-in user, stored as JSON under the PlayerPrefs key CurrentUser, and talks to the
 * account endpoints through Client. Sign-in clears credentials, posts, stores the returned
 * credentials, fetches the account and only then raises user.login. Each later local change to the
 * user goes through RefreshCurrentUser, which saves it and raises user.update. TrackModel reacts
 * to the login and logout events.
 */
using UnityEngine;
using SQLite4Unity3d;
using System;

public class UserModel : MonoBehaviour {
    
  // Members
  public User currentUser;

  public void Awake () {
    if (PlayerPrefs.HasKey ("CurrentUser")) {
        string json = PlayerPrefs.GetString ("CurrentUser");
        currentUser = JsonUtility.FromJson<User> (json);
        currentUser.FixRegisteredAt ();
    } else {
      currentUser = new User ();
    }
  }

  // Getters
  public bool IsLoggedIn () {
    // Both are needed: credentials with a user Id of 0, as before GetAccount has filled in the
    // user, count as logged out.
    return Client.HasCredentials () && currentUser.Id != 0;
  }

  // Join A User
  public void Register(User user, Action<bool> onComplete) {
    user.AgreeTerms = true;

    Client.Post ("/security/account", user, (String request, bool success) => {
      if (success) {
        PlayerPrefs.SetString("AchievementUnlocked", "register");
        EventManager.TriggerEvent("achievement.unlock");
        AnalyticsManager.LogRegistrationComplete("email");
        // The new account is signed in with the username as the email, and the caller's onComplete
        // receives the login result instead of the registration one.
        Login (user.username, user.password, onComplete);
      }
      else if (onComplete != null) onComplete (false);
    });
  }

  public void ResetPassword(string email, Action<bool> onComplete) {
    Client.ClearCredentials();

    var creds = new ForgotCredentials();
    creds.email = email;

    Client.Post ("/security/forgot", creds, (String request, bool success) => {
      // onComplete is invoked unconditionally here, so it must not be null, unlike in Login.
      onComplete (success);
    });
  }

  public void RecoverPassword(string code, string password, Action<bool> onComplete) {
    Client.ClearCredentials();

    var creds = new RecoverCredentials();
    creds.token = code;
    creds.password = password;

    Client.Post ("/security/reset", creds, (String request, bool success) => {
      onComplete (success);
    });
  }

  public void Login (string email, string password, Action<bool> onComplete) {
    var tokenRequest = new TokenRequest ();
    tokenRequest.username = email;
    tokenRequest.password = password;

    Client.ClearCredentials ();
    Client.Post ("/security/token", tokenRequest, (String request, bool loginSuccess) => {
      if (loginSuccess) {
        Client.SetCredentials (request);

        GetAccount (() => {
          EventManager.TriggerEvent ("user.login");
        });
      }

      // onComplete runs straight from the token reply without waiting for GetAccount, so
      // currentUser may not hold the fetched account yet. user.login fires after the fetch,
      // whether or not it succeeds.
      if (onComplete != null) onComplete (loginSuccess);
    });
  }

  public void LoginWithFacebook (string accessToken, Action<bool> onComplete) {
    var tokenRequest = new TokenRequest ();
    tokenRequest.username = "facebook";
    tokenRequest.password = accessToken;

    Client.ClearCredentials ();
    Client.Post ("/security/facebook", tokenRequest, (String request, bool loginSuccess) => {
      if (loginSuccess) {
        Client.SetCredentials (request);

        GetAccount (() => {
          EventManager.TriggerEvent ("user.login");
        });
      }

      if (onComplete != null) onComplete (loginSuccess);

      // Logged for every reply, including failed ones.
      AnalyticsManager.LogRegistrationComplete("facebook");
    });
  }

  public void Logout () {
    Client.ClearCredentials ();
    // After this currentUser is null, and DeleteAll also removes the stored CurrentUser along with
    // every other preference.
    currentUser = null;

    var dbConn = DataService.GetConnection ();
    dbConn.CreateTable<User> ();

    // Clear all the player stuff
    PlayerPrefs.DeleteAll();

    // Remove any downloads
    DownloadManager.Clear ();

    EventManager.TriggerEvent ("user.logout");
  }

  public void GetAccount (Action onComplete) {
    Client.Get("/security/account", (String request, bool success) => {
      if (success)
      {
        var oldUser = currentUser;
        currentUser = JsonUtility.FromJson<User>(request);
        currentUser.AgreeTerms = true;
        currentUser.FixRegisteredAt();
        
        // Preserve if you are a virgin or not
        if (oldUser != null && !oldUser.IsVirgin) {
            currentUser.IsVirgin = oldUser.IsVirgin;
        }
        
        RefreshCurrentUser();
      }

      if (onComplete != null) onComplete ();
    });
  }

  public void Save(User user, Action<bool> onComplete) {
    Client.Put ("/security/account", user, (string request, bool success) => {
      if (success)
      {
        var oldUser = currentUser;
        currentUser = JsonUtility.FromJson<User>(request);
        currentUser.AgreeTerms = true;
        currentUser.FixRegisteredAt();
        // Unlike GetAccount, Save copies IsVirgin from the old user whatever its value.
        if (oldUser != null) currentUser.IsVirgin = oldUser.IsVirgin;
        RefreshCurrentUser();
      }

      if (onComplete != null) onComplete (success);
    });
  }

  public void AcceptTerms() {
    currentUser.AgreeTerms = true;
    RefreshCurrentUser();
  }

  public void CompleteFTUE(bool skipped = false) {
    currentUser.IsVirgin = false;
    AnalyticsManager.LogTutorialComplete(!skipped);
    // Saves locally and, when logged in, also sends the user to the server with no callback.
    StoreCurrentUser();
  }

  private void RefreshCurrentUser () {
    var json = JsonUtility.ToJson (currentUser);

    PlayerPrefs.SetString ("CurrentUser", json);
    PlayerPrefs.Save ();

    EventManager.TriggerEvent ("user.update");
  }

  private void StoreCurrentUser () {
    RefreshCurrentUser();

    if (IsLoggedIn()) Save(currentUser, null);
  }
}
