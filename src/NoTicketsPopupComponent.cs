/*
 * Popup for lacking keys; AddTickets grants one key, opens the shop, then hides itself.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using TMPro;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Presenters;
using Assets._CrimeStories._Scripts.Managers.Models;
using UnityEngine.UI;

public class NoTicketsPopupComponent : MonoBehaviour
{
    /// <summary>
    /// Show and Close only toggle the popup's active state.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void AddTickets()
    {
        ModelManager.Instance.AddKeys(1);
        IapManager.Instance.ShowShopAction(true);
        gameObject.SetActive(false);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
