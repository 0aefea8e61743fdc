/*
 * Shows a pack's cover in a RawImage. It loads the cover from disk right away when the pack is
 * downloaded or free, and otherwise after DownloadCover's callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CreatePackCell : MonoBehaviour {

	public GameObject Cover;
	public int id;
	private Pack pack;

	public void OnDisable ()
	{
		CancelInvoke ();
	}

	public void ConfigureWithPack (Pack pack)
	{
		this.pack = pack;
		id = pack.Id;
		if (pack.Downloaded || pack.IsFree) {
			StartCoroutine (setCoverImage ());
		} else {
			pack.DownloadCover (delegate {
				StartCoroutine (setCoverImage ());
			});
		}
	}

	IEnumerator setCoverImage ()
	{
		WWW client = new WWW (pack.CoverPathOnDisk());
			do {
			} while (!client.isDone);
				// 72×72 is only a starting size, because LoadImageIntoTexture resizes the texture
				// to the image's own dimensions.
				Texture2D texture = new Texture2D (72, 72);
				client.LoadImageIntoTexture (texture);
				RawImage r = Cover.GetComponent<RawImage> ();
				r.uvRect = new Rect (0f, 0f, 1f, 1f);
				r.texture = texture;
				client.Dispose ();
				client = null;
		yield return null;
	}
}
