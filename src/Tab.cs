/*
 * Shows or hides its assigned panel when SetActive is called.
 */
using UnityEngine;

public class Tab : MonoBehaviour {
    public GameObject panel;

    public void SetActive(bool active)
    {
        panel.SetActive(active);
    }
}
