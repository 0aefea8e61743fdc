/*
 * Runs the home screen: a carousel of featured banners that advances every five seconds, and a
 * chart list rebuilt from the chart model for the selected chart type. Start loads charts and
 * features, and the models' update events rebuild the list or carousel when data arrives. While no
 * home banners exist, CheckForFeatures polls twice a second until some appear. Choosing a tab
 * slides the highlight pill and reloads the list when the slide ends; pulling the list down past
 * 50 units and releasing requests fresh charts. Tapping a chart entry passes it to the media
 * player.
 */
using System.Linq;

using DigitalRuby.Tween;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class HomeController : MonoBehaviour
{
    private UnityEngine.Events.UnityAction chartsLoadedListener;
    private UnityEngine.Events.UnityAction featuresLoadedLIstener;
    private ChartModel chartModel;
    private FeatureModel featureModel;

    public GameObject loadingIndicator;
    public GameObject[] tabs;
    public GameObject carousel;
    public GameObject refreshIndicator;
    public GameObject refreshText;
    public GameObject highlightPill;
    public GameObject mediaPlayer;
    private UnityAction startCarousel;
    private UnityAction stopCarousel;
    /// <summary>
    /// Set while a pull-to-refresh is in progress, so the gesture is ignored until ReloadCharts or
    /// the 10 second ResetRefreshState timeout clears it.
    /// </summary>
    private bool refreshingCharts = false;
    /// <summary>
    /// The default "hot" is replaced with "latest" in OnEnable.
    /// </summary>
    private string chartType = "hot";

    public void Awake()
    {
        chartModel = Camera.main.GetComponent<ChartModel>();
        featureModel = Camera.main.GetComponent<FeatureModel>();
        startCarousel = new UnityAction(StartCarousel);
        stopCarousel = new UnityAction(StopCarousel);

        chartsLoadedListener = new UnityAction(ReloadCharts);
        featuresLoadedLIstener = new UnityAction(SetupCarousel);
    }

    public void Start()
    {
        chartModel.LoadCharts();
        featureModel.LoadFeatures();
    }

    public void CheckForFeatures()
    {
        if (featureModel.GetBannersForSection("home").Count > 0)
        {
            CancelInvoke("CheckForFeatures");
            SetupCarousel();
        }
    }

    /// <summary>
    /// With no banners it starts polling through CheckForFeatures instead of building an empty
    /// carousel. Otherwise it stops the auto-advance, removes and destroys the old slides, builds
    /// one Slide per feature and restarts the auto-advance.
    /// </summary>
    public void SetupCarousel()
    {
        var features = featureModel.GetBannersForSection("home");
        if (features.Count == 0)
        {
            InvokeRepeating("CheckForFeatures", 0.5f, 0.5f);
            return;
        }

        StopCarousel();
        HorizontalScrollSnap hScrollSnap = carousel.GetComponent<HorizontalScrollSnap>();

        GameObject[] slides;
        hScrollSnap.RemoveAllChildren(out slides);
        Resources.UnloadUnusedAssets();
        for(int i = 0; i < slides.Length; i++)
        {
            Destroy(slides[i]);
        }

        GameObject resource = (GameObject)Resources.Load("Prefabs/Slide");
        foreach (Feature feature in features)
        {
            GameObject cell = Instantiate(resource);
            Slide slide = cell.GetComponent<Slide>();
            slide.ConfigureWithFeature(feature);
            hScrollSnap.AddChild(cell);
        }

        StartCarousel();
    }

    /// <summary>
    /// First advance after 5 seconds, then every 5; OnEnable and SetupCarousel both call this, and
    /// SetupCarousel cancels the previous schedule first.
    /// </summary>
    public void StartCarousel()
    {
        InvokeRepeating("ProgressCarousel", 5f, 5f);
    }

    public void StopCarousel()
    {
        CancelInvoke("ProgressCarousel");
    }

    public void OnEnable()
    {
        EventManager.StartListening("model.charts.update", chartsLoadedListener);
        EventManager.StartListening("model.features.update", featuresLoadedLIstener);

        EventManager.StartListening("carousel.start", startCarousel);
        EventManager.StartListening("carousel.stop", stopCarousel);

        // Each enable resets the list to the "latest" chart with the first tab highlighted, with
        // no animation.
        this.chartType = "latest";
        this.setInitialTab(tabs[0]);
        this.StartCarousel();
        this.ReloadCharts();
    }

    public void OnDisable()
    {
        // Cancels every Invoke on this component: the carousel advance, the banner polling and the
        // refresh timeout.
        this.CancelInvoke();

        EventManager.StopListening("model.charts.update", chartsLoadedListener);
        EventManager.StopListening("model.features.update", featuresLoadedLIstener);

        EventManager.StopListening("carousel.start", startCarousel);
        EventManager.StopListening("carousel.stop", stopCarousel);
    }

    /// <summary>
    /// Wraps from the last screen back to the first: with 4 screens, page 3 goes to 0, and pages 0
    /// to 2 each advance by one.
    /// </summary>
    public void ProgressCarousel()
    {
        HorizontalScrollSnap hScrollSnap = this.carousel.GetComponent<HorizontalScrollSnap>();
        if (hScrollSnap.CurrentPage == hScrollSnap._screens - 1)
        {
            hScrollSnap.GoToScreen(0);
        }
        else
        {
            hScrollSnap.NextScreen();
        }
    }

    public void SetChartType(string type)
    {
        this.chartType = type;
    }

    /// <summary>
    /// The pill sits 3 units left of the tab's x, clamped at 0: a tab at x = 120 puts it at 117,
    /// and a tab at x = 2 puts it at 0.
    /// </summary>
    private void setInitialTab(GameObject sender)
    {
        RectTransform highlightRect = this.highlightPill.GetComponent<RectTransform>();
        RectTransform senderRect = sender.GetComponent<RectTransform>();
        float highlightX = System.Math.Max(0.0f, senderRect.anchoredPosition.x - 3f);
        highlightRect.anchoredPosition = new Vector2(highlightX, highlightRect.anchoredPosition.y);
    }

    /// <summary>
    /// Tapping the tab already under the pill does nothing. Otherwise the list reloads only when
    /// the 0.2 second slide ends, using whatever chartType is set by then, so SetChartType must run
    /// before that.
    /// </summary>
    public void SetActiveTab(GameObject sender)
    {
        RectTransform highlightRect = this.highlightPill.GetComponent<RectTransform>();

        RectTransform senderRect = sender.GetComponent<RectTransform>();
        float highlightX = System.Math.Max(0.0f, senderRect.anchoredPosition.x - 3f);
        if (highlightRect.anchoredPosition.x == highlightX)
        {
            return;
        }

        this.highlightPill.Tween("MoveTabHighlight", highlightRect.anchoredPosition, new Vector2(highlightX, highlightRect.anchoredPosition.y), 0.2f, TweenScaleFunctions.CubicEaseIn, (t) => 
        {
            highlightRect.anchoredPosition = t.CurrentValue;
        }, (t) =>
        {
            this.ReloadCharts();
        });
    }

    /// <summary>
    /// Rebuilds the list for the current type and shows the refresh hint only when that chart has
    /// entries. It also clears refreshingCharts, so a pull-to-refresh ends when the model's update
    /// event calls this.
    /// </summary>
    public void ReloadCharts()
    {
        loadingIndicator.SetActive(true);
        this.reloadScroller(this.chartType);
        AnalyticsManager.LogChartLoaded(this.chartType);
        loadingIndicator.SetActive(false);

        if(this.chartModel.GetChart(this.chartType).Count() > 0)
        {
            this.refreshIndicator.SetActive(true);
        }
        else
        {
            this.refreshIndicator.SetActive(false);
        }

        refreshingCharts = false;
    }

    /// <summary>
    /// Past 50 units of pull the hint text changes. A left mouse button release in that same call
    /// starts the refresh: the player stops, the list is cleared, charts are requested, and a 10
    /// second timeout clears the refreshing flag if no update arrives.
    /// </summary>
    public void ScrollRectScrolled(RectTransform content)
    {
        if (content.anchoredPosition.y < -50.0f && !refreshingCharts)
        {
            refreshText.GetComponent<Text>().text = "Release to refresh";

            if (Input.GetMouseButtonUp(0))
            {
                refreshingCharts = true;
                EventManager.TriggerEvent("player.stop");

                this.refreshIndicator.SetActive(false);
                loadingIndicator.SetActive(true);

                this.clearScroller();

                this.chartModel.LoadCharts();

                Invoke("ResetRefreshState", 10.0f);
            }
        }

        if (content.anchoredPosition.y >= -50.0f && !refreshingCharts)
        {
            refreshText.GetComponent<Text>().text = "Pull down to refresh";
        }
    }

    public void ResetRefreshState()
    {
        refreshingCharts = false;
    }

    /// <summary>
    /// The content object is found by scene path; destroyed cells disappear at the end of the
    /// frame.
    /// </summary>
    private void clearScroller()
    {
        GameObject content = GameObject.Find("HomePanel/TracksScroller/Viewport/Content");

        foreach (Transform child in content.transform)
        {
            Destroy(child.gameObject);
        }
    }

    private void reloadScroller(string type)
    {
        GameObject content = GameObject.Find("HomePanel/TracksScroller/Viewport/Content");
        GameObject resource = (GameObject)Resources.Load("Prefabs/ChartCell");

        this.clearScroller();

        // Rank numbers start at 1 and appear only for the "hot" and "editors" charts, so the third
        // hit shows 3; other chart types show no number.
        int currCell = 1;
        foreach (ChartHit hit in chartModel.GetChart(type))
        {
            GameObject cell = Instantiate(resource);
            ChartCell chartCell = cell.GetComponent<ChartCell>();
            chartCell.ConfigureWithHit(hit);

            if (this.chartType == "hot" || this.chartType == "editors")
            {
                chartCell.SetChartNumber(currCell);
            }

            addButtonHandler(cell, hit);

            cell.transform.SetParent(content.transform, false);

            currCell++;
        }
    }

    /// <summary>
    /// Each cell's button passes its hit to the media player to build a playlist.
    /// </summary>
    void addButtonHandler(GameObject cell, ChartHit hit)
    {
        Button btn = cell.GetComponent<Button>();
        btn.onClick.AddListener(() => 
        {
            mediaPlayer.GetComponent<MediaPlayer>().CreatePlaylist(hit);
        });
    }
}
