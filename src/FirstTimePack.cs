/*
 * Shows a pack's cover and a selection outline: ConfigureWithPack keeps the pack and loads the
 * sprite "Images/pack" plus its Id from Resources, and SetActive shows or hides the child
 * PackOutline's tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class FirstTimePack : MonoBehaviour
{
    private Color tabColourOn = new Color (236f / 255f, 0f / 255f, 140f / 255f, 255f / 255f);
    /// <summary>
    /// Same RGB as tabColourOn but with zero alpha, so an inactive outline turns invisible rather
    /// than changing colour.
    /// </summary>
    private Color tabColourOff = new Color(236f / 255f, 0f / 255f, 140f / 255f, 0f / 255f);
    private Pack pack;

    public GameObject Cover;

    // Use this for initialization
    public void ConfigureWithPack(Pack pack)
    {
        this.pack = pack;

        var path = string.Format("Images/pack{0}", pack.Id);
        var coverImage = Resources.Load<Sprite>(path);

        Cover.GetComponent<Image>().sprite = coverImage;

    }

    public Pack GetPack()
    {
        return pack;
    }

    public void SetActive(bool active)
    {
        Image outline = gameObject.transform.Find("PackOutline").GetComponent<Image>();

        outline.color = active ? tabColourOn : tabColourOff;
    }

}
