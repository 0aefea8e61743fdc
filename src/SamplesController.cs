/*
 * Drives the slide-up sample picker. On Start it shows the loading state, waits briefly, picks the
 * opening tab (recent loops if any exist, otherwise drum packs, then melody packs for an is_virgin
 * user) and fills the scrollers. Tab taps tween a highlight pill under the chosen tab, and when
 * the tween finishes the content is rebuilt for the type last passed to SetTabType. Each rebuild
 * empties all three scrollers before instantiating prefab cells. The recent tab lays cells out by
 * hand in wrapped rows, while the loops tab fills a sample list and a matching pack list whose
 * buttons scroll the sample list to that pack's entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DigitalRuby.Tween;
using System.Linq;

public class SamplesController : MonoBehaviour {

    public enum SampleMenuState {
		Up,
		Down
	}
    /// <summary>
    /// Public so the inspector can set the starting position. ToggleMenu, SlideUp, SlideDown and
    /// AndroidBackButtonPressed read and flip it before playing the matching clip.
    /// </summary>
    public SampleMenuState _state;
    private Animator animator;
    PackModel packModel;

    public GameObject loopsScroller;
    public GameObject loopsScrollerContent;
    public GameObject packsScroller;
    public GameObject packsScrollerContent;
    public GameObject recentScroller;
    public GameObject recentScrollerContent;

    public GameObject[] tabs;
    public GameObject highlightPill;

    /// <summary>
    /// Read by the tween completion in SetActiveTab. It must be set through SetTabType before that
    /// tween finishes, or the previous tab type is rebuilt.
    /// </summary>
    string tabType = "recent";

    UnityEngine.Events.UnityAction closeSampleMenu;
    CreateController createController;
    UserModel userModel;

    // Use this for initialization
    public void Awake () {
        // The models and the create controller are taken from the main camera, so that camera must
        // carry them when Awake runs.
        packModel = Camera.main.GetComponent<PackModel>();
        // The delegate is stored once so that OnDisable removes the same instance OnEnable added.
        closeSampleMenu = new UnityEngine.Events.UnityAction(AndroidBackButtonPressed);
        userModel = Camera.main.GetComponent<UserModel>();
        createController = Camera.main.GetComponent<CreateController>();
	}
	
    public void Start () {
        animator = gameObject.GetComponent<Animator>();
		// The animator stays disabled until the first slide call enables it.
		animator.enabled = false;
        
        EventManager.TriggerEvent("loading.show");
        StartCoroutine(WaitForDefaultState());
	}

    public void OnEnable() {
        EventManager.StartListening("samplemenu.close", closeSampleMenu);
    }

    public void OnDisable() {
        EventManager.StopListening("samplemenu.close", closeSampleMenu);
    }

    IEnumerator WaitForDefaultState() {
        // Waits 0.02 s before building the tabs. loading.hide is sent only after the build
        // returns.
        yield return new WaitForSeconds(0.02f);

        UpdateDefaultState();
        EventManager.TriggerEvent("loading.hide");
    }

    public void UpdateDefaultState() {
        // GetRecentLoops is called here and again inside RecentTabTapped.
        if (packModel.GetRecentLoops().Count() > 0) {
            setInitialTab(tabs[0]);
            RecentTabTapped();
        }
        else {
            setInitialTab(tabs[1]);
            LoopTabTapped("drum");
        }

        // Runs after the branch above, so for an is_virgin user the melody tab replaces whatever
        // was just built and the pill moves to tabs[3]. The tabs array needs at least four
        // entries.
        if (userModel.currentUser.is_virgin) {
            setInitialTab(tabs[3]);
            LoopTabTapped("melody");
        }
    }

    public void ToggleMenu() {
        // Both branches enable the animator because Start disabled it. Playing from normalized
        // time 0 restarts the clip even if it was mid-way.
        if (_state.Equals(SampleMenuState.Up)) {
			_state = SampleMenuState.Down;
			animator.Play("SlideDown",0,0f);
			animator.enabled = true;
		}
		else {
			_state = SampleMenuState.Up;
			animator.Play("SlideUp",0,0f);
			animator.enabled = true;
		}
    }

    public void SlideUp() {
		// Does nothing if the menu is already up, unlike ToggleMenu.
		if (_state.Equals(SampleMenuState.Down)){
			_state = SampleMenuState.Up;
			animator.Play("SlideUp",0,0f);
			animator.enabled = true;
		}
	}

	public void SlideDown() {
        // Does nothing if the menu is already down.
        if (_state.Equals(SampleMenuState.Up)){
			_state = SampleMenuState.Down;
			animator.Play("SlideDown",0,0f);
			animator.enabled = true;
		}
	}

    void setInitialTab(GameObject sender) {

        RectTransform highlightRect = highlightPill.GetComponent<RectTransform>();
        RectTransform senderRect = sender.GetComponent<RectTransform>();

        // Places the pill 3 units left of the tab's anchored x, clamped at 0. A tab at x=2 gives
        // 0; a tab at x=120 gives 117.
        float newX = System.Math.Max(0, senderRect.anchoredPosition.x - 3);
        highlightRect.anchoredPosition = new Vector2(newX, highlightRect.anchoredPosition.y);
    }

    public void SetTabType(string type) {
        tabType = type;
    }

    public void SetActiveTab(GameObject sender) {
        // Any playing preview stops before the tab switches.
        EventManager.TriggerEvent("preview.stop");

        RectTransform highlightRect = highlightPill.GetComponent<RectTransform>();
        RectTransform senderRect = sender.GetComponent<RectTransform>();

        float newX = System.Math.Max(0, senderRect.anchoredPosition.x - 3);
        // Tapping the tab that is already highlighted returns here, so no tween runs and the
        // content is not rebuilt.
        if (highlightRect.anchoredPosition.x == newX) {
            return;
        }

        // Content is rebuilt only in the completion callback, after the 0.2 s cubic ease-in has
        // finished.
        highlightPill.Tween("MoveTabHighlight", highlightRect.anchoredPosition, new Vector2(newX, highlightRect.anchoredPosition.y), 0.2f, TweenScaleFunctions.CubicEaseIn,
            delegate(ITween<Vector2> t){
                // Progress
                highlightRect.anchoredPosition = t.CurrentValue;
            },
            delegate(ITween<Vector2> t){
                // Completion
                if (tabType == "recent") {
                    RecentTabTapped();
                }
                else {
                    LoopTabTapped(tabType);
                }
            });
    }

    public void RecentTabTapped() {
        // The recent tab shows its own scroller and hides the loops content and the pack list. All
        // three are still emptied below.
        recentScroller.SetActive(true);
        loopsScrollerContent.SetActive(false);
        packsScroller.SetActive(false);

        resetPacksScroller();
        resetRecentScroller();
        resetLoopsScroller();

        GameObject loopCell =  Resources.Load<GameObject>("Prefabs/CreateLoopCell");
        RectTransform scrollerContentRect = recentScrollerContent.GetComponent<RectTransform>();
        
        float xOffsetPos = 0;
        float yOffsetPos = 0;
        float cellWidth = scrollerContentRect.rect.width;

        // Caches packs by id so each pack is fetched from the model once, however many recent
        // loops share it.
        Dictionary<int,Pack> packHash = new Dictionary<int, Pack>();
        Pack pack;
        foreach (Loop loop in packModel.GetRecentLoops()) {
            if (packHash.ContainsKey(loop.PackId)) {
                pack = packHash[loop.PackId];
            }
            else {
                pack = packModel.GetPack(loop.PackId);
                // The entry is keyed by the returned pack's Id while the lookup uses loop.PackId,
                // so the cache only hits when the two agree.
                packHash.Add(pack.Id, pack);
            }
            GameObject loopCellObject = Instantiate(loopCell);
            CreateLoopCell loopCellComponent = loopCellObject.GetComponent<CreateLoopCell>();

            loopCellComponent.ConfigureWithLoopAndPack(loop,pack);

            // Width is 30 units per bar, so a 4-bar loop is 120 wide.
            float loopWidth = loop.Bars * 30;

            //wrap to the next line if there's no room left on the current one
            if ((xOffsetPos + loopWidth + 10) > cellWidth) {
                xOffsetPos = 0;
                yOffsetPos -= 34;
            }

            RectTransform rect = loopCellObject.GetComponent<RectTransform>();
            // Each cell is 28 tall, placed by offsets from the content's top, which leaves 6 units
            // between rows spaced 34 apart.
            rect.offsetMin = new Vector2(xOffsetPos, yOffsetPos-28);
            rect.offsetMax = new Vector2(xOffsetPos+loopWidth, yOffsetPos);

            xOffsetPos = xOffsetPos + loopWidth + 10; 

            // Passing false keeps the offsets just set as local values instead of preserving world
            // position.
            loopCellObject.transform.SetParent(recentScrollerContent.transform, false);
        }
    }

    public void LoopTabTapped(string type) {
        recentScroller.SetActive(false);
        // This toggles the loops scroller's content object, not the scroller itself.
        loopsScrollerContent.SetActive(true);
        packsScroller.SetActive(true);

        resetPacksScroller();
        resetRecentScroller();
        resetLoopsScroller();

        List<Pack> packsForType = packModel.GetPacksForType(type);

        GameObject sampleCell =  Resources.Load<GameObject>("Prefabs/CreateSampleCell");

        RectTransform contentRect = loopsScrollerContent.GetComponent<RectTransform>();
        float cellWidth = contentRect.rect.width;
        foreach (Pack pack in packsForType) {

            GameObject cell = Instantiate(sampleCell);
            CreateSampleCell cellComponent = cell.GetComponent<CreateSampleCell>();
            cellComponent.ConfigureWithPack(pack,cellWidth);

            cell.transform.SetParent(loopsScrollerContent.transform, false);
        }

        GameObject packCell =  Resources.Load<GameObject>("Prefabs/CreatePackCell");

        // Uses an index so each pack button knows the child index of its sample cell. Both lists
        // come from the same packsForType in the same order.
        for (int i=0; i < packsForType.Count; i++) {
            Pack pack = packsForType[i];

            GameObject cell = Instantiate(packCell);
            CreatePackCell cellComponent = cell.GetComponent<CreatePackCell>();
            
            cellComponent.ConfigureWithPack(pack);

            addPackTapHandler(cell, i);

            cell.transform.SetParent(packsScrollerContent.transform, false);
        }
    }

    private void addPackTapHandler(GameObject cell, int pos) {
        Button btn = cell.GetComponent<Button>();

        btn.onClick.AddListener(() => 
        {
            RectTransform loopsRect = loopsScrollerContent.GetComponent<RectTransform>();
            // Forces layout so that the child positions read below are current.
            Canvas.ForceUpdateCanvases();
            // Assumes the sample cells are the content's only children and are in pack order.
            Transform sampleContentCell = loopsScrollerContent.transform.GetChild(pos);

            ScrollRect loopsScrollRect = loopsScroller.GetComponent<ScrollRect>();

            // The gap between the content origin and the cell, both in the ScrollRect's local
            // space, is how far the content must move for the cell to reach the top. Only y is
            // applied; x is pinned to 0.
            Vector2 packCellPos = (Vector2)loopsScrollRect.transform.InverseTransformPoint(loopsRect.position)
                              - (Vector2)loopsScrollRect.transform.InverseTransformPoint(sampleContentCell.position);

            loopsRect.anchoredPosition = new Vector2(0,packCellPos.y);

        } );
        
    }
    
    private void resetLoopsScroller() {
        // Destroy takes effect at the end of the frame, so the old children still exist while the
        // new cells are being added.
        foreach(Transform child in loopsScrollerContent.transform) {
            Destroy(child.gameObject);
        }

        ScrollRect scrollRect = loopsScroller.GetComponent<ScrollRect>();
        // A value of 1 is the top of a vertical ScrollRect.
        scrollRect.verticalNormalizedPosition = 1.0f;
    }

    private void resetRecentScroller() {
        foreach(Transform child in recentScrollerContent.transform) {
            Destroy(child.gameObject);
        }

        ScrollRect scrollRect = recentScroller.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1.0f;
    }

    private void resetPacksScroller() {
        foreach(Transform child in packsScrollerContent.transform) {
            Destroy(child.gameObject);
        }

        ScrollRect scrollRect = packsScroller.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1.0f;
    }


    public void AndroidBackButtonPressed() {
        // For other users, closes the menu if it is up and does nothing if it is down. An
        // is_virgin user is sent home through CreateController whatever the menu state.
        if (_state.Equals(SampleMenuState.Up) && !userModel.currentUser.is_virgin) {
            _state = SampleMenuState.Down;
			animator.Play("SlideDown",0,0f);
			animator.enabled = true;
        }
        else if (userModel.currentUser.is_virgin) {
            createController.HomeButtonTapped();
        }
    }
}
