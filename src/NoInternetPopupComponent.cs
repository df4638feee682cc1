/*
 * Shows or hides the no-internet popup by toggling its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoInternetPopupComponent : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
