/*
 * Drives the in-story HUD: it fades the shop, settings and wardrobe buttons in and out, shows
 * error, purchase and gift popups, and reacts to manager callbacks. Awake attaches a pre-init
 * handler that adds this object as an event observer, and waits for AllManagersInitialized to turn
 * true. When it does, RegisterToManager subscribes to the transaction lock, FlowManager events and
 * dialogue actions, then waits for an app config before loading themed sprites. Taps in Update
 * restart an idle timer that reveals the buttons. isHudVisible and shouldHideHudAfterClick
 * coordinate the show and hide coroutines. LoadUI reads settings.DarkMode, so OnLoadSettings must
 * have run before it.
 */
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Managers;
using static Assets._CrimeStories._Scripts.Managers.AssetBundleManager;
using static Assets._CrimeStories._Scripts.Managers.AuthManager;
using static Assets._CrimeStories._Scripts.Managers.DeltaDNAManager;
using static Assets._CrimeStories._Scripts.Managers.MenuManager;
using static Assets._CrimeStories._Scripts.Managers.SettingsManager;
using static Assets._CrimeStories._Scripts.Managers.SocialsManager;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using Assets._CrimeStories._Scripts.Views;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Tweener;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


public class HudPresenter : MonoBehaviour, IapManager.INoInternet, Assets._CrimeStories._Scripts.Managers.AssetBundleManager.IException, IOnSingInFailed, IConnectingEnd, IConnectingException, Assets._CrimeStories._Scripts.Managers.DeltaDNAManager.IException, FlowManager.INoEnoughPoints, LocalizationManager.IGetLocalizationValue, IOpenGiftPopup, IOpenNoTicketsPopup, ModelManager.IOnDiamondsBuy, ModelManager.IOnTicketssBuy, ModelManager.INoDiamonds, ILoadSettings, IReloadUI, ISocialAuthFailed, IEventObserver
{

	/// <summary>
	/// Holds Rx subscriptions: the AllManagersInitialized one from Bind and the TransactionLock one
	/// from RegisterToManager. Unbind disposes both.
	/// </summary>
	private readonly List<IDisposable> binds = new List<IDisposable>();
	/// <summary>
	/// Theme flag passed to every popup and sprite load. It is recomputed in LoadUI as the inverse
	/// of settings.DarkMode.
	/// </summary>
	private bool isLight = true;


	public GameObject invisibleButtonsContainer;
	public GameObject ShopButton;
	public GameObject SettingsButton;
	public GameObject WardrobeButton;
	public CanvasGroup canvas;
	public Canvas canvasRoot;
	public PopupwithImage noInternet;
	public PopupwithImage noDiamonds;
	public PopupwithImage noTickets;
	public PopupwithImage rateUS;
	public OptionsPopupForGame optionsPopup;
	public TextMeshProUGUI chapterName;
	public GameObject ifIphoneX;
	public GameObject ShopBlocker;
	public GameObject Circle;
	public CanvasGroup NoPoints;
	public Image backToShopButtonImage;
	public Image settingsImage;
	public Image wardrobeImage;

	/// <summary>
	/// Set at the start of ShowHudAnimation and cleared only at the end of HideHudAnimation.
	/// ShowHud and the idle timer therefore never start a show while the buttons are up or still
	/// fading out.
	/// </summary>
	private bool isHudVisible;
	/// <summary>
	/// True only when the idle timer revealed the buttons. The next tap then hides them instead of
	/// waiting for HideHudAfterTime.
	/// </summary>
	private bool shouldHideHudAfterClick;
	/// <summary>
	/// Popup offer chosen in OnNoDiamonds. OpenShopDiamonds buys it, and does nothing while it is
	/// still null.
	/// </summary>
	private IAPModel model;

	private Coroutine hideCounter;
	private Coroutine circleAnim;
	private Coroutine noPointsCorutine;
	private Coroutine showHudAfterTime;

	/// <summary>
	/// Stays null until OnConnectingEnd runs. LoadUIAfterConfigGet polls it.
	/// </summary>
	private AppConfig appConfig = null;
	private Settings settings = null;

	[SerializeField]
	RewardPopup rewardBuyDiamonds;
	[SerializeField]
	RewardPopup rewardBuyTickets;

	protected void Awake()
	{
		// The handler ignores the method-observer callback and only adds this object through
		// addEventObserver.
		ManagerBase.OnPreInit += ManagerBase_OnPreInit;
		Bind();
	}

