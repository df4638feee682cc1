/*
 * Displays one shop offer card built from an IAP model. Init fills the amount, price, bonus and
 * pre-bonus labels, picks diamond or ticket artwork, and loads the offer image through the
 * resource manager's callback. The index given to Init later staggers the card's pop-in animation,
 * and clicking the card starts a purchase through the wrapped ShopItem.
 */
using Assets._CrimeStories._Scripts.AssetBundles;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemPresenter : MonoBehaviour
{
    public TextMeshProUGUI amountLabel;
    public TextMeshProUGUI priceLabel;
    public TextMeshProUGUI amountBonusLabel;
    public TextMeshProUGUI bonusPercentLabel;
    public TextMeshProUGUI amountBeforeBonusLabel;
    public Image image;
    public Image amountImage;
    public Image amountBonusImage;
    public Image background;
    public Image buttonImage;
    public GameObject HotDeal;
    public GameObject Bonus;
    public GameObject NoBonus;
    public Sprite BackgroundDiamonds;
    public Sprite BackgroundTickets;
    public Sprite IconDiamonds;
    public Sprite IconTickets;
    ShopItem item;
    /// <summary>
    /// Position among its tab's cards; ShowAnimation waits 0.1 s per step before scaling the card
    /// in.
    /// </summary>
    int ind;

    public void Init(IAPModel model, string backStyle = "", int index = 0, bool active = true)
    {
        // The active flag lets the caller create the card hidden until its pop-in runs.
        gameObject.SetActive(active);
        ind = index;
        item = new ShopItem(model);
        amountLabel.text = item.Model.VG1Amount.ToString();
        amountBonusLabel.text = item.Model.VG1Amount.ToString();
        priceLabel.text = IapManager.Instance.GetPrice(item.Model.ProductID);
        string bonusS = "Bonus";
        // The default word is replaced only if the localization callback has already run when the
        // label is written on the next line.
        LocalizationManager.Instance.GetValueForKey("Key_Bonus", (string val) => {
            bonusS = val;
        });
        bonusPercentLabel.text = model.Bonus.ToString() + "% "+bonusS;
        // Removes the bonus share and rounds down to a multiple of ten: 130 with a 25% bonus gives
        // 13000 / 125 = 104, then 104 / 10 * 10 = 100.
        amountBeforeBonusLabel.text = (((int)(item.Model.VG1Amount * 100f / (100f + model.Bonus))/10) * 10).ToString();
        // Any product type other than diamond gets the ticket artwork.
        if (model.VG1 == GameProductType.diamond)
        {
            background.sprite = BackgroundDiamonds;
            amountImage.sprite = IconDiamonds;
            amountBonusImage.sprite = IconDiamonds;
        }
        else
        {
            background.sprite = BackgroundTickets;
            amountImage.sprite = IconTickets;
            amountBonusImage.sprite = IconTickets;
        }
        ResourceManager.Instance.LoadShopImage(model.ImgSmall, (s) => image.sprite = s);
        // For a bonus of zero or more, exactly one of the bonus and no-bonus layouts is shown; a
        // negative bonus hides both.
        NoBonus.SetActive(model.Bonus == 0);
        Bonus.SetActive(model.Bonus > 0);
        HotDeal.SetActive(false);
    }

    public void LoadUI(bool isLight)
    {
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.shopButton, isLight, (sprite) => buttonImage.sprite = sprite);
    }

    public void ClickItem()
    {
        item.MakeHCTransaction();
    }

    public void ShowWithDelay()
    {
        gameObject.SetActive(true);
        StartCoroutine(ShowAnimation());
    }

    IEnumerator ShowAnimation()
    {
        {
            // Starts at zero scale, waits ind times 0.1 s, then grows to full size in about 0.3 s
            // because progress rises 3.333 per second; index 3 therefore begins after 0.3 s.
            gameObject.transform.localScale = Vector2.zero;
            float rateInit = 3.3333333f;
            float ti = 0f;
            int i = 0;
            while (i < ind)
            {
                yield return new WaitForSeconds(.1f);
                i++;
            }
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                gameObject.transform.localScale = Tweener.Tween.Lerp(Vector2.zero, Vector2.one, ti, Tweener.Easing.QuintIn);
                yield return null;
            }
        }
    }
}
