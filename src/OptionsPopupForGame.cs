/*
 * Runs the in-game options popup, with reward and audio switches and a help button. Set binds the
 * switches to a Settings object; the switches only change it in memory, and Hide saves it. Show
 * hands Hide to InputManager and fades and scales the popup in. Hide notifies InputManager, saves
 * and fades the popup out before deactivating it. LoadUI reskins the sprites and text colors for
 * the light or dark look, and OnHelp, received as an event observer, replaces the help handler.
 */
using System.Collections;
using Tweener;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Helpers;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using Assets._CrimeStories._Scripts.AssetBundles;

public class OptionsPopupForGame : MonoBehaviour, HelpShiftManager.IOnHelp, IEventObserver
{
    public TextMeshProUGUI version;
    [SerializeField] private SwitchComponent reward;
    [SerializeField] private SwitchComponent audioSwitch;
    [SerializeField] private Button help;

    public Image frame;
    public Image helpButton;
    public Image accept;

    public TextMeshProUGUI audioLabel;
    public TextMeshProUGUI rewardLabel;
    public TextMeshProUGUI helpLAbel;
    public TextMeshProUGUI rewardDesc;
    public TextMeshProUGUI audioDesc;

    private Settings Settings { get; set; }
    public System.Action HelpSiftAction { get; set; }

    public void Hide()
    {
        InputManager.OnCloseWindow();
        Settings.Save();
        StartCoroutine(HideAnimation());
    }

    private void Awake()
    {
        ManagerBase.OnPreInit += ManagerBase_OnPreInit;
        // A no-op default means clicking help before any OnHelp call does nothing instead of
        // invoking null.
        HelpSiftAction = () => { };
        gameObject.SetActive(false);
    }

    private void ManagerBase_OnPreInit(System.Action<IEventObserver> addEventObserver, System.Action<IMethodObserver> addMethodObserver)
    {
        addEventObserver(this);
    }

    void Start()
    {
        // The listener is added once and reads the property on each click, so handlers set later
        // through OnHelp take effect.
        help.onClick.AddListener(() => { HelpSiftAction(); });
    }

    /// <summary>
    /// The sprites are assigned inside callbacks, whenever ResourceManager delivers them. The
    /// titles and the descriptions with the version get separate color pairs.
    /// </summary>
    public void LoadUI(bool isLight)
    {
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.framePopup, isLight, sprite =>
        {
            frame.sprite = sprite;
        });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.longButton, isLight, sprite =>
        {
            helpButton.sprite = sprite;
        });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.acceptIcon, isLight, sprite =>
        {
            accept.sprite = sprite;
        });

        // If parsing failed, TryParseHtmlString would leave its own output value rather than this
        // white default, so the literals must stay valid hex colors.
        Color color = Color.white;
        ColorUtility.TryParseHtmlString(isLight ? "#E29300" : "#FFFFFF", out color);
        audioLabel.color = color;
        rewardLabel.color = color;
        helpLAbel.color = color;

        reward.SetUI(isLight);
        audioSwitch.SetUI(isLight);

        ColorUtility.TryParseHtmlString(isLight ? "#29284E" : "#737373", out color);
        rewardDesc.color = color;
        audioDesc.color = color;
        version.color = color;
    }

    /// <summary>
    /// Unlike the main options popup, these handlers don't save; changes persist only when Hide
    /// calls Settings.Save.
    /// </summary>
    public void Set(Settings settings)
    {
        Settings = settings;

        reward.SetState(Settings.EarnRewards);
        reward.StateChanged = val =>
        {
            Settings.EarnRewards = val;
        };
        audioSwitch.SetState(Settings.AudioEnable);
        audioSwitch.StateChanged = val =>
        {
            Settings.AudioEnable = val;
        };
    }

    public void Show()
    {
        // Hide is passed as the close callback, paired with the OnCloseWindow call in Hide.
        InputManager.OnOpenWindow(Hide);
        LocalizationManager.Instance.GetValueForKey("Opt_Key_Version", val =>
        {
            version.text = val + " " + Application.version + " DeltaID: " + ModelManager.Instance.DeltaID;
        });
        gameObject.SetActive(true);
        reward.SetState(Settings.EarnRewards);
        audioSwitch.SetState(Settings.AudioEnable);
        StartCoroutine(ShowAnimation());
    }

    /// <summary>
    /// Same timing as the main popup: about 0.15 s, with the scale easing from 0.8 to 1 during the
    /// first half of the fade.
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
    /// The fade lasts the full run, the shrink only the second half, and then the popup is
    /// deactivated.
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

    public void OnHelp(System.Action helpAction)
    {
        HelpSiftAction = helpAction;
    }
}