    private void Start()
    {
		ifIphoneX.SetActive(true);
		var height = (canvasRoot.transform as RectTransform).rect.height;
		// Converts the unsafe pixel height to canvas units and halves it. Example: screen 2436 px,
		// safe area 2202 px, canvas height 1218 gives 234 / (2 * 2) = 58.5 units for the spacer.
		var addicionalSpace = (Screen.height - Screen.safeArea.height) / (Screen.height / height * 2);
		// Clamped so the spacer never gets a negative size.
		if(addicionalSpace < 0)
        {
			addicionalSpace = 0;
        }
		(ifIphoneX.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, addicionalSpace);
	}

    private void ManagerBase_OnPreInit(Action<IEventObserver> addEventObserver, Action<IMethodObserver> addMethodObserver)
	{
		addEventObserver(this);
	}

	protected virtual void OnDestroy()
	{
		Unbind();
	}

	private void Bind()
	{
		// The Where filter drops false values, so RegisterToManager runs on each true emission
		// only.
		binds.Add(InitGameBehaviour.AllManagersInitialized
			.Where(a => a)
			.Subscribe(_ =>
			{
				RegisterToManager();
			}));
	}

	private void Unbind()
	{
		// Walks backwards so RemoveAt never shifts an entry that has not been disposed yet.
		for (int i = binds.Count - 1; i >= 0; i--)
		{
			binds[i].Dispose();
			binds.RemoveAt(i);
		}
	}

	private void RegisterToManager()
	{

		binds.Add(IapManager.Instance
			.TransactionLock
			.Subscribe(ActivateShopBlocker));

		FlowManager.Instance.EnableHUD += EnableHUD;
		// A chapter that ends back in the menu drops the back-button entry EnableHUD pushed.
		FlowManager.Instance.RegisterAction(ArticyFunction.ChapterEnd, InputManager.OnCloseWindow);
		FlowManager.Instance.WardrobeButtonEnable += EnableWardrobeButton;
		// The dialogue HideIcons function fully disables the HUD, the same as BackToShop minus the
		// back action.
		FlowManager.Instance.RegisterAction((ArticyFunction)Functions.HideIcons, DisableHUD);
		FlowManager.Instance.RegisterAction((ArticyFunction)Functions.ShowGift, ShowGift);
		StartCoroutine(LoadUIAfterConfigGet());
	}

    private void Update()
    {
		// touchCount > 0 is true on every frame a finger stays down. A held touch therefore keeps
		// restarting the 15-second reveal timer.
		if (Input.GetMouseButtonDown(0) || Input.touchCount > 0)
        {
			StartTimerForShowingHUD();
		}
    }

    IEnumerator LoadUIAfterConfigGet()
	{
		// Polls once per frame until OnConnectingEnd stores a config.
		while (appConfig == null)
			yield return null;

		LoadUI();
	}

	public void LoadUI()
	{
		isLight = !settings.DarkMode;

		noInternet.LoadUI(isLight);
		noDiamonds.LoadUI(isLight);
		noTickets.LoadUI(isLight);
		optionsPopup.LoadUI(isLight);

		// Sprites are assigned in callbacks, so each image updates whenever its load completes.
		// ReloadUI repeats this after a theme change.
		ResourceManager.Instance.LoadUIMenu(UIMenuNames.homeButton, isLight, (sprite) => backToShopButtonImage.sprite = sprite);
		ResourceManager.Instance.LoadUIMenu(UIMenuNames.optionButton, isLight, (sprite) => settingsImage.sprite = sprite);
		ResourceManager.Instance.LoadUIMenu(UIMenuNames.wardrobeButton, isLight, (sprite) => wardrobeImage.sprite = sprite);
	}

	void EnableWardrobeButton(bool enable)
	{
		// The button stays usable only if the caller enables it and the current book both allows
		// the wardrobe and has at least one element.
		WardrobeButton.GetComponent<Button>().interactable = enable && FlowManager.Instance.readedBook.WardrobeEnabled && FlowManager.Instance.readedBook.WardrobeElements.Count > 0;
	}

	void ActivateShopBlocker(bool active)
	{
		ShopBlocker.SetActive(active);
		// Stops the previous spinner first, so repeated lock toggles never run two rotations at
		// once.
		if (circleAnim != null)
		{
			StopCoroutine(circleAnim);
		}
		if (active)
		{
			circleAnim = StartCoroutine(AnimateCircle());
		}


	}

