/*
 * Sets the global frame rate and background running, initializes the Facebook SDK, and turns
 * application pause and focus changes into app.wake, app.sleep, app.focus and app.blur events for
 * other listeners.
 */
using Facebook.Unity;
using UnityEngine;

public class AppController : MonoBehaviour
{
    private void Awake()
    {
        Application.targetFrameRate = 60;
        Application.runInBackground = true;

        if (!FB.IsInitialized)
        {
          FB.Init(delegate() {
            FB.ActivateApp();

            if(FB.IsLoggedIn) {
            }
          }, delegate (bool isGameShown) {
            // While the SDK shows its own interface over the game, a timeScale of 0 freezes
            // time-based gameplay; it returns to 1 when the game is shown again.
            if (isGameShown)
              Time.timeScale = 1;
            else
              Time.timeScale = 0;
          });
        }
        else
        {
          FB.ActivateApp();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
      if(pauseStatus == false) {
        EventManager.TriggerEvent("app.wake");

        // On resume the SDK is initialized first if needed, so ActivateApp runs in both branches.
        if (FB.IsInitialized) {
          FB.ActivateApp();
        } else {
          FB.Init(delegate() {
            FB.ActivateApp();
          });
        }
      } else {
        EventManager.TriggerEvent("app.sleep");
      }
    }

    void OnApplicationFocus(bool focusStatus) {
      Application.runInBackground = true;

      if(focusStatus == true) {
        EventManager.TriggerEvent("app.focus");
      } else {
        EventManager.TriggerEvent("app.blur");
      }
    }
}
