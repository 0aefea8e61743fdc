/*
 * Displays one owned pack in a list: its title, its cover image and, for paid packs, a download
 * button, a progress panel or an action sheet depending on how many of the pack's loops are on
 * disk. Download progress is polled with InvokeRepeating against the PackModel on the main camera.
 * The polling is cancelled on disable, on delete and on completion. ConfigureWithPack must run
 * first, because the other methods use the pack it stores.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MyPackCell : MonoBehaviour
{
    public GameObject Cover = null;
    public GameObject Title = null;
    public GameObject DetailsPanel = null;
    public GameObject ActionSheet = null;
    public GameObject DownloadButton = null;
    public GameObject DownloadingPanel = null;
    public GameObject ProgressBar = null;
    public GameObject ProgressText = null;

    /// <summary>
    /// Holds the pack's Id once ConfigureWithPack has run.
    /// </summary>
    public int id = 0;
    /// <summary>
    /// The total loop count, cached before polling starts and used as the divisor for progress.
    /// </summary>
    private int loopsInPack = 0;
    private Pack pack = null;

    void OnDisable()
    {
        CancelInvoke();
    }

    public void ConfigureWithPack(Pack pack)
    {
      id = pack.Id;
      this.pack = pack;

      Title.GetComponent<Text>().text = pack.Title.ToUpper();

      // Free packs never get download controls.
      if (!pack.IsFree) {
        EnableActionSheet();
      }

      // Covers of free or downloaded packs are read straight from disk. For any other pack the
      // cover is downloaded first and loaded in the callback.
      if (pack.Downloaded || pack.IsFree) {
        StartCoroutine(setCoverImage());
      } else {
        pack.DownloadCover(() => {
          StartCoroutine(setCoverImage());
        });
      }
    }

    private IEnumerator setCoverImage()
    {
      // Reads the cover from its local path through WWW into a 72x72 texture, which
      // LoadImageIntoTexture resizes to the image's own size.
      WWW client = new WWW(pack.CoverPathOnDisk());
      while (!client.isDone) { };
      Texture2D texture = new Texture2D(72, 72);
      client.LoadImageIntoTexture(texture);

      RawImage ri = Cover.GetComponent<RawImage>();
      // A full uvRect shows the whole texture.
      ri.uvRect = new Rect(0f, 0f, 1f, 1f);
      ri.texture = texture;
      client.Dispose();
      client = null;
      yield return null;
    }

    public void EnableActionSheet()
    {
      // There are three states. A download in progress resumes polling once a second; loops that
      // are known and all on disk show the action sheet; anything else shows the download button.
      if (pack.IsDownloading)
      {
        DownloadButton.SetActive(false);
        ActionSheet.SetActive(true);
        DownloadingPanel.SetActive(true);

        PackModel packModel = Camera.main.GetComponent<PackModel>();
        loopsInPack = packModel.GetLoopsInPack(pack).Count();
        InvokeRepeating("updateDownloadProgress", 0f, 1f);
      }
      else if (pack.LoopsDownloaded)
      {
        PackModel packModel = Camera.main.GetComponent<PackModel>();
        loopsInPack = packModel.GetLoopsInPack(pack).Count();

        int downloadedLoops = packModel.GetDownloadedLoopsInPack(pack).Count();
        // For example, 12 loops with 12 downloaded show the action sheet, while 12 with 9
        // downloaded show the download button.
        if (downloadedLoops == loopsInPack) {
          DownloadButton.SetActive(false);
          ActionSheet.SetActive(true);
          DownloadingPanel.SetActive(false);
        } else {
          DownloadButton.SetActive(true);
          ActionSheet.SetActive(false);
          DownloadingPanel.SetActive(false);
        }
      }
      else
      {
        DownloadButton.SetActive(true);
        ActionSheet.SetActive(false);
        DownloadingPanel.SetActive(false);
      }
    }

    public void CloseActionSheet()
    {
      ActionSheet.SetActive(false);

      RectTransform detailsRect = DetailsPanel.GetComponent<RectTransform>();
      // Zeroing the horizontal offsets returns the details panel to full width and keeps the
      // vertical offsets.
      detailsRect.offsetMin = new Vector2(0, detailsRect.offsetMin.y);
      detailsRect.offsetMax = new Vector2(0, detailsRect.offsetMax.y);
    }

    public void DeleteButtonTapped()
    {
        // Polling stops before the delete so the progress timer does not update the views while
        // the pack is being removed.
        CancelInvoke("updateDownloadProgress");
        EventManager.TriggerEvent("loading.show");

        PackModel packModel = Camera.main.GetComponent<PackModel>();
        packModel.DeletePack(pack, () => {
          AnalyticsManager.LogPackDeleted(pack.Id, pack.Title);
          // After deletion, the controls are chosen again from the pack's new state.
          EnableActionSheet();
          EventManager.TriggerEvent("loading.hide");
        });
    }

    public void DownloadButtonTapped()
    {
        ProgressText.GetComponent<Text>().text = "0%";
        ProgressBar.GetComponent<Slider>().value = 0f;

        DownloadButton.SetActive(false);
        ActionSheet.SetActive(false);
        DownloadingPanel.SetActive(true);

        PackModel packModel = Camera.main.GetComponent<PackModel>();
        packModel.LoadLoopsForPack(pack, delegate (bool success)
        {
            // The callback can arrive after the cell has been hidden, so an inactive cell skips
            // the update.
            if (!gameObject.activeInHierarchy) return;

            if (success)
            {
                loopsInPack = packModel.GetLoopsInPack(pack).Count();
                packModel.DownloadPack(pack);
                // Polls every 0.2 s here, against once a second when resuming from
                // EnableActionSheet.
                InvokeRepeating("updateDownloadProgress", 0f, 0.2f);
            }
            else
            {
              DownloadButton.SetActive(true);
              ActionSheet.SetActive(false);
              DownloadingPanel.SetActive(false);
            }
        });
    }

    private void updateDownloadProgress()
    {
      // Until the pack's loops are known, progress cannot be computed, so the tick does nothing.
      if (!pack.LoopsDownloaded) return;

      PackModel packModel = Camera.main.GetComponent<PackModel>();
      int downloadedLoops = packModel.GetDownloadedLoopsInPack(pack).Count();
      // For example, 3 of 12 loops gives 0.25, shown as 25%. Progress equals exactly 1 only when
      // the two counts match.
      float progress = (float)downloadedLoops / (float)loopsInPack;

      ProgressBar.GetComponent<Slider>().value = progress;
      ProgressText.GetComponent<Text>().text = string.Format("{0}%", Mathf.RoundToInt(progress * 100));

      if (progress == 1) {
        CancelInvoke("updateDownloadProgress");
        DownloadingPanel.SetActive(false);
        ActionSheet.SetActive(true);

        // Clearing IsDownloading and saving the pack stops EnableActionSheet from restarting the
        // polling on a later configure.
        pack.IsDownloading = false;
        packModel.Save(pack);
        AnalyticsManager.LogPackDownloaded(pack.Id, pack.Title);
      }
    }
}