	public void BackToShop()
	{
		// Pops the back-button entry that EnableHUD pushed before hiding and running the flow's
		// back action.
		InputManager.OnCloseWindow();
		DisableHUD();
		if (FlowManager.Instance.BackToShopAction != null)
		{
			FlowManager.Instance.BackToShopAction();
		}
	}

	void OpenShopTicket()
	{
		IapManager.Instance.ShowShopAction(true);
	}

	void OpenShopDiamonds()
	{
		if (model != null) {
			ShopItem item = new ShopItem(model);
			item.MakeHCTransaction();
		}
		
	}

	void EnableHUD()
	{

		// Makes the device back button call BackToShop while the HUD is enabled.
		InputManager.OnOpenWindow(BackToShop);
		invisibleButtonsContainer.SetActive(true);
	}

	void DisableHUD()
	{
		invisibleButtonsContainer.SetActive(false);
		// Stopping both timers keeps a pending auto-hide or 15-second reveal from acting on a
		// disabled HUD.
		if (hideCounter != null)
		{
			StopCoroutine(hideCounter);
		}
		if (showHudAfterTime != null)
		{
			StopCoroutine(showHudAfterTime);
		}
		StartCoroutine(HideHudAnimation());
	}

	public void ShowHud()
	{
		// Produces text such as "BookName, Ch 3" from the current book and chapter.
		this.chapterName.text = string.Format("{0}, Ch {1}", FlowManager.Instance.actualBook.BookName, FlowManager.Instance.readedBook.ChapterNumber.ToString());
		if (!isHudVisible)
		{
			StartCoroutine(ShowHudAnimation(true));
		}
	}

	IEnumerator ShowHudAnimation(bool hideAfterTime)
	{
		isHudVisible = true;
		ShopButton.SetActive(true);
		SettingsButton.SetActive(true);
		WardrobeButton.SetActive(true);

		// 1 / 0.3 ≈ 3.33 per second, so ti reaches 1 after about 0.3 s, roughly 18 frames at 60
		// fps.
		float rateInit = 1.0f / 0.3f;
		float ti = 0;
		canvas.alpha = 0;

		while (ti < 1)
		{

			ti += Time.deltaTime * rateInit;
			canvas.alpha = Mathf.Lerp(0, 1, ti);
			ShopButton.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
			SettingsButton.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
			WardrobeButton.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
			yield return null;
		}

		// ShowHud passes true, which auto-hides after 5 s. The idle timer passes false and relies
		// on the next tap instead.
		if (hideAfterTime)
		{
			hideCounter = StartCoroutine(HideHudAfterTime());
		}
	}

	public void OnLoadSettings(Settings _settings)
	{
		settings = _settings;
		optionsPopup.Set(settings);
	}

	public void ShowSettings()
	{
		optionsPopup.Show();
	}

	public void ShowWardrobe()
	{
		// Only the auto-hide is cancelled and the container stays active, unlike DisableHUD, so
		// taps can still start the idle timer.
		if (hideCounter != null)
		{
			StopCoroutine(hideCounter);
		}
		StartCoroutine(HideHudAnimation());

		if (FlowManager.Instance.WardrobeAction != null)
		{
			FlowManager.Instance.WardrobeAction();
		}
	}



	IEnumerator HideHudAfterTime()
	{
		float hideTime = 5f;
		yield return new WaitForSeconds(hideTime);
		StartCoroutine(HideHudAnimation());
	}

	IEnumerator HideHudAnimation()
	{
		// Cleared first, so a tap during the fade does not queue another hide.
		shouldHideHudAfterClick = false;

		float rateInit = 1.0f / 0.3f;
		float ti = 0;

		while (ti < 1f)
		{
			ti += Time.deltaTime * rateInit;
			canvas.alpha = Mathf.Lerp(1, 0, ti);
			ShopButton.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
			SettingsButton.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
			WardrobeButton.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
			yield return null;
		}

		// Final values are set explicitly because the last loop step can overshoot ti past 1.
		canvas.alpha = 0;
		ShopButton.SetActive(false);
		SettingsButton.SetActive(false);
		WardrobeButton.SetActive(false);
		isHudVisible = false;
	}

	public IEnumerator AnimateCircle()
	{
		// Never ends on its own. ActivateShopBlocker stops it when the lock clears.
		while (true)
		{
			float rateInit = 1f;
			float ti = 0;

			while (ti < 1f)
			{
				ti += Time.deltaTime * rateInit;
				// Rotates 360 degrees clockwise per second. The inner ti loop only marks
				// one-second laps.
				Circle.transform.Rotate(Vector3.forward, -360 * Time.deltaTime * rateInit);
				yield return null;
			}
		}
	}

