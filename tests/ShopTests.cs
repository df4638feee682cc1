/*
 * Tests the shop, in-app purchases, key refills, diamond spending, rewarded ads and server gifts.
 * xUnit builds a new instance for each test, so each test gets its own unbooted GameRun and can
 * change server files before calling Boot. Dispose clears the static store and ad test flags
 * before disposing the run. StandardPurchasingModule.TestApprovedTransaction decides purchases:
 * null leaves them unpaid, while a string approves them under that transaction id. OpenShop waits
 * for the menu, opens a tab and waits until the shop's blocker is down, and Items reads the offers
 * in display order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Presenters;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static GameRun;

public sealed class ShopTests : IDisposable
{
    readonly GameRun run = new GameRun(boot: false);

    public void Dispose()
    {
        // These flags are static and outlive this instance; left set, they would change the
        // purchase and ad behaviour of later tests.
        StandardPurchasingModule.TestApprovedTransaction = null;
        RewardBasedVideoAd.TestFillAds = false;
        run.Dispose();
    }

    /// <summary>
    /// Read fresh on each use, so it still points at the live model after a reboot.
    /// </summary>
    static PlayerData Model => ModelManager.Instance.Model;

    // The loading screen is gone: the catalogue's bundles are in and the menu takes taps.
    static bool MenuReady() => LoadingPresenter.I != null && Get<CanvasGroup>(LoadingPresenter.I, "canvasForLogo").alpha == 0f;

    ShopPresenter OpenShop(bool tickets)
    {
        // Tapping before the loading screen has faded could miss the menu.
        Assert.True(run.RunUntil(MenuReady), run.Log.ToString());
        if (tickets)
            MenuPresenter.I.OnKeysButtonClick();
        else
            MenuPresenter.I.OnDiamondsButtonClick();
        var shop = GameRun.Find<ShopPresenter>();
        // Waits up to five seconds for the shop canvas to be shown and its blocker hidden before
        // items are read.
        Assert.True(run.RunUntil(() => shop.canvasGroup.activeSelf && !shop.blocker.activeSelf, 5), run.Log.ToString());
        return shop;
    }

    static ShopItemPresenter[] Items(GameObject container) =>
        container.transform.Cast<Transform>().Select(t => t.GetComponent<ShopItemPresenter>()).ToArray();

    [Fact]
    public void ShopOpensOnBothTabsWithTheOffersAndStorePrices()
    {
        run.Boot();
        var shop = OpenShop(tickets: false);
        // Four diamond packs with the prices the store reports, in display order.
        Assert.Equal(new[] { "0.99 USD", "1.99 USD", "4.99 USD", "9.99 USD" }, Items(shop.DiamondsContainer).Select(i => i.priceLabel.text));
        Assert.Equal(new[] { "10", "25", "60", "130" }, Items(shop.DiamondsContainer).Select(i => i.amountLabel.text));
        Assert.Equal("Treasure vault", shop.specialName.text);
        Assert.EndsWith("19.99 USD!", shop.specialPrice.text);

        shop.ActivateTicketsTab();
        Assert.True(run.RunUntil(() => !shop.blocker.activeSelf, 5));
        Assert.True(shop.TicketsTab.activeSelf);
        Assert.Equal(new[] { "0.99 USD", "2.99 USD" }, Items(shop.TicketsContainer).Select(i => i.priceLabel.text));
        Assert.Equal("Master key pack", shop.specialName.text);

        // Asking for the tab already shown leaves the shop usable.
        MenuPresenter.I.OnKeysButtonClick();
        run.RunFor(0.1f);
        Assert.False(shop.blocker.activeSelf);
    }

    [Fact]
    public void AShopTabWithNoSpecialOfferStillOpens()
    {
        var config = Path.Combine(run.ServerData, "engage", "IAP_Config.json");
        // Dropping every line naming a special offer leaves both tabs without one; the special
        // price then shows a placeholder instead of failing the tab.
        File.WriteAllLines(config, File.ReadAllLines(config).Where(l => !l.Contains("_offer_special")));
        run.Boot();
        var shop = OpenShop(tickets: true);
        Assert.Equal(2, Items(shop.TicketsContainer).Length);
        Assert.EndsWith("???!", shop.specialPrice.text);
        shop.ActivateDiamondsTab();
        Assert.True(shop.DiamondsTab.activeSelf);
        Assert.EndsWith("???!", shop.specialPrice.text);
    }

    [Fact]
    public void AnUnpaidPurchaseFailsWithTheTransactionPopupAndTheShopStaysUsable()
    {
        run.Boot();
        var shop = OpenShop(tickets: false);
        var hud = GameRun.Find<HudPresenter>();
        var diamonds = Model.Diamonds;
        // Unpaid because TestApprovedTransaction is null. A second attempt proves that the first
        // failure released TransactionLock and the shop blocker.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            hud.noInternet.gameObject.SetActive(false);
            Items(shop.DiamondsContainer)[0].ClickItem();
            run.RunFor(0.1f);
            Assert.True(hud.noInternet.gameObject.activeSelf);
            Assert.False(IapManager.Instance.TransactionLock.Value);
            Assert.False(hud.ShopBlocker.activeSelf);
        }
        Assert.Equal(diamonds, Model.Diamonds);
        // Matches the message exactly as the code logs it.
        Assert.Contains("Product not availebla or null", run.Log.ToString());
    }

    [Fact]
    public void AnApprovedPurchaseGrantsTheOfferOncePerTransaction()
    {
        // Clears the static back stack so the later Escape only sees entries from this run.
        MenuTests.BackStack.Clear();
        run.Boot();
        var shop = OpenShop(tickets: false);
        int diamonds = Model.Diamonds, keys = Model.Keys;

        StandardPurchasingModule.TestApprovedTransaction = "order-1";
        shop.ClickOnSpecialOffer();
        run.RunFor(0.1f);
        // The special offer grants both currencies, 300 diamonds and 5 keys, and records order-1.
        Assert.Equal(diamonds + 300, Model.Diamonds);
        Assert.Equal(keys + 5, Model.Keys);
        Assert.Contains("order-1", Model.SavedTransactions);
        // Each purchase popup closes on its own back-stack entry; the shop's stays.
        var hud = GameRun.Find<HudPresenter>();
        Get<RewardPopup>(hud, "rewardBuyDiamonds").ClosePopup();
        Get<RewardPopup>(hud, "rewardBuyTickets").ClosePopup();

        // The store hands the same transaction over again: nothing more is granted.
        hud.noInternet.gameObject.SetActive(false);
        // Still approving under order-1: the repeated id is refused, the no-internet popup opens
        // and the lock is released.
        shop.ClickOnSpecialOffer();
        run.RunFor(0.1f);
        Assert.Equal(diamonds + 300, Model.Diamonds);
        Assert.True(hud.noInternet.gameObject.activeSelf);
        Assert.False(IapManager.Instance.TransactionLock.Value);
        Get<Button>(hud.noInternet, "back").onClick.Invoke();

        StandardPurchasingModule.TestApprovedTransaction = "order-2";
        Items(shop.DiamondsContainer)[1].ClickItem();
        run.RunFor(0.1f);
        // order-2 buys the second pack, 25 diamonds: 300 + 25 = 325 over the starting balance.
        Assert.Equal(diamonds + 325, Model.Diamonds);
        Get<RewardPopup>(hud, "rewardBuyDiamonds").ClosePopup();
        EngineLoop.PressKey(KeyCode.Escape);                                // the back button then closes the shop
        Assert.True(run.RunUntil(() => !shop.canvasGroup.activeSelf, 2), run.Log.ToString());
    }

    [Fact]
    public void KeysRefillAfterTheCooldownUpToTheLimit()
    {
        run.Boot();
        var config = ModelManager.Instance.DeltaParameters;
        var label = GameRun.Find<TicketsCounterComponent>().label;
        Model.Keys = 0;
        // With no keys and the cooldown just started, the label counts down from just under its
        // full value.
        Model.LastKeyUsage = DateTime.Now;
        run.RunFor(1.1f);
        Assert.Equal(0, Model.Keys);
        Assert.Matches(@"^(00:59:5\d|01:00:00)$", label.text);

        // One cooldown plus a second in the past earns exactly one key.
        Model.LastKeyUsage = DateTime.Now.AddSeconds(-config.KeysCooldown - 1);
        run.RunFor(1.1f);
        Assert.Equal(1, Model.Keys);

        // Five cooldowns would earn five keys, but the count stops at KeysLimit, and a full count
        // clears the label.
        Model.LastKeyUsage = DateTime.Now.AddSeconds(-5 * config.KeysCooldown);
        run.RunFor(1.1f);
        Assert.Equal(config.KeysLimit, Model.Keys);
        Assert.Equal("", label.text);
    }

    [Fact]
    public void AChapterThatCostsAKeyOpensTheNoTicketsPopupWithNoneLeft()
    {
        run.Boot();
        Assert.True(run.RunUntil(MenuReady), run.Log.ToString());
        // A finished first chapter makes chapter 2 of book_01 the next one, and it costs a key.
        Model.Books.Add(new ReadedBook { BookID = "book_01", ChapterID = "book_01_ch1", ChapterNumber = 1, BookWasFinished = true });
        Model.Keys = 0;
        var hud = GameRun.Find<HudPresenter>();
        // The featured book's card: its play button plays book_01, whose next chapter costs a key.
        var play = Get<Button>(Get<ChapterPreview>(Get<object>(MenuPresenter.I, "featureArea"), "chapterPreview"), "playButton");
        play.onClick.Invoke();
        run.RunFor(0.5f);
        Assert.True(hud.noTickets.gameObject.activeSelf);
        Assert.Equal(0, Model.Keys);
        Assert.DoesNotContain(Model.SavedPurchases, p => p.BookID == "book_01" && p.ChapterNumber == 2);

        Model.Keys = 1;
        hud.noTickets.gameObject.SetActive(false);
        // With one key, the key is spent and the purchase recorded at once, without frames run,
        // and no popup opens.
        play.onClick.Invoke();
        Assert.Equal(0, Model.Keys);
        Assert.Contains(Model.SavedPurchases, p => p.BookID == "book_01" && p.ChapterNumber == 2);
        Assert.False(hud.noTickets.gameObject.activeSelf);
    }

    [Fact]
    public void WithoutDiamondsAPaidStepOpensTheNoDiamondsOffer()
    {
        run.Boot();
        // Waits for the IAP config so the no-diamonds popup can show an offer price.
        Assert.True(run.RunUntil(() => IapManager.Instance.IAPConfig != null));
        var hud = GameRun.Find<HudPresenter>();
        hud.noDiamonds.gameObject.SetActive(false);
        Model.Diamonds = 3;

        // Spending more than the balance returns false, leaves the balance at 3 and opens the
        // no-diamonds offer.
        Assert.False(ModelManager.Instance.SpendDiamond(5));
        Assert.Equal(3, Model.Diamonds);
        Assert.True(hud.noDiamonds.gameObject.activeSelf);
        Assert.EndsWith("(1.99 USD)", Get<TMPro.TextMeshProUGUI>(hud.noDiamonds, "backText").text);

        hud.noDiamonds.gameObject.SetActive(false);
        // Checking an affordable amount opens no popup.
        Assert.True(ModelManager.Instance.CanSpendDiamond(3));
        Assert.False(hud.noDiamonds.gameObject.activeSelf);
    }

    [Fact]
    public void ARewardedAdIsOfferedOnlyWhenOneLoadsAndGivesOneDiamond()
    {
        run.Boot();
        var admob = GameRun.Find<AdmobManager>();
        var noAd = false;
        // With no ad filled, OnOpenAdd calls its callback straight away to report that nothing can
        // be offered.
        admob.OnOpenAdd(() => noAd = true);
        Assert.True(noAd);

        RewardBasedVideoAd.TestFillAds = true;
        Assert.True(run.RunUntil(() => RewardBasedVideoAd.Instance.IsLoaded(), 40));
        var diamonds = Model.Diamonds;
        // With an ad loaded, the callback must not run; noAd staying true at the end shows this.
        admob.OnOpenAdd(() => noAd = false);
        var reward = Get<RewardPopup>(MenuPresenter.I, "rewardAdPopup");
        reward.gameObject.SetActive(false);
        Get<Button>(Get<MessageBox>(MenuPresenter.I, "watchAd"), "yes").onClick.Invoke();
        Assert.True(run.RunUntil(() => reward.gameObject.activeSelf, 2));
        reward.ClosePopup();
        // Closing the reward popup credits one diamond.
        Assert.Equal(diamonds + 1, Model.Diamonds);
        Assert.True(noAd);
    }

    [Fact]
    public void AServerGiftIsCreditedOnceAndDeleted()
    {
        // Makes the game's user id the gift's recipient before the gift tool writes its record.
        File.WriteAllText(Path.Combine(run.DataPath, "firebase_user"), "gift-user");
        var record = Path.Combine(run.ServerData, "gift_config", "gift-user.json");
        var catalogue = Path.Combine(run.ServerData, "shop_config", "dev_02.json");
        // Runs the tool entry point on the shop catalogue with form inputs that send 7 diamonds
        // and a message, then presses SendGiftButton.
        Program.Main(new[] { "--tool", catalogue, "playerIDInput=gift-user", "amountInput=7", "messageInput=Thanks", "isDiamondGift=true", "SendGiftButton" });
        Assert.True(File.Exists(record), run.Log.ToString());
        var sent = File.ReadAllText(record);
        run.Boot();

        var popup = Get<RewardPopup>(GameRun.Find<HudPresenter>(), "rewardBuyDiamonds");
        // On boot the gift shows in the diamonds reward popup carrying its message.
        Assert.True(run.RunUntil(() => popup.gameObject.activeSelf && Get<TMPro.TextMeshProUGUI>(popup, "description").text == "Thanks", 10), run.Log.ToString());
        var diamonds = Model.Diamonds;
        popup.ClosePopup();
        // Closing the popup credits the gift, deletes the server record and stores its giftID as
        // consumed.
        Assert.True(run.RunUntil(() => !File.Exists(record), 5));
        Assert.Equal(diamonds + 7, Model.Diamonds);
        Assert.Contains(JsonUtility.FromJson<Assets._CrimeStories._Scripts.Model.GiftConfig>(sent).giftID, Model.ConsumedGifts);
        run.RunFor(1);

        // Still on the server after it was credited, the gift is not offered again.
        File.WriteAllText(record, sent.Replace("Thanks", "Again"));
        run.Boot();
        run.RunFor(3);
        popup = Get<RewardPopup>(GameRun.Find<HudPresenter>(), "rewardBuyDiamonds");
        // The giftID in the rewritten record is already consumed, so neither the new message nor
        // more diamonds appear.
        Assert.NotEqual("Again", Get<TMPro.TextMeshProUGUI>(popup, "description").text);
        Assert.Equal(diamonds + 7, Model.Diamonds);
    }
}
