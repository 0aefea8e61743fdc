using UnityEngine;
using UnityEngine.UI;

// Wrapper for the button on the ui
public class RateFeedback : MonoBehaviour
{
    public void SendFeebdack()
    {
        this.gameObject.SetActive(false);
    }

    public void ClosePopup()
    {
        this.gameObject.SetActive(false);
    }

}
