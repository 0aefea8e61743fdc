/*
 * Runs a rating dialog over a dimmed overlay on this object's Image. The star methods set
 * numberOfStars, and RateIt sends low scores to a feedback panel and high scores to the platform's
 * store review page. Panels move by tweening anchoredPosition x: 0 is on screen and 456 is the
 * parking spot on the right, from which ShowAppRating slides in. LowRating, HighRating and
 * NoThanks mark the current user as having rated. SendFeedback closes the feedback panel and
 * submits the stars and typed message through a component on the main camera.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DigitalRuby.Tween;
using UnityEngine.Networking;

public class RateTheApp : MonoBehaviour
{
    public GameObject star2;
    public GameObject star3;
    public GameObject star4;
    public GameObject star5;

    public Sprite starOff;
    public Sprite starOn;

    public GameObject ratingPanel;
    public GameObject feedbackPanel;

    public GameObject feedbackMessage;

    /// <summary>
    /// Starts at five, so rating without touching a star counts as high. The star methods keep the
    /// value between 1 and 5.
    /// </summary>
    private int numberOfStars = 5;

    public void ShowAppRating()
    {
        Image overlay = gameObject.GetComponent<Image>();
        // The overlay starts fully transparent and fades to 80% black over 0.4 s.
        overlay.color = new Color(0, 0, 0, 0);
        overlay.enabled = true;
        overlay.gameObject.Tween("RateFadeIn", new Color(0, 0, 0, 0), new Color(0, 0, 0, 0.8f), 0.4f, TweenScaleFunctions.Linear, c => {
            overlay.color = c.CurrentValue;
        });

        RectTransform ratingPanelRect = ratingPanel.GetComponent<RectTransform>();
        // Slides from wherever the panel sits to x = 0, keeping its y. Every closing path leaves
        // it at 456, so it enters from the right.
        ratingPanel.Tween("RateSlideIn", ratingPanelRect.anchoredPosition, new Vector2(0, ratingPanelRect.anchoredPosition.y), 0.4f, TweenScaleFunctions.CubicEaseOut, t => {
            ratingPanelRect.anchoredPosition = t.CurrentValue;
        });
    }

    public void RateIt()
    {
        // Two stars or fewer, for example 2, go to LowRating; three or more, for example 3, go to
        // HighRating.
        if (numberOfStars <= 2)
        {
            LowRating();
        }
        else if (numberOfStars >= 3)
        {
            HighRating();
        }
    }

    public void LowRating()
    {
        UpdateUser();
        RectTransform ratingPanelRect = ratingPanel.GetComponent<RectTransform>();
        RectTransform feedbackPanelRect = feedbackPanel.GetComponent<RectTransform>();
        // The rating panel leaves to the left (-456) and, once done, jumps to 456 so the next
        // ShowAppRating enters from the right again. Meanwhile the feedback panel is activated and
        // slides to 0, and the overlay stays dark.
        ratingPanel.Tween("RateSlideOut", ratingPanelRect.anchoredPosition, new Vector2(-456, ratingPanelRect.anchoredPosition.y), 0.4f, TweenScaleFunctions.CubicEaseIn, t =>
        {
            ratingPanelRect.anchoredPosition = t.CurrentValue;
        }, t =>
        {
            ratingPanelRect.anchoredPosition = new Vector2(456, ratingPanelRect.anchoredPosition.y);
        });
        feedbackPanel.SetActive(true);
        feedbackPanel.Tween("FeedbackSlideIn", feedbackPanelRect.anchoredPosition, new Vector2(0, feedbackPanelRect.anchoredPosition.y), 0.4f, TweenScaleFunctions.CubicEaseIn, t =>
        {
            feedbackPanelRect.anchoredPosition = t.CurrentValue;
        });
    }

    /// <summary>
    /// After the panel has slid out, opens the store review page on Android or iPhone. On other
    /// platforms nothing is opened.
    /// </summary>
    public void HighRating()
    {
        UpdateUser();
        Image overlay = gameObject.GetComponent<Image>();
        overlay.gameObject.Tween("RateFadeOut", new Color(0, 0, 0, 0.8f), new Color(0, 0, 0, 0), 0.4f, TweenScaleFunctions.Linear, c => {
            overlay.color = c.CurrentValue;
        }, c => {
            // Disabling the Image once the fade reaches full transparency removes the overlay
            // entirely.
            overlay.enabled = false;
        });

        RectTransform ratingPanelRect = ratingPanel.GetComponent<RectTransform>();
        ratingPanel.Tween("RateSlideOut", ratingPanelRect.anchoredPosition, new Vector2(456, ratingPanelRect.anchoredPosition.y), 0.4f, TweenScaleFunctions.CubicEaseIn, t =>
        {
            ratingPanelRect.anchoredPosition = t.CurrentValue;
        }, c => 
        {
            ratingPanelRect.anchoredPosition = new Vector2(456, ratingPanelRect.anchoredPosition.y);
            if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL("market://details?id=com.examplestudio.REMX");
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Application.OpenURL("itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=YOUR_APP_STORE_ID&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software&action=write-review");
            }
        });
    }

    /// <summary>
    /// Closes the dialog the same way HighRating does, fading the overlay and parking the panel at
    /// 456, but opens no store page. The user is still marked as rated.
    /// </summary>
    public void NoThanks()
    {
        UpdateUser();

        Image overlay = gameObject.GetComponent<Image>();
        overlay.gameObject.Tween("RateFadeOut", new Color(0, 0, 0, 0.8f), new Color(0, 0, 0, 0), 0.4f, TweenScaleFunctions.Linear, c => {
            overlay.color = c.CurrentValue;
        }, c => {
            overlay.enabled = false;
        });

        RectTransform ratingPanelRect = ratingPanel.GetComponent<RectTransform>();
        ratingPanel.Tween("RateSlideOut", ratingPanelRect.anchoredPosition, new Vector2(456, ratingPanelRect.anchoredPosition.y), 0.4f, TweenScaleFunctions.CubicEaseIn, t => 
        {
            ratingPanelRect.anchoredPosition = t.CurrentValue;
        }, c =>
        {
            ratingPanelRect.anchoredPosition = new Vector2(456, ratingPanelRect.anchoredPosition.y);
        });
    }

    /// <summary>
    /// The rating panel is already off screen after LowRating, so it is snapped to 456 without
    /// animation. The feedback panel slides to 456 and is deactivated when it arrives.
    /// </summary>
    public void SendFeedback()
    {
        RectTransform ratingPanelRect = ratingPanel.GetComponent<RectTransform>();
        RectTransform feedbackPanelRect = feedbackPanel.GetComponent<RectTransform>();
        ratingPanelRect.anchoredPosition = new Vector2(456, ratingPanelRect.anchoredPosition.y);
        feedbackPanel.Tween("FeedbackSlideOut", feedbackPanelRect.anchoredPosition, new Vector2(456, feedbackPanelRect.anchoredPosition.y), 0.4f, TweenScaleFunctions.CubicEaseIn, t =>
        {
            feedbackPanelRect.anchoredPosition = t.CurrentValue;
        }, c =>
        {
            feedbackPanel.SetActive(false);
        });

        Image overlay = gameObject.GetComponent<Image>();
        overlay.gameObject.Tween("RateFadeOut", new Color(0, 0, 0, 0.8f), new Color(0, 0, 0, 0), 0.4f, TweenScaleFunctions.Linear, c =>
        {
            overlay.color = c.CurrentValue;
        }, c =>
        {
            // Submission waits for the overlay fade to finish. The star count and the input
            // field's text are sent, and the loading overlay is hidden in the callback whether or
            // not the request succeeded.
            overlay.enabled = false;
            EventManager.TriggerEvent("loading.show");
            Zendesk zendesk = Camera.main.GetComponent<Zendesk>();
            zendesk.ReportRating(numberOfStars, feedbackMessage.GetComponent<InputField>().text, (request, success) =>
            {
                EventManager.TriggerEvent("loading.hide");
            });
        });
    }

    /// <summary>
    /// Only stars 2 to 5 are switched here. The first star's sprite is never changed, so it stays
    /// as set in the scene.
    /// </summary>
    public void OneStar()
    {
        star2.GetComponent<Image>().sprite = starOff;
        star3.GetComponent<Image>().sprite = starOff;
        star4.GetComponent<Image>().sprite = starOff;
        star5.GetComponent<Image>().sprite = starOff;
        numberOfStars = 1;
    }

    public void TwoStar()
    {
        star2.GetComponent<Image>().sprite = starOn;
        star3.GetComponent<Image>().sprite = starOff;
        star4.GetComponent<Image>().sprite = starOff;
        star5.GetComponent<Image>().sprite = starOff;
        numberOfStars = 2;
    }

    public void ThreeStar()
    {
        star2.GetComponent<Image>().sprite = starOn;
        star3.GetComponent<Image>().sprite = starOn;
        star4.GetComponent<Image>().sprite = starOff;
        star5.GetComponent<Image>().sprite = starOff;
        numberOfStars = 3;
    }

    public void FourStar()
    {
        star2.GetComponent<Image>().sprite = starOn;
        star3.GetComponent<Image>().sprite = starOn;
        star4.GetComponent<Image>().sprite = starOn;
        star5.GetComponent<Image>().sprite = starOff;
        numberOfStars = 4;
    }

    public void FiveStar()
    {
        star2.GetComponent<Image>().sprite = starOn;
        star3.GetComponent<Image>().sprite = starOn;
        star4.GetComponent<Image>().sprite = starOn;
        star5.GetComponent<Image>().sprite = starOn;
        numberOfStars = 5;
    }

    /// <summary>
    /// Sets HasRated on the current user and saves it through the user model without a completion
    /// callback.
    /// </summary>
    public void UpdateUser()
    {
        UserModel userModel = Camera.main.GetComponent<UserModel>();
        User user = userModel.currentUser;
        user.HasRated = true;
        userModel.Save(user, null);
    }
}
