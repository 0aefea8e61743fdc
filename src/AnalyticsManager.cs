/*
 * Sends each app event to both the Facebook SDK's app events and Unity Analytics, using the same
 * name and the same parameter dictionary in both calls. Every method is static, builds a new
 * dictionary, and sends without waiting for any result. Several methods share one event name and
 * differ only in the parameters they add, so reports have to split on those parameters.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine.Analytics;

public class AnalyticsManager
{
    /// <summary>
    /// Event-name constants used by the wrappers below. Changing one renames the event in both
    /// backends.
    /// </summary>
    public const string StartedTutorial = "fb_mobile_tutorial_start";
    public const string CreateTrack = "fb_mobile_track_new";
    public const string SaveTrack = "fb_mobile_track_save";
    public const string EditTrack = "fb_mobile_track_edit";

    public const string ExternalContent = "external";

    public static void LogTutorialStart()
    {
        var parameters = new Dictionary<string, object>();
        FB.LogAppEvent(AnalyticsManager.StartedTutorial, parameters: parameters);
        Analytics.CustomEvent(AnalyticsManager.StartedTutorial, parameters);
    }

    public static void LogTutorialComplete(bool success)
    {
        var parameters = new Dictionary<string, object>();
        // The flag is sent as a number, not a bool. For example, success=false logs fb_success=0.
        parameters["fb_success"] = success ? 1 : 0;
        FB.LogAppEvent("fb_mobile_tutorial_completion", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_tutorial_completion", parameters);
    }

    public static void LogPackDeleted(int packId, string packTitle) {
        var parameters = new Dictionary<string, object>();
        parameters["pack_id"] = packId;
        parameters["pack_title"] = packTitle;
        FB.LogAppEvent("pack_deleted", parameters: parameters);
        Analytics.CustomEvent("pack_deleted", parameters);
    }

    public static void LogPackDownloaded(int packId, string packTitle) {
        var parameters = new Dictionary<string, object>();
        parameters["pack_id"] = packId;
        parameters["pack_title"] = packTitle;
        FB.LogAppEvent("pack_downloaded", parameters: parameters);
        Analytics.CustomEvent("pack_downloaded", parameters);
    }

    /// <summary>
    /// Registration failure and completion share one event name. fb_success (0 here, 1 below) tells
    /// them apart, and reason or fb_registration_method says why or how.
    /// </summary>
    public static void LogRegistrationFailure(string reason)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_success"] = 0;
        parameters["reason"] = reason;
        FB.LogAppEvent("fb_mobile_complete_registration", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_complete_registration", parameters);
    }

    public static void LogRegistrationComplete(string method)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_success"] = 1;
        parameters["fb_registration_method"] = method;
        FB.LogAppEvent("fb_mobile_complete_registration", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_complete_registration", parameters);
    }

    public static void LogChartLoaded(string chart) {
        var parameters = new Dictionary<string, object>();
        // Chart views, track plays, track listens and pack details all use fb_mobile_content_view.
        // Only fb_content_type ("chart", "track_play", "track_listen", "pack") separates them.
        parameters["fb_content_id"] = chart;
        parameters["fb_content_type"] = "chart";
        FB.LogAppEvent("fb_mobile_content_view", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_content_view", parameters);
    }

    public static void LogTrackPlay(int trackId) {
        var parameters = new Dictionary<string, object>();
        // fb_content_id is an int here but a string for charts, so its type depends on the content
        // type.
        parameters["fb_content_id"] = trackId;
        parameters["fb_content_type"] = "track_play";
        FB.LogAppEvent("fb_mobile_content_view", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_content_view", parameters);
    }

    public static void LogTrackListen(int trackId) {
        var parameters = new Dictionary<string, object>();
        parameters["fb_content_id"] = trackId;
        parameters["fb_content_type"] = "track_listen";
        FB.LogAppEvent("fb_mobile_content_view", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_content_view", parameters);
    }

    /// <summary>
    /// General form of the content-view event. LogPackDetail calls it with type "pack" and the
    /// pack's Id.
    /// </summary>
    public static void LogContentView(string type, object content)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_content_id"] = content;
        parameters["fb_content_type"] = type;
        FB.LogAppEvent("fb_mobile_content_view", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_content_view", parameters);
    }

    public static void LogRatingShown()
    {
        var parameters = new Dictionary<string, object>();
        FB.LogAppEvent("fb_mobile_rate", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_rate", parameters);
    }

    public static void LogPackDetail(Pack pack) {
        AnalyticsManager.LogContentView("pack", pack.Id);
    }

    public static void LogAddToCart(Pack pack)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_content_type"] = "pack";
        // Uses the pack's numeric Id. The checkout and purchase events below take the store
        // product ID string instead, so fb_content_id does not match across this funnel.
        parameters["fb_content_id"] = pack.Id;
        FB.LogAppEvent("fb_mobile_add_to_cart", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_add_to_cart", parameters);
    }

    public static void LogStartCheckout(string productId)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_content_type"] = "pack";
        parameters["fb_content_id"] = productId;
        FB.LogAppEvent("fb_mobile_initiated_checkout", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_initiated_checkout", parameters);
    }

    /// <summary>
    /// IAPManagerScript calls this with true from ProcessPurchase and with false from
    /// OnPurchaseFailed.
    /// </summary>
    public static void LogPurchase(string productId, bool success)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_content_type"] = "pack";
        parameters["fb_content_id"] = productId;
        parameters["fb_success"] = success ? 1 : 0;
        FB.LogAppEvent("fb_mobile_purchase", parameters: parameters);
        Analytics.CustomEvent("fb_mobile_purchase", parameters);
    }

    public static void LogNewTrack()
    {
        var parameters = new Dictionary<string, object>();
        FB.LogAppEvent(AnalyticsManager.CreateTrack, parameters: parameters);
        Analytics.CustomEvent(AnalyticsManager.CreateTrack, parameters);
    }

    public static void LogSaveTrack(Track track)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_content_type"] = "track";
        parameters["fb_content_id"] = track.Id;
        // Only save events carry track_length; edit events send just the type and the id.
        parameters["track_length"] = track.Length;

        FB.LogAppEvent(AnalyticsManager.SaveTrack, parameters: parameters);
        Analytics.CustomEvent(AnalyticsManager.SaveTrack, parameters);
    }

    public static void LogEditTrack(Track track)
    {
        var parameters = new Dictionary<string, object>();
        parameters["fb_content_type"] = "track";
        parameters["fb_content_id"] = track.Id;

        FB.LogAppEvent(AnalyticsManager.EditTrack, parameters: parameters);
        Analytics.CustomEvent(AnalyticsManager.EditTrack, parameters);
    }
}
