/*
 * Runs the pack store screen: a banner carousel that auto-advances every five seconds, tabs for
 * new and sale packs, and a two-column grid of pack cells with pull-to-refresh. OnEnable
 * subscribes to feature and carousel events, resets to the new tab and builds the carousel and the
 * list; OnDisable cancels this component's pending Invoke calls and unsubscribes. The carousel is
 * built from the feature model's store banners and polls every half second while there are none.
 * The list is rebuilt from the packs query whenever a tab's highlight tween finishes or a refresh
 * load calls back. The refreshingList flag keeps further drags from starting another reload while
 * one is pending.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.UI.Extensions; 
using DigitalRuby.Tween;

public class StoreController : MonoBehaviour {

	public GameObject packInfoPanel;
	public GameObject loadingIndicator;

	public GameObject carousel;
	public GameObject packsScroller;
	public GameObject packsScrollerContent;

    public GameObject refreshIndicator;
    public GameObject refreshText;

	/// <summary>
	/// Holds the current tab's query. SetupPacksList enumerates it, so changing the list means
	/// assigning this field and then calling SetupPacksList.
	/// </summary>
	private SQLite4Unity3d.TableQuery<Pack> packs;
	private PackModel packModel;
    private FeatureModel featureModel;
	private UnityEngine.Events.UnityAction featuresLoadedLIstener;
    private UnityEngine.Events.UnityAction startCarousel;
    private UnityEngine.Events.UnityAction stopCarousel;

    public GameObject[] tabs;
    public GameObject highlightPill;

    private string storeType = "new";
    private bool refreshingList = false;

	// Use this for initialization
	public void Awake () {
		packModel = Camera.main.GetComponent<PackModel>();
        featureModel = Camera.main.GetComponent<FeatureModel>();

        // Delegates are stored so that StopListening in OnDisable can match the ones added in
        // OnEnable.
        startCarousel = new UnityEngine.Events.UnityAction(StartCarousel);
        stopCarousel = new UnityEngine.Events.UnityAction(StopCarousel);
        featuresLoadedLIstener = new UnityEngine.Events.UnityAction(SetupCarousel);
        
	}

    public void Start() {
        // SetupCarousel is also bound to model.features.update in OnEnable.
        featureModel.LoadFeatures();
    }

    public void StartCarousel() {
        // Cancels first so that repeated calls never leave two ProgressCarousel timers running.
        StopCarousel();
        InvokeRepeating("ProgressCarousel", 5.0f, 5.0f);
    }

    public void StopCarousel() {
        CancelInvoke("ProgressCarousel");
    }

	public void OnEnable() {
        EventManager.StartListening("model.features.update", featuresLoadedLIstener);
        EventManager.StartListening("carousel.start", startCarousel);
        EventManager.StartListening("carousel.stop", stopCarousel);

		packInfoPanel.SetActive(false);

				
		// In Unity, OnEnable runs before Start, so on first activation this SetupCarousel runs
		// before LoadFeatures has been called and may fall back to polling.
		packs = packModel.GetNewPacks();
		storeType = "new";
		setInitialTab(tabs[0]);

		SetupCarousel();
        StartCarousel();
		SetupPacksList();
	}

	public void OnDisable() {
		// With no argument, CancelInvoke stops the carousel timer, any feature polling and any
		// pending refresh reset on this component.
		CancelInvoke();
        EventManager.StopListening("model.features.update", featuresLoadedLIstener);
        EventManager.StopListening("carousel.start", startCarousel);
        EventManager.StopListening("carousel.stop", stopCarousel);
	}

	public void ProgressCarousel() {
		HorizontalScrollSnap myScroll = carousel.GetComponent<HorizontalScrollSnap>();

		// Wraps to the first screen after the last. With 3 screens, page 2 goes to page 0.
		if (myScroll.CurrentPage == myScroll._screens - 1) {
			myScroll.GoToScreen(0);
		}
		else {
			myScroll.NextScreen();
		}
	}

    public void SetStoreType(string type) {
        storeType = type;
    }

    void setInitialTab(GameObject sender) {

        RectTransform highlightRect = highlightPill.GetComponent<RectTransform>();
         
        RectTransform senderRect = sender.GetComponent<RectTransform>();

        float newX = System.Math.Max(0, senderRect.anchoredPosition.x - 3);
        highlightRect.anchoredPosition = new Vector2(newX, highlightRect.anchoredPosition.y);
    }

    public void SetActiveTab(GameObject sender) {
        RectTransform highlightRect = highlightPill.GetComponent<RectTransform>();
        RectTransform senderRect = sender.GetComponent<RectTransform>();

        float newX = System.Math.Max(0, senderRect.anchoredPosition.x - 3);
        // Tapping the tab that is already highlighted returns here without a rebuild.
        if (highlightRect.anchoredPosition.x == newX) {
            return;
        }

        highlightPill.Tween("MoveTabHighlight", highlightRect.anchoredPosition, new Vector2(newX, highlightRect.anchoredPosition.y), 0.2f, DigitalRuby.Tween.TweenScaleFunctions.CubicEaseIn,
            delegate(DigitalRuby.Tween.ITween<Vector2> t){
                // Progress
                highlightRect.anchoredPosition = t.CurrentValue;
            },
            delegate(DigitalRuby.Tween.ITween<Vector2> t){
                // Completion
                switch (storeType) {
                    // Any other storeType value leaves the list unchanged.
                    case "new": NewButtonTapped(); break;
                    case "sale": SaleButtonTapped(); break;
                }
            });
    }

	public void ReloadStore() {
	}

	public void NewButtonTapped() {
		loadingIndicator.SetActive(true);
		packs = packModel.GetNewPacks();
		SetupPacksList();
	}

	public void SaleButtonTapped() {
		loadingIndicator.SetActive(true);
		packs = packModel.GetSalePacks();
		SetupPacksList();
	}

    private void SetupPacksList() {
        GameObject packCell = (GameObject)Resources.Load("Prefabs/PackCell");
        RectTransform contentRect = packsScrollerContent.GetComponent<RectTransform>();

        resetScroller();
        // The build below runs synchronously, so the indicator is hidden as soon as building
        // starts.
        loadingIndicator.SetActive(false);

        float xOffset = 20;
        float yOffset = -25;
        // Subtracts a 20-unit inset on each side. A 400-wide content gives width 360, halfWidth
        // (360-16)/2 = 172 and cellHeight 184.
        float width = contentRect.rect.width - (xOffset*2); //dang insets xD
        float padding = 16;
        float halfWidth = (width - padding) / 2;
        float cellHeight = halfWidth + 12;

        foreach (Pack pack in packs) {
            GameObject cell = Instantiate(packCell);
            PackCell cellComponent = cell.GetComponent<PackCell>();

            cellComponent.ConfigureWithPack(pack);
            addButtonHandler(cell, pack);

            // With the numbers above, x goes 20, then 208, then 396. Since 396+16 ≥ 360, the third
            // cell wraps back to 20 and drops 190 units.
            if ((xOffset+padding) >= width) {
                xOffset = 20;
                yOffset -= (cellHeight + 6);
            }

			RectTransform rect = cell.GetComponent<RectTransform>();
			rect.offsetMin = new Vector2(xOffset, yOffset - (cellHeight));
			rect.offsetMax = new Vector2(xOffset+halfWidth, yOffset);		

			xOffset = xOffset + halfWidth + padding;

            cell.transform.SetParent(packsScrollerContent.transform, false);
        }
        // The height covers the last row plus 16. One row at yOffset -25 gives (-25-184-16)*-1 =
        // 225.
        contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((yOffset-cellHeight-16)*-1));
        Canvas.ForceUpdateCanvases();
    }

    private void addButtonHandler(GameObject cell,  Pack pack) {
        Button insideButton = cell.GetComponentInChildren<Button>();

        insideButton.onClick.AddListener(() => 
        {
            // Each button captures its own pack, so the detail panel opens with the pack of the
            // tapped cell.
            packInfoPanel.GetComponent<PackDetailPanel>().ShowWithPack(pack);
        } );
        
    }

    private void resetScroller() {

        // Counted before destroying, so assets are unloaded only when an old list existed.
        bool hadChildren = packsScrollerContent.transform.childCount > 0;
		foreach(Transform child in packsScrollerContent.transform) {
            // Keeps the BGMask child and destroys everything else.
            if (child.name != "BGMask") {
                Destroy(child.gameObject);
            }
		}

        if (hadChildren) {
            Resources.UnloadUnusedAssets();
        }
        
    	ScrollRect scrollRect = packsScroller.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1.0f;
	}

	public void CheckForFeatures() {

		if (featureModel.GetBannersForSection("store").Count > 0) {
			// Polling stops once banners exist.
			CancelInvoke("CheckForFeatures");
			SetupCarousel();
		}
	}

    public void SetupCarousel() {
        List<Feature> features = featureModel.GetBannersForSection("store");
        if (features.Count == 0) {
            // Returns after scheduling; the poll calls SetupCarousel again once banners appear.
            InvokeRepeating("CheckForFeatures", 0.5f, 0.5f);
            return;
        }
        StopCarousel();

        HorizontalScrollSnap scrollSnap = carousel.GetComponent<HorizontalScrollSnap>();

        //remove the old slides
        GameObject[] slides;
        // RemoveAllChildren hands back the removed slide objects so they can be destroyed here.
        scrollSnap.RemoveAllChildren(out slides);

        Resources.UnloadUnusedAssets();
        for (int i =0; i < slides.Length; i++) {
            Destroy(slides[i]);
        }

        //setup the new slides
        GameObject slideCell = (GameObject)Resources.Load("Prefabs/Slide");

        foreach (Feature feature in features) {
            GameObject slide = Instantiate(slideCell);
            Slide slideComponent = slide.GetComponent<Slide>();

            slideComponent.ConfigureWithFeature(feature);

            scrollSnap.AddChild(slide);
        }
        // Restarts the 5-second timer after the new slides are added.
        StartCarousel();
    }
	
	/// <summary>
	/// Called back by LoadStorePacks. It rebuilds from the current packs query and clears
	/// refreshingList.
	/// </summary>
	public void ReloadTheStore() {
		loadingIndicator.SetActive(true);
		SetupPacksList();
        refreshIndicator.SetActive(true);

		loadingIndicator.SetActive(false);

        refreshingList = false;
	}

	public void PacksScrollRectScrolled(RectTransform content) {

        // Shows the pull indicator on any scroll while no refresh is pending.
        if (!refreshIndicator.activeSelf && !refreshingList) {
            refreshIndicator.SetActive(true);
        }
		
        // Pulling the content more than 50 units below its rest position arms the refresh. A mouse
        // or touch release seen during this same scroll callback starts it.
        if (content.anchoredPosition.y < -50.0f && !refreshingList) {
            refreshText.GetComponent<Text>().text = "Release to refresh";
            
            if (Input.GetMouseButtonUp(0)) {
                refreshingList = true;
                refreshIndicator.SetActive(false);
                loadingIndicator.SetActive(true);
                resetScroller();
                
				//reload store
                packModel = Camera.main.GetComponent<PackModel>();
                packModel.LoadStorePacks(delegate (bool success){
					ReloadTheStore();
				});
                // Clears refreshingList after 10 s, even if the load callback has not run.
                Invoke("ResetRefreshState", 10.0f);
            }
        }

        if (content.anchoredPosition.y >= -50.0f && !refreshingList) {
            refreshText.GetComponent<Text>().text = "Pull down to refresh";
        }
	}

    public void ResetRefreshState() {
        refreshingList = false;
    }
}
