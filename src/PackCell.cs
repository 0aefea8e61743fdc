/*
 * Shows one store pack: its genre and loop count as the title, a sale badge, and the cover image,
 * downloading the cover first when the pack is neither free nor downloaded.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PackCell : MonoBehaviour
{
    public GameObject Cover = null;
    public GameObject Title = null;
    public GameObject SaleBadge = null;

    public int id = 0;
    private Pack pack;

    void OnDisable()
    {
        CancelInvoke();
    }

    public void ConfigureWithPack(Pack pack)
    {
      id = pack.Id;
      this.pack = pack;

      PackModel packModel = Camera.main.GetComponent<PackModel>();
      // For example, the genre 'house' with 8 loops reads 'HOUSE - 8 loops'.
      int loopsInPack = packModel.CountLoopsInPack(pack);
      Title.GetComponent<Text>().text = string.Format("{0} - {1} loops", pack.Genre.ToUpper(), loopsInPack);
      SaleBadge.SetActive(pack.OnSale);

      if (pack.IsFree || pack.Downloaded) {
        StartCoroutine(setCoverImage());
      } else {
        pack.DownloadCover(() => {
          // The download callback can fire after the cell has been disabled. A coroutine cannot
          // start on an inactive object, so the check skips it then.
          if (isActiveAndEnabled) StartCoroutine(setCoverImage());
        });
      }
    }

    private IEnumerator setCoverImage()
    {
      // Loads the cover from disk into a texture and shows the whole of it in the RawImage.
      WWW client = new WWW(pack.CoverPathOnDisk());
      while (!client.isDone) { };
      Texture2D texture = new Texture2D(72, 72);
      client.LoadImageIntoTexture(texture);

      RawImage ri = Cover.GetComponent<RawImage>();
      ri.uvRect = new Rect(0f, 0f, 1f, 1f);
      ri.texture = texture;
      client.Dispose();
      client = null;
      yield return null;
    }
}
