/*
 * Passes the banner's BookConfig to ClickAction when clicked.
 */
using Assets._CrimeStories._Scripts.Model;
using UnityEngine;

public class PromoBannerComponent : MonoBehaviour
{
    public System.Action<BookConfig> ClickAction;
    public BookConfig config;

    public void ResizeBannerToScreenSize(float x)
    {
    }

    /// <summary>
    /// ClickAction must be assigned before a click.
    /// </summary>
    public void OnClick()
    {
        ClickAction(config);
    }
}
