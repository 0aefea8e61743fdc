/*
 * Cycles the Image through every sprite under Images/Loading, one per rendered frame, restarting
 * from the first sprite on each enable and unloading unused assets when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingAnimation : MonoBehaviour
{
    int currentSprite;
    Sprite[] loadingSprite;
    Image image;

    void Start ()
    {
        loadingSprite = Resources.LoadAll<Sprite> ("Images/Loading");
        image = GetComponent<Image> ();
    }

    void OnEnable ()
    {
        currentSprite = 0;
    }

    void OnDisable()
    {
        Resources.UnloadUnusedAssets ();
    }

    void Update()
    {
        image.sprite = loadingSprite[currentSprite];
        currentSprite++;

        if(currentSprite >= loadingSprite.Length)
        {
            currentSprite = 0;
        }
    }
}
