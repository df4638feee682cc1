/*
 * Runs the in-app shop screen, which has a diamonds tab and a tickets tab. After all managers
 * initialize, it subscribes to IapManager's show and hide actions. Opening a closed shop rebuilds
 * every offer card from the IAP config, selects the requested tab without animation and slides the
 * header and tab bar in. A show request on an open shop only switches tabs, and only when the tab
 * differs. Each tab shows its own special offer, and loading that offer's big image is what makes
 * the screen visible. A blocker is enabled while an opening or tab change animates, and hiding
 * slides both parts out before deactivating the screen.
 */
using Assets._CrimeStories._Scripts.IAP;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ShopPresenter : MonoBehaviour
{

    public GameObject upperPart;
    public GameObject lowerTab;
    public Image staticBackground;
    /// <summary>
    /// Its active state is how Show tells whether the shop is open; it is deactivated after the
    /// hide slide finishes.
    /// </summary>
    public GameObject canvasGroup;
    public Button DiamondsActive;
    public Button DiamondsInActive;
    public Button TicketsActive;
    public Button TicketsInActive;
    public GameObject DiamondsTab;
    public GameObject TicketsTab;
    public GameObject DiamondsContainer;
    public GameObject TicketsContainer;
    public ShopItemPresenter itemPresenter;
    public TMPro.TextMeshProUGUI specialName;
    public TMPro.TextMeshProUGUI specialPrice;
    public TMPro.TextMeshProUGUI ticketsLabel;
    public TMPro.TextMeshProUGUI diamondsLabel;
    public TMPro.TextMeshProUGUI ticketsLabelOff;
    public TMPro.TextMeshProUGUI diamondsLabelOff;
    public Image specialImage;
    public Image specialBackground;
    public Color colorForDiamond;
    public Color colorForTicket;
    /// <summary>
    /// Turned on when a show or tab switch starts, and off at the end of the opening or tab
    /// animation.
    /// </summary>
    public GameObject blocker;
    /// <summary>
    /// Set by InitItems when the config has a matching model; a later rebuild that finds none keeps
    /// the earlier values, and they stay null if none was ever found.
    /// </summary>
    private ShopItem specialOfferDiamonds;
    private ShopItem specialOfferTickets;
    private string specialOfferDiamondsName;
    private string specialOfferTicketsName;
    private readonly List<IDisposable> binds = new List<IDisposable>();
    /// <summary>
    /// True while the diamonds tab is selected; starts false.
    /// </summary>
    bool isDiamondTab;
    /// <summary>
    /// Rest positions for the slide animations; the lower one is captured from the tab bar's
    /// position the first time an animation runs.
    /// </summary>
    Vector3 upperPartPosition;
    Vector3 lowerPartPosition;
    /// <summary>
    /// Light mode passed to newly created cards, so only cards built after LoadUI pick up a change.
    /// </summary>
    bool IsLight = true;
    List<ShopItemPresenter> ticketOffers = new List<ShopItemPresenter>();
    List<ShopItemPresenter> diamondOffers = new List<ShopItemPresenter>();
    protected void Awake()
    {
        Bind();
    }

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    private void Bind()
    {
        binds.Add(InitGameBehaviour.AllManagersInitialized.Where(a => a).Subscribe(_ =>
        {
            RegisterFunctions();
        }));
    }

    private void Unbind()
    {
        for (var i = binds.Count - 1; i >= 0; --i)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
    }

    public void LoadUI(bool isLight)
    {
        Color color = Color.white;
        // Light mode uses #292A4B and dark mode #AA167A, and the result is applied to all five
        // labels.
        ColorUtility.TryParseHtmlString(isLight ? "#292A4B" : "#AA167A", out color);
        specialName.color = color;
        ticketsLabel.color = color;
        diamondsLabel.color = color;
        ticketsLabelOff.color = color;
        diamondsLabelOff.color = color;
        IsLight = isLight;
    }

    private void RegisterFunctions()
    {
        // Both handlers are added each time registration runs.
        IapManager.Instance.ShowShopAction += Show;
        IapManager.Instance.HideShopAction += Hide;
    }

    private void InitItems()
    {
        ticketOffers.Clear();
        diamondOffers.Clear();
        // Old cards are destroyed and the lists cleared, so each opening starts from the current
        // config.
        foreach (Transform child in DiamondsContainer.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in TicketsContainer.transform)
        {
            Destroy(child.gameObject);
        }
        var config = IapManager.Instance.IAPConfig;
        //Diamonds
        int ind = 0;
        // Offers whose IAP name has no model are skipped, and ind counts only created cards, so
        // the stagger has no gaps; if the second of three offers is missing, the cards get indexes
        // 0 and 1.
        foreach (IAPOffer offer in config.DiamondOffers)
        {
            var iapmodel = config[offer.IAPName];
            if (iapmodel != null)
            {
                var prezenter = Instantiate(itemPresenter, DiamondsContainer.transform);
                // Cards are created inactive, and ShowWithDelay activates them when the tab
                // animates in.
                prezenter.Init(iapmodel, offer.Style, ind, false);
                prezenter.LoadUI(IsLight);
                diamondOffers.Add(prezenter);
                ind++;
            }
        }
        //Tickets
        ind = 0;
        foreach (IAPOffer offer in config.KeyOffers)
        {
            var iapmodel = config[offer.IAPName];
            if (iapmodel != null)
            {
                var prezenter = Instantiate(itemPresenter, TicketsContainer.transform);
                prezenter.Init(iapmodel, offer.Style, ind, false);
                prezenter.LoadUI(IsLight);
                ticketOffers.Add(prezenter);
                ind++;
            }
        }
        //DiamondSpecial
        var specialModel = config[config.DiamondOfferSpecial.IAPName];
        // The special offer's name and item are replaced only when its IAP name resolves to a
        // model.
        if (specialModel != null)
        {
            specialOfferDiamondsName = config.DiamondOfferSpecial.OfferName;
            specialOfferDiamonds = new ShopItem(specialModel);
        }
        specialModel = config[config.KeyOfferSpecial.IAPName];
        if (specialModel != null)
        {
            specialOfferTicketsName = config.KeyOfferSpecial.OfferName;
            specialOfferTickets = new ShopItem(specialModel);
        }
    }

    private void Show(bool ticketsTab)
    {
        // isDiamondTab equal to ticketsTab means the requested tab differs from the current one,
        // so the blocker covers an opening or a tab switch but not a repeated request for the
        // visible tab.
        if (!canvasGroup.gameObject.activeInHierarchy || isDiamondTab == ticketsTab)
            blocker.SetActive(true);
        if (canvasGroup.gameObject.activeInHierarchy)
        {
            // On an open shop only a real tab change animates; asking for the current tab does
            // nothing.
            if (isDiamondTab && ticketsTab)
            {
                ActivateTicketsTab();
            }
            if (!isDiamondTab && !ticketsTab)
            {
                ActivateDiamondsTab();
            }
        }
        else
        {
            // A closed shop is rebuilt, switched to the requested tab without the tab animation,
            // then opened; ShowAnimation receives true for the diamonds tab.
            InitItems();
            if (ticketsTab)
            {
                ActivateTicketsTab(false);
            }
            else
            {
                ActivateDiamondsTab(false);
            }
            StartCoroutine(ShowAnimation(!ticketsTab));
        }
    }

    private void Hide()
    {
        StartCoroutine(HideAnimation());
    }

    public void ActivateDiamondsTab(bool withAnimation = true)
    {
        // Resets the tab's scroll view to normalized position zero before showing it.
        DiamondsTab.GetComponentInChildren<ScrollRect>().normalizedPosition = Vector2.zero;
        DiamondsActive.gameObject.SetActive(true);
        DiamondsInActive.gameObject.SetActive(false);
        TicketsActive.gameObject.SetActive(false);
        TicketsInActive.gameObject.SetActive(true);
        DiamondsTab.SetActive(true);
        TicketsTab.SetActive(false);
        specialName.text = specialOfferDiamondsName;
        // With no special offer the price reads ???.
        var price = specialOfferDiamonds != null? IapManager.Instance.GetPrice(specialOfferDiamonds.Model.ProductID) : "???";
        // The price text is set inside the localization callback as the localized prefix, the
        // price and an exclamation mark.
        LocalizationManager.Instance.GetValueForKey("Key_NowOnlyFor", (string val) => specialPrice.text = val + price + "!");
        specialBackground.color = colorForDiamond;
        // Without a special offer the screen is activated at once; otherwise activation waits for
        // the special image callback.
        if (specialOfferDiamonds == null)
            canvasGroup.gameObject.SetActive(true);
        else
        ResourceManager.Instance.LoadShopImage(specialOfferDiamonds.Model.ImgBig, (s) =>
        {
            specialImage.sprite = s;
            canvasGroup.gameObject.SetActive(true);
        });
        // Set right away, even while the special image may still be loading.
        isDiamondTab = true;
        if (withAnimation)
        {
            StartCoroutine(ChangeTabAnimation(true));
        }
    }

    public void ActivateTicketsTab(bool withAnimation = true)
    {
        // Mirrors ActivateDiamondsTab for tickets, using the ticket special offer and color and
        // clearing isDiamondTab.
        TicketsTab.GetComponentInChildren<ScrollRect>().normalizedPosition = Vector2.zero;
        DiamondsActive.gameObject.SetActive(false);
        DiamondsInActive.gameObject.SetActive(true);
        TicketsActive.gameObject.SetActive(true);
        TicketsInActive.gameObject.SetActive(false);
        DiamondsTab.SetActive(false);
        TicketsTab.SetActive(true);
        specialName.text = specialOfferTicketsName;
        var price = specialOfferTickets != null ? IapManager.Instance.GetPrice(specialOfferTickets.Model.ProductID) : "???";
        LocalizationManager.Instance.GetValueForKey("Key_NowOnlyFor", (string val) => specialPrice.text = val + price + "!");
        specialBackground.color = colorForTicket;
        if (specialOfferTickets == null)
            canvasGroup.gameObject.SetActive(true);
        else
        ResourceManager.Instance.LoadShopImage(specialOfferTickets.Model.ImgBig, (s) =>
        {
            specialImage.sprite = s;
            canvasGroup.gameObject.SetActive(true);
        });
        isDiamondTab = false;
        if (withAnimation)
        {
            StartCoroutine(ChangeTabAnimation(false));
        }

    }

    public void ClickOnSpecialOffer()
    {
        // Buys the special offer of the selected tab; nothing happens if that tab has none.
        if (isDiamondTab)
        {
            if (specialOfferDiamonds != null)
            {
                specialOfferDiamonds.MakeHCTransaction();
            }
        }
        else
        {
            if (specialOfferTickets != null)
            {
                specialOfferTickets.MakeHCTransaction();
            }
        }
    }

    IEnumerator ChangeTabAnimation(bool diamonds)
    {
        staticBackground.gameObject.SetActive(true);
        // The static background takes the color of the tab being left and sits behind the sliding
        // header.
        staticBackground.color = diamonds? colorForTicket : colorForDiamond;
        if (upperPartPosition == Vector3.zero)
        {
            upperPartPosition = Vector3.zero;
        }
        // The header starts above its rest position by its own height minus 450 units, so a
        // 1200-unit header starts 750 units higher.
        Vector3 upStart = new Vector3(upperPartPosition.x, upperPartPosition.y + (upperPart.transform as RectTransform).rect.height - 450);
        upperPart.transform.localPosition = upStart;
        List<ShopItemPresenter> items = diamonds ? diamondOffers : ticketOffers;
        foreach (var item in items)
        {
            // Each card runs its own staggered pop-in while the header slides.
            item.ShowWithDelay();
        }
        {
            // Progress rises 1.25 per second, so the slide takes about 0.8 s with a QuintOut ease.
            float rateInit = 1.25f;
            float ti = 0f;
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                upperPart.transform.localPosition = Tweener.Tween.Lerp(upStart, upperPartPosition, ti, Tweener.Easing.QuintOut);
                yield return null;
            }
        }
        // Input is released only after the slide completes.
        blocker.SetActive(false);
    }
    IEnumerator ShowAnimation( bool diamonds)
    {
        if (upperPartPosition == Vector3.zero)
        {
            upperPartPosition = Vector3.zero;
        }
        // The tab bar's rest position is cached only while it is still zero, so a real rest
        // position of exactly zero would be read again on every run.
        if (lowerPartPosition == Vector3.zero)
        {
            lowerPartPosition = lowerTab.transform.localPosition;
        }
        Vector3 upStart = new Vector3(upperPartPosition.x, upperPartPosition.y + (upperPart.transform as RectTransform).rect.height - 450);
        // The tab bar starts 500 units below its rest position.
        Vector3 downStart = new Vector3(lowerPartPosition.x, lowerPartPosition.y - 500);
        upperPart.transform.localPosition = upStart;
        lowerTab.transform.localPosition = downStart;
        {
            float rateInit = 1.25f;
            float ti = 0f;
            float t2 = 0f;
            List<ShopItemPresenter> items = diamonds ? diamondOffers : ticketOffers;
            bool showedItems = false;
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                upperPart.transform.localPosition = Tweener.Tween.Lerp(upStart, upperPartPosition, ti, Tweener.Easing.QuintOut);
                // The tab bar moves 2.2 times faster than the header and jumps to its end once
                // header progress reaches 0.4; at ti 0.39 it sits at 0.858, then at 1.
                if (ti < .4f)
                {
                    t2 = ti * 2.2f;
                }
                else
                {
                    t2 = 1;
                }
                // Cards start their pop-in once header progress passes 0.2, about 0.16 s in, and
                // this happens only once.
                if (ti > .2f && !showedItems)
                {
                    showedItems = true;
                    foreach (var item in items)
                    {
                        item.ShowWithDelay();
                    }
                }
                lowerTab.transform.localPosition = Tweener.Tween.Lerp(downStart, lowerPartPosition, t2, Tweener.Easing.QuintIn);
                yield return null;
            }
            // Pins the tab bar exactly at rest after the loop.
            lowerTab.transform.localPosition = lowerPartPosition;
        }
        // Input is released only when the opening slide has finished.
        blocker.SetActive(false);
    }

    IEnumerator HideAnimation()
    {
        // The static background left over from tab switches is hidden before sliding out.
        staticBackground.gameObject.SetActive(false);
        if (upperPartPosition == Vector3.zero)
        {
            upperPartPosition = Vector3.zero;
        }
        if (lowerPartPosition == Vector3.zero)
        {
            lowerPartPosition = lowerTab.transform.localPosition;
        }
        Vector3 upStart = new Vector3(upperPartPosition.x, upperPartPosition.y + (upperPart.transform as RectTransform).rect.height - 450);
        Vector3 downStart = new Vector3(lowerPartPosition.x, lowerPartPosition.y - 500);
        {
            // Progress rises 2.5 per second, so both parts slide back to their start offsets in
            // about 0.4 s with QuintIn.
            float rateInit = 2.5f;
            float ti = 0f;
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                upperPart.transform.localPosition = Tweener.Tween.Lerp(upperPartPosition, upStart, ti, Tweener.Easing.QuintIn);
                lowerTab.transform.localPosition = Tweener.Tween.Lerp(lowerPartPosition, downStart, ti, Tweener.Easing.QuintIn);
                yield return null;
            }
        }
        // Deactivating the screen makes the next Show take the rebuild-and-open path.
        canvasGroup.gameObject.SetActive(false);
    }
}
