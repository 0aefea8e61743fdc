/*
 * Configures one carousel slide from a Feature. If the feature has a link, its button is enabled
 * and wired to a navigation action. The banner image is loaded from disk, after it has been
 * downloaded if needed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using DigitalRuby.Tween;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class Slide : MonoBehaviour {

    public Button btn;

    Feature feature;

    public void ConfigureWithFeature(Feature feature)
    {
        this.feature = feature;

        if (!string.IsNullOrEmpty(feature.link))
        {
            addLinkButton(feature);
        }

        if (!feature.Downloaded)
            feature.DownloadBanner(() => { StartCoroutine(setBannerImage()); });
        else
        {
            StartCoroutine(setBannerImage());
        }
    }

    void addLinkButton(Feature feature)
    {
        btn.enabled = true;
        btn.onClick.AddListener(() =>
        {
            HubController hub = Camera.main.GetComponent<HubController>();

            // store opens the hub's third tab, create loads the create scene and external opens
            // feature.URL, each logged as a banner view. Any other link value does nothing on tap.
            switch (feature.link)
            {
                case "store":
                    AnalyticsManager.LogContentView("banner", "store");
                    hub.TabButtonTapped(hub.tabs[2]);
                    break;
                case "create":
                    AnalyticsManager.LogContentView("banner", "create");
                    hub.LoadCreateScene();
                    break;
                case "external":
                    AnalyticsManager.LogContentView("banner", "external");
                    hub.LoadExternalLink(feature.URL);
                    break;
            }

        });
    }


    IEnumerator setBannerImage()
    {
        WWW client = new WWW(feature.BannerPathOnDisk());
        while (!client.isDone)
        {
            yield return null;
        }

        // The width is a placeholder, because LoadImageIntoTexture resizes the texture to the
        // loaded image.
        Texture2D texture = new Texture2D(Screen.width, 200);
        client.LoadImageIntoTexture(texture);
        RawImage ri = gameObject.GetComponent<RawImage>();
        ri.uvRect = new Rect(0f, 0f, 1f, 1f);
        ri.texture = texture;

        client.Dispose();
        client = null;

        // The RawImage is enabled only once its texture is set, so no empty slide is drawn.
        ri.enabled = true;

        yield return null;
    }

}
