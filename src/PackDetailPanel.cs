/*
 * Shows one Pack in a panel with its cover banner, title, sample count and genre, price, buy
 * button, a scrollable loop list and a demo player. ShowWithPack is the entry point: it makes sure
 * the purchase manager knows the pack, and then updateUI fills the fields, activates the panel and
 * starts loading the cover and samples. The user model, purchase manager, pack model and demo
 * AudioSource all come from components on the main camera. Disabling the panel stops the demo and
 * restarts the carousel that updateUI paused.
 */
using System;
using System.Collections;
using SQLite4Unity3d;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class PackDetailPanel : MonoBehaviour {

    Pack pack;

    AudioSource _audioSource;
    public GameObject cover;
    public GameObject title;
    public GameObject info;
    public GameObject price;
    public GameObject buyButton;
    public GameObject sampleScroller;
    public GameObject demoButtonText;
    public GameObject popupMessageMenu;
    public GameObject loopsLoading;

    UnityAction closePackDetails;

    UserModel userModel;

    public void Awake()
    {
        // Created once so that OnEnable and OnDisable register and remove the same delegate
        // instance.
        closePackDetails = CloseButtonTapped;
        userModel = Camera.main.GetComponent<UserModel>();
    }

    // Use this for initialization
    public void Start()
    {
        _audioSource = Camera.main.GetComponent<AudioSource>();
    }

    /// <summary>
    /// OnEnable is called when the object becomes enabled and active
    /// </summary>
    public void OnEnable()
    {
        EventManager.StartListening("pack.close", closePackDetails);
    }

    /// <summary>
    /// This function is called when the behaviour becomes disabled or inactive.
    /// </summary>
    public void OnDisable()
    {
        // Stops the repeating checkForDemoEnd poll started by DemoButtonTapped, then resumes the
        // carousel that updateUI stopped.
        CancelInvoke();
        EventManager.TriggerEvent("carousel.start");
        EventManager.StopListening("pack.close", closePackDetails);

        // _audioSource is set only in Start, so it can still be null here. Otherwise the demo is
        // stopped and its clip dropped so that no demo keeps playing after the panel closes.
        if (_audioSource != null)
        {
            _audioSource.Stop();
            _audioSource.clip = null;
        }
    }

    /// <summary>
    /// If the purchase manager does not yet have this pack's product, a loading overlay is shown
    /// and updateUI waits for the AddProduct callback; otherwise the UI is filled at once.
    /// </summary>
    public void ShowWithPack(Pack pack)
    {
        this.pack = pack;
        try
        {
            IAPManagerScript iapm = Camera.main.GetComponent<IAPManagerScript>();
            if (iapm.HasProduct(pack))
                updateUI();
            else
            {
                EventManager.TriggerEvent("loading.show");
                iapm.AddProduct(pack, () =>
                {
                    EventManager.TriggerEvent("loading.hide");
                    updateUI();
                });
            }
        }
        catch
        {
            // Any exception above, such as one from a missing purchase manager component, still
            // fills the UI, and updatePrice then shows Unavailable if its own lookup fails.
            updateUI();
        }
    }

    void updateUI()
    {
        title.GetComponent<Text>().text = pack.Title;
        demoButtonText.GetComponent<Text>().text = "Play Demo";

        AnalyticsManager.LogPackDetail(pack);

        userModel = Camera.main.GetComponent<UserModel>();
        // The buy button gets the darker tint when the pack is owned or no user is logged in, and
        // the brighter tint otherwise.
        if (pack.IsPurchased || !userModel.IsLoggedIn())
        {
            buyButton.GetComponent<Button>().interactable = false;
            buyButton.GetComponent<Image>().color = new Color(165f / 255f, 0, 98f / 255f);
        }
        else
        {
            buyButton.GetComponent<Button>().interactable = true;
            buyButton.GetComponent<Image>().color = new Color(236f / 255f, 0, 140f / 255f);
        }

        // updatePrice sets the button's interactable flag again from IsPurchased alone, so its
        // value is the one left in place, while the tint chosen above stays.
        updatePrice();

        // The panel must be active before StartCoroutine is called below, because coroutines
        // cannot start on an inactive GameObject.
        gameObject.SetActive(true);

        cover.SetActive(false);
        EventManager.TriggerEvent("carousel.stop");
        if (!pack.BannerDownloaded && !pack.IsFree)
        {
            pack.DownloadBanner(() =>
            {
                // The download can finish after the panel was closed, and starting a coroutine
                // then would fail, so the cover is skipped in that case.
                if (isActiveAndEnabled)
                {
                    StartCoroutine(setCoverImage());
                }
            });
        }
        else
        {
            StartCoroutine(setCoverImage());
        }

        updateSampleList();
    }

    IEnumerator waitForCoverImage()
    {
        yield return new WaitForSeconds(0.5f);
    }

    IEnumerator setCoverImage()
    {
        WWW client = new WWW(pack.BannerPathOnDisk());
        while (!client.isDone)
        {
            yield return null;
        }

        // The size is only a placeholder, because LoadImageIntoTexture replaces the texture's
        // contents and dimensions with those of the loaded image.
        Texture2D texture = new Texture2D(375, 200);
        client.LoadImageIntoTexture(texture);

        RawImage ri = cover.GetComponent<RawImage>();
        ri.uvRect = new Rect(0f, 0f, 1f, 1f);
        ri.texture = texture;
        SizeToParent(ri);

        client.Dispose();
        client = null;

        cover.SetActive(true);
        yield return null;
    }


    /// <summary>
    /// Scales the image to cover the parent rect while keeping the texture's aspect ratio, letting
    /// it overflow on one axis. Example: a 375x200 texture (ratio 1.875) in a 300x100 parent first
    /// gets h=100 and w=187.5. That is narrower than 300, so w becomes 300 and h becomes 160. With
    /// no texture, both sizes stay 0.
    /// </summary>
    public static Vector2 SizeToParent(RawImage image)
    {
        float w = 0, h = 0;
        var parent = image.transform.parent.GetComponent<RectTransform>();
        var imageTransform = image.GetComponent<RectTransform>();

        // check if there is something to do
        if (image.texture != null)
        {
            float ratio = image.texture.width / (float)image.texture.height;
            var bounds = new Rect(0, 0, parent.rect.width, parent.rect.height);
            //Size by height first
            h = bounds.height;
            w = h * ratio;
            if (w < bounds.width)
            {
                //If it doesn't fit, fallback to width;
                w = bounds.width;
                h = w / ratio;
            }
        }
        imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
        imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
        return imageTransform.sizeDelta;
    }

    private void updatePrice()
    {
        string priceString;
        if (pack.IsPurchased)
        {
            priceString = "Purchased";
            buyButton.GetComponent<Button>().interactable = false;
        }
        else
        {
            buyButton.GetComponent<Button>().interactable = true;
            try
            {
                IAPManagerScript iapm = Camera.main.GetComponent<IAPManagerScript>();
                // A store price of exactly 0.01 is labelled FREE; any other price shows Buy
                // followed by the manager's formatted price string.
                if (iapm.GetProductPrice(pack.IAP).Equals(0.01m))
                    priceString = "FREE";
                else
                    priceString = string.Format("Buy {0}", iapm.GetProductPriceString(pack.IAP));
            }
            catch
            {
                priceString = "Unavailable";
            }
        }

        price.GetComponent<Text>().text = priceString;
    }

    private void updateSampleList()
    {

        //Clear out all current loops from layoutgroup
        foreach (Transform child in sampleScroller.transform)
        {
            Destroy(child.gameObject);
        }

        loopsLoading.SetActive(true);

        //Add Pack description to sample scroller
        GameObject descriptionCell = Instantiate(Resources.Load("Prefabs/PackDescriptionCell")) as GameObject;
        descriptionCell.transform.Find("Background/Text").GetComponent<Text>().text = pack.Description;
        descriptionCell.transform.SetParent(sampleScroller.transform, false);

        GameObject loopCell = Resources.Load("Prefabs/LoopCell") as GameObject;

        PackModel packModel = Camera.main.GetComponent<PackModel>();

        TableQuery<Loop> loops = packModel.GetLoopsInPack(pack);
        info.GetComponent<Text>().text = string.Format("{0} SAMPLES - {1}", loops.Count(), pack.Genre);

        int i = 1;
        foreach (Loop loop in loops)
        {
            GameObject loopObj = Instantiate(loopCell);
            loopObj.GetComponent<LoopCell>().ConfigureWithLoop(loop, i);
            loopObj.transform.SetParent(sampleScroller.transform, false);
            i++;
        }

        // Resets the scroller's local y to 0 so a newly shown pack starts at the top of its list.
        sampleScroller.GetComponent<RectTransform>().localPosition = new Vector3(sampleScroller.GetComponent<RectTransform>().localPosition.x, 0, sampleScroller.GetComponent<RectTransform>().localPosition.z);

        loopsLoading.SetActive(false);
    }

    public void CloseButtonTapped()
    {
        // Deactivating the panel runs OnDisable, which stops the demo, restarts the carousel and
        // unregisters pack.close.
        pack = null;
        gameObject.SetActive(false);
    }

    public void BuyButtonTapped()
    {
        userModel = Camera.main.GetComponent<UserModel>();
        // Logged-out users get the popup message instead of a purchase, and ClearPopUpMessage
        // hides it again.
        if (!userModel.IsLoggedIn())
        {
            popupMessageMenu.SetActive(true);
        }
        else
        {
            EventManager.TriggerEvent("loading.show");
            IAPManagerScript iapm = Camera.main.GetComponent<IAPManagerScript>();

            AnalyticsManager.LogAddToCart(pack);
            iapm.BuyProductID(pack.IAP);

            gameObject.SetActive(false);
        }
    }

    public void ClearPopUpMessage()
    {
        popupMessageMenu.SetActive(false);
    }

    public void DemoButtonTapped()
    {
        // Works as a toggle: a playing demo is stopped and cleared; otherwise pack.Demo is loaded
        // while the label reads Loading...
        if (_audioSource.isPlaying)
        {
            _audioSource.Stop();
            _audioSource.clip = null;

            demoButtonText.GetComponent<Text>().text = "Play Demo";
        }
        else
        {
            demoButtonText.GetComponent<Text>().text = "Loading...";
            StartCoroutine(LoadAudioClip(pack.Demo, newState =>
            {
                if (newState.Equals(AudioDataLoadState.Loaded))
                {
                    demoButtonText.GetComponent<Text>().text = "Stop Demo";
                    _audioSource.Play();
                    // Polls once a second, starting after one second, so the label returns to Play
                    // Demo when the clip ends by itself.
                    InvokeRepeating("checkForDemoEnd", 1f, 1f);
                    AnalyticsManager.LogContentView("demo", pack.Id);
                }
                else
                {
                    demoButtonText.GetComponent<Text>().text = "Play Demo";
                }
            }));
        }
    }

    private void checkForDemoEnd()
    {
        if (!_audioSource.isPlaying)
        {
            CancelInvoke("checkForDemoEnd");
            demoButtonText.GetComponent<Text>().text = "Play Demo";
        }
    }

    /// <summary>
    /// Waits until the clip is loaded, the request reports an error, or the load state is Failed.
    /// The clip is put on the AudioSource only when it loaded, and onComplete receives the final
    /// load state.
    /// </summary>
    IEnumerator LoadAudioClip(string trackURL, Action<AudioDataLoadState> onComplete)
    {
        WWW audioLoader = new WWW(trackURL);
        AudioClip clip = audioLoader.GetAudioClip();
        yield return new WaitUntil(() => clip.loadState.Equals(AudioDataLoadState.Loaded) || !string.IsNullOrEmpty(audioLoader.error) || clip.loadState.Equals(AudioDataLoadState.Failed));

        if (clip.loadState.Equals(AudioDataLoadState.Loaded))
            _audioSource.clip = clip;

        onComplete(clip.loadState);
    }

}
