/*
 * Drives the main options popup: three settings switches, buttons for Facebook, social login,
 * achievements, leaderboard and help, and a version label. Set must run first, because it binds
 * the switches to a Settings object and wires the buttons once; Show then refreshes the switches
 * and labels and makes the popup visible. Each switch change writes to Settings and saves it at
 * once. The sign-in, link, unlink, logout and failure callbacks update the login labels and enable
 * or disable the achievements and leaderboard buttons. These callbacks arrive because the popup
 * registers itself as an event observer during manager pre-init.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Helpers;
using Assets._CrimeStories._Scripts.Managers;
using static Assets._CrimeStories._Scripts.Managers.AuthManager;
using static Assets._CrimeStories._Scripts.Managers.SocialsManager;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using static Assets._CrimeStories._Scripts.Socials.FacebookSocials;
using Facebook.Unity;
using Firebase.Auth;
using Tweener;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class OptionsPopup : MonoBehaviour, IOnSignInSocials, IOnSignInFacebook, IOnLinkInFacebook, IOnUnLinkFacebook,
    IOnLinkInSocials, ISocialAuth, ISocialLogOut, ISocialAuthFailed, IEventObserver, IUpdateFBButton
{
    public TextMeshProUGUI version;
    [SerializeField] private SwitchComponent reward;
    [SerializeField] private SwitchComponent notification;
    [SerializeField] private SwitchComponent darkMode;
    [SerializeField] private Button facebookLogin;
    [SerializeField] private Button socialLogin;
    [SerializeField] private Button achievements;
    [SerializeField] private Button leaderboard;
    [SerializeField] private Button help;
    [SerializeField] private TextMeshProUGUI facebookLoginText;
    [SerializeField] private TextMeshProUGUI socialLoginText;
    [SerializeField] private GameObject GooglePart;
    [SerializeField] private OptionsUILoader UILoader;

    public System.Action Credits;

    private Settings Settings { get; set; }
    public System.Action HelpSiftAction { get; set; }

    private bool wasSet = false;
    
    public void Hide()
    {
        Settings.Save();
    }

    /// <summary>
    /// Subscribes before deactivating itself, so the popup is registered as an event observer even
    /// though it stays hidden until Show.
    /// </summary>
    private void Awake()
    {
        ManagerBase.OnPreInit += ManagerBase_OnPreInit;
        gameObject.SetActive(false);
    }

    private void ManagerBase_OnPreInit(System.Action<IEventObserver> addEventObserver, System.Action<IMethodObserver> addMethodObserver)
    {
        addEventObserver(this);
    }

    void Start()
    {
    }

    /// <summary>
    /// Each Facebook callback only recomputes the Facebook label from FB.IsLoggedIn; the user
    /// argument is not read.
    /// </summary>
    public void OnSignInFacebook(FirebaseUser user)
    {
        string login = "Log in";
        string logout = "Log out";
        // The lambdas overwrite the English defaults, so the label gets localized text only if
        // GetValueForKey invokes them before the assignment below runs.
        LocalizationManager.Instance.GetValueForKey("login_key", val => login = val);
        LocalizationManager.Instance.GetValueForKey("logout_key", val => logout = val);

        facebookLoginText.text = FB.IsLoggedIn ? logout : login;
    }

    public void OnLinkInFacebook(FirebaseUser user)
    {
        string login = "Log in";
        string logout = "Log out";
        LocalizationManager.Instance.GetValueForKey("login_key", val => login = val);
        LocalizationManager.Instance.GetValueForKey("logout_key", val => logout = val);

        facebookLoginText.text = FB.IsLoggedIn ? logout : login;
    }

    /// <summary>
    /// buttonsAction needs at least five entries: indices 0 to 3 are looked up when each button is
    /// clicked, and index 4 is copied here. StateChanged is assigned rather than added to, so
    /// calling Set again rebinds the switches to the new Settings without stacking handlers.
    /// </summary>
    public void Set(Settings settings, List<System.Action> buttonsAction)
    {
        Settings = settings;

        reward.SetState(Settings.EarnRewards);
        reward.StateChanged = val =>
        {
            Settings.EarnRewards = val;
            Settings.Save();
        };
        notification.SetState(Settings.NotificationsEnable);
        notification.StateChanged = val =>
        {
            Settings.NotificationsEnable = val;
            Settings.Save();
        };
        darkMode.SetState(Settings.DarkMode);
        darkMode.StateChanged = val =>
        {
            Settings.DarkMode = val;
            // Dark mode on means the light skin is off, so the UI is reloaded with the inverted
            // value.
            UILoader.LoadUI(!val);
            Settings.Save();
        };

        // The buttons keep their listeners across calls, so this guard stops a second Set from
        // adding duplicates that would fire an action twice per click.
        if (!wasSet)
        {
            wasSet = true;
            facebookLogin.onClick.AddListener(() => buttonsAction[0]());
            socialLogin.onClick.AddListener(() => buttonsAction[1]());
            achievements.onClick.AddListener(() => buttonsAction[2]());
            leaderboard.onClick.AddListener(() => buttonsAction[3]());
            HelpSiftAction = buttonsAction[4];
            // The property is read at click time, so a later SetHelpshiftAction replaces the help
            // handler without touching the listener.
            help.onClick.AddListener(() => { HelpSiftAction(); });
        }
    }

    public void SetHelpshiftAction(System.Action help)
    {
        HelpSiftAction = help;
    }

    /// <summary>
    /// Reads Settings, so Set must already have run. The switch states are reapplied because the
    /// values may have changed since Set. isLight reskins both the switches and the rest of the UI.
    /// </summary>
    public void Show(System.Action showCredits, bool isLight)
    {
        string login = "Log in";
        string logout = "Log out";
        LocalizationManager.Instance.GetValueForKey("login_key", val => login = val);
        LocalizationManager.Instance.GetValueForKey("logout_key", val => logout = val);

        facebookLoginText.text = FB.IsLoggedIn ? logout : login;

        LocalizationManager.Instance.GetValueForKey("Opt_Key_Version", val =>
        {
            // The label shows the localized version caption, then the application version, then
            // the model's DeltaID.
            version.text = val + " " + Application.version + " DeltaID: " + ModelManager.Instance.DeltaID;
        });

        Credits = showCredits;
        gameObject.SetActive(true);

        reward.SetState(Settings.EarnRewards);
        reward.SetUI(isLight);
        notification.SetState(Settings.NotificationsEnable);
        notification.SetUI(isLight);
        darkMode.SetState(Settings.DarkMode);
        darkMode.SetUI(isLight);
        UILoader.LoadUI(isLight);
    }

    /// <summary>
    /// ti advances by about 6.67 per second, so the fade-in lasts about 0.15 s. The scale uses ti *
    /// 2, so it grows from 0.8 to 1 in the first half. At ti = 0.25 the ease input is 0.5, and from
    /// ti = 0.5 on the scale holds at one.
    /// </summary>
    IEnumerator ShowAnimation()
    {
        var can = GetComponent<CanvasGroup>();

        var rateInit = 6.6666665f;
        var ti = 0.0f;
        while (ti < 1.0f)
        {
            ti += Time.deltaTime * rateInit;
            can.alpha = Mathf.Lerp(0.0f, 1.0f, ti);
            if (ti * 2 <= 1.0f)
            {
                gameObject.transform.localScale =
                    Tween.Lerp(new Vector3(0.8f, 0.8f),
                        Vector3.one, ti * 2, Easing.BackOut);
            }
            else
            {
                gameObject.transform.localScale = Vector3.one;
            }

            yield return null;
        }

        gameObject.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The alpha fades over the whole run, but the scale only shrinks in the second half. (ti -
    /// 0.5) * 2 maps ti 0.5..1 onto 0..1, so at ti = 0.75 the ease input is 0.5. The object is
    /// deactivated once ti reaches 1.
    /// </summary>
    IEnumerator HideAnimation()
    {
        var can = GetComponent<CanvasGroup>();

        var rateInit = 6.6666665f;
        var ti = 0.0f;
        while (ti < 1.0f)
        {
            ti += Time.deltaTime * rateInit;
            can.alpha = Mathf.Lerp(1.0f, 0.0f, ti);
            if (ti >= 0.5f)
            {
                gameObject.transform.localScale =
                    Tween.Lerp(Vector3.one, new Vector3(0.8f, 0.8f),
                        (ti - 0.5f) * 2, Easing.BackIn);
            }

            yield return null;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// A successful social sign-in switches the label to "log out" and unlocks achievements and
    /// leaderboard. Linking, below, hides the social button instead.
    /// </summary>
    public void OnSignInSocials(FirebaseUser user)
    {
        Debug.Log("Log in social. View update");
        string logout = "Log out";
        LocalizationManager.Instance.GetValueForKey("logout_key", val => logout = val);

        socialLoginText.text = logout;
        achievements.interactable = leaderboard.interactable = true;
    }

    public void OnLinkInSocials(FirebaseUser user)
    {
        Debug.Log("Log in social. View update");
        string logout = "Log out";
        LocalizationManager.Instance.GetValueForKey("logout_key", val => logout = val);

        socialLoginText.text = logout;
        socialLogin.gameObject.SetActive(false);
    }

    public void OnUnLinkFacebook(FirebaseUser user)
    {
        string login = "Log in";
        string logout = "Log out";
        LocalizationManager.Instance.GetValueForKey("login_key", val => login = val);
        LocalizationManager.Instance.GetValueForKey("logout_key", val => logout = val);

        facebookLoginText.text = FB.IsLoggedIn ? logout : login;
    }

    public void OpenPrivacy()
    {
        Application.OpenURL("https://studio.example/privacypolicy/");
    }

    public void OpenTerms()
    {
        Application.OpenURL("https://studio.example/termsofservices/");
    }

    public void OnSocialsLogin(ILocalUser user, System.Func<string> authCode)
    {
        Debug.Log("Log in social. View update");
        string logout = "Log out";
        LocalizationManager.Instance.GetValueForKey("logout_key", val => logout = val);

        socialLoginText.text = logout;
        leaderboard.interactable = achievements.interactable = true;
    }

    /// <summary>
    /// On failure the label is left as it was; only the two buttons are locked.
    /// </summary>
    public void OnSocialsLoginFailed()
    {
        leaderboard.interactable = achievements.interactable = false;
    }

    /// <summary>
    /// Settings are saved first, then the callback that Show stored is invoked, so Show must have
    /// run before this.
    /// </summary>
    public void OnCreditsClick()
    {
        Hide();
        Credits();
    }

    public void UpdateFbButton()
    {
        string login = "Log in";
        string logout = "Log out";
        LocalizationManager.Instance.GetValueForKey("login_key", val => login = val);
        LocalizationManager.Instance.GetValueForKey("logout_key", val => logout = val);

        facebookLoginText.text = FB.IsLoggedIn ? logout : login;
    }

    /// <summary>
    /// This reverses OnSocialsLogin: the label goes back to "log in" and both buttons are locked
    /// again.
    /// </summary>
    public void OnSocialLogOut()
    {
        Debug.Log("Log out social. View update");
        string login = "Log in";
        LocalizationManager.Instance.GetValueForKey("login_key", val => login = val);

        socialLoginText.text = login;
        leaderboard.interactable = achievements.interactable = false;
    }
}