	public void OpenNoTickets()
	{
		
		// These defaults stay if a localization callback has not run by the time Show is called.
		string title = "title";
		string desc = "desc";
		string yes = "yes";
		string no = "no";

		LocalizationManager.Instance.GetValueForKey("Hud_Key_NeedTicketsTit", val => title = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_NeedTicketsDesc", val => desc = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_TicketShop", val => yes = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_Close", val => no = val);

		noTickets.Show(title, desc, yes, OpenShopTicket, no, ClosePopup);
	}

	public void OnNoDiamonds()
	{
		// The config is indexed by its own PopupOffer key to pick the offer shown here.
		model = IapManager.Instance.IAPConfig[IapManager.Instance.IAPConfig.PopupOffer];
		string title = "title";
		string desc = "desc";
		string diam = "yes";
		string buy = "no";

		LocalizationManager.Instance.GetValueForKey("Hud_Key_NeedDiamTit", val => title = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_NeedTDiamDesc", val => desc = val);
		LocalizationManager.Instance.GetValueForKey("Key_Diamonds", val => diam = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_Buy", val => buy = val);

		// The first button shows the offer amount, e.g. "500 Diamonds", and starts the purchase.
		// The second shows the buy label with the store price and only closes the popup.
		noDiamonds.Show(title, desc, model.VG1Amount + " " + diam, OpenShopDiamonds, buy + " ("+IapManager.Instance.GetPrice(model.ProductID) + ")", ClosePopup);
	}

	/// <summary>
	/// No-op close callback. The popup itself handles hiding.
	/// </summary>
	private void ClosePopup()
	{
	}

	public void OnDownloadAssetsException(Exception exception)
	{

		string title = "title";
		string desc = "desc";
		string no = "no";

		LocalizationManager.Instance.GetValueForKey("Hud_Key_NoInternetTitle", val => title = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_NoInternetDesc", val => desc = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_Close", val => no = val);

		// Single-button form: the second label is empty and its action null.
		noInternet.Show(title, desc, no, ClosePopup, string.Empty, null);
	}

	public void OnSingInFailed(Exception exception)
	{
		string title = "title";
		string desc = "desc";
		string no = "no";

		LocalizationManager.Instance.GetValueForKey("Hud_Key_CantSignIn", val => title = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_CantSignInDesc", val => desc = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_Close", val => no = val);

		noInternet.Show(title, desc, no, ClosePopup, string.Empty, null);
	}

	public void OnSocialsLoginFailed()
	{
		string title = "title";
		string desc = "desc";
		string no = "no";

		LocalizationManager.Instance.GetValueForKey("Hud_Key_CantSignIn", val => title = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_CantSignInDescGoogle", val => desc = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_Close", val => no = val);

		noInternet.Show(title, desc, no, ClosePopup, string.Empty, null);
	}

	public void NoInternetConnection()
	{
		string title = "title";
		string desc = "desc";
		string no = "no";

		LocalizationManager.Instance.GetValueForKey("Hud_Key_ProblemWithTransactionTitle", val => title = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_ProblemWithTransactionTitleDesc", val => desc = val);
		LocalizationManager.Instance.GetValueForKey("Hud_Key_Close", val => no = val);

		noInternet.Show(title, desc, no, ClosePopup, string.Empty, null);
	}

	public void NoEnoughPoints()
	{
		// Stops an earlier flash so two coroutines never fight over NoPoints.alpha.
		if(noPointsCorutine!= null)
			StopCoroutine(noPointsCorutine);

		noPointsCorutine = StartCoroutine(ShowNoPointsMessage());
	}

	IEnumerator ShowNoPointsMessage()
	{
		// The flash fades in over 0.2 s, holds 0.3 s and fades out over 0.2 s, about 0.7 s in
		// total.
		float rateInit = 1.0f / 0.2f;
		float ti = 0;

		while (ti < 1f)
		{
			ti += Time.deltaTime * rateInit;
			NoPoints.alpha = Mathf.Lerp(0, 1, ti);
			yield return null;
		}

		yield return new WaitForSeconds(0.3f);

		rateInit = 1.0f / 0.2f;
		ti = 0;

		while (ti < 1f)
		{
			ti += Time.deltaTime * rateInit;
			NoPoints.alpha = Mathf.Lerp(1, 0, ti);
			yield return null;
		}

		NoPoints.alpha = 0;
	}

	public void OnDDNAException(Exception exception)
	{
		// Uses strings filled by OnGetLocalizationValue. They are still null if that callback has
		// not run.
		noInternet.Show(NoInternetStr, NoInternetDescStr, ButtonCloseStr, ClosePopup, string.Empty, null);
	}

	public void OnConnectingException(Exception exception)
	{
		noInternet.Show(NoInternetStr, NoInternetDescStr, ButtonCloseStr, ClosePopup, string.Empty, null);
	}

	private string NoInternetStr { get; set; }
	private string NoInternetDescStr { get; set; }
	private string ButtonCloseStr { get; set; }

	public void OnGetLocalizationValue(Action<string, Action<string>> GetValue)
	{
		// Each getter callback stores the localized text into the matching property.
		GetValue("no_internet_title_key", (string s) => NoInternetStr = s);
		GetValue("no_internet_ddna_des_key", (string s) => NoInternetDescStr = s);
		GetValue("button_close", (string s) => ButtonCloseStr = s);
	}

	public void OnConnectingEnd(AppConfig _appConfig)
	{
		appConfig = _appConfig;
	}

	public void OnDiamondsBuy(int diamondsAfterBuy, int diamondsPurchased)
	{
		// Shows only the amount just purchased. The new total is ignored.
		rewardBuyDiamonds.Init(true, diamondsPurchased, () => { });
	}

	public void OnTicketsBuy(int ticketsAfterBuy, int ticketsPurchased)
	{
		rewardBuyTickets.Init(false, ticketsPurchased, () => { });
	}

	public void ReloadUI()
	{
		LoadUI();
	}

	public void StartTimerForShowingHUD()
    {
		// Taps matter only while the HUD is enabled.
		if (invisibleButtonsContainer.activeInHierarchy)
		{
			if (shouldHideHudAfterClick)
			{
				// A tap hides buttons that the idle timer revealed.
				StartCoroutine(HideHudAnimation());
			}
			if (showHudAfterTime != null)
				StopCoroutine(showHudAfterTime);
			// Restarting the timer means the buttons reappear only after 15 s with no taps.
			showHudAfterTime = StartCoroutine(showButtonsAfterLongTime());
		}
    }

	IEnumerator showButtonsAfterLongTime()
	{
		float showTime = 15f;
		yield return new WaitForSeconds(showTime);
		this.chapterName.text = string.Format("{0}, Ch {1}", FlowManager.Instance.actualBook.BookName, FlowManager.Instance.readedBook.ChapterNumber.ToString());
		// Rechecked after the wait because the HUD may have been shown or disabled meanwhile.
		if (!isHudVisible && invisibleButtonsContainer.activeInHierarchy)
		{
			shouldHideHudAfterClick = true;
			StartCoroutine(ShowHudAnimation(false));
		}
	}

	public void OnOpenGiftPopup(bool isDiamond, int amount, string message, Action closeAction)
	{
		// Diamond gifts use the diamond reward popup and everything else uses the tickets popup.
		// Both receive the caller's close action.
		if (isDiamond)
		{
			rewardBuyDiamonds.Init(amount, message, closeAction);
		}
		else
		{
			rewardBuyTickets.Init(amount, message, closeAction);
		}
	}

	void ShowGift()
	{
		var dialogueEntry = FlowManager.Instance.currentDialogue.Value;
		// An already consumed gift advances the dialogue without a popup. Otherwise diamonds take
		// priority over tickets.
		if (ModelManager.Instance.Model.ConsumedGifts.Contains(dialogueEntry.GiftName))
		{
			FlowManager.Instance.NextDialogue(null);
		}
		else if (dialogueEntry.Diamonds > 0)
		{
			rewardBuyDiamonds.InGameInit(dialogueEntry, () =>
			{
				// The reward is granted in the popup callback, and the gift name is recorded there
				// so replaying the chapter skips it.
				ModelManager.Instance.Model.Diamonds += dialogueEntry.Diamonds;
				ModelManager.Instance.Model.ConsumedGifts.Add(dialogueEntry.GiftName);
			});
		}
		else if (dialogueEntry.Tickets > 0)
		{
			rewardBuyTickets.InGameInit(dialogueEntry, () =>
			{
				ModelManager.Instance.Model.Keys += dialogueEntry.Tickets;
				ModelManager.Instance.Model.ConsumedGifts.Add(dialogueEntry.GiftName);
			});
		}
		else
		{
			Debug.LogWarning("Empty gift template");
			FlowManager.Instance.NextDialogue(null);
		}
	}
}
