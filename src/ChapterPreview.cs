/*
 * Fills one chapter card: its texts, its locked or unlocked button set and its Play/Pay/favourite
 * listeners. Init serves the full preview and counts released chapters through BookDeltaConfig.
 * InitForFeatureArea and UpdateButtonState build a rich-text chapter line and store the number and
 * description, so that LoadUIForFeatureArea can rebuild that line for a new theme. All localised
 * text arrives through LocalizationManager callbacks. LoadUI and LoadUIForFeatureArea swap colours
 * and sprites for the light or dark theme.
 */
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Model;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChapterPreview : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private Image poster;
    
    [SerializeField]
    private TextMeshProUGUI chapter;
    [SerializeField]
    private TextMeshProUGUI descriptions;

    [SerializeField]
    private TextMeshProUGUI Cost;
    [SerializeField]
    private TextMeshProUGUI PlayLabel;
    [SerializeField]
    private TextMeshProUGUI LockLabel;
    [SerializeField]
    private TextMeshProUGUI MaxLabel;
    [SerializeField]
    private TextMeshProUGUI ReleaseLabel;
    [SerializeField]
    private Image star;

    [SerializeField]
    private GameObject unlockedButtons;
    [SerializeField]
    private Button playButton;
    [SerializeField]
    private Button pay;
    [SerializeField]
    private GameObject grey;
    [SerializeField]
    private Button starButton;
    [SerializeField]
    private Image lockedButton;

    [SerializeField]
    private Image backgroundFrame;
    [SerializeField]
    private Image playButtonImage;
    [SerializeField]
    private Image payButtonImage;
    [SerializeField]
    private Image ticket;
    [SerializeField]
    private Image starBack;

    /// <summary>
    /// Set by InitForFeatureArea and UpdateButtonState, read by LoadUIForFeatureArea. Until one of
    /// them runs, it holds 0 and null.
    /// </summary>
    private int cashedNumber;
    private string cashedDescription;

    public void Init(string _title, string _description, int number, int maxNumberAv, int maxPlanned, EChapterState state, bool isFav, Sprite Poster, Action playAction, Action favouriteAction, BookDeltaConfig delta)
    {

        DateTime releaseDate;
        int avaiableCount = 0;
        // Counts which of chapters 1..maxNumberAv the delta reports as available. For example,
        // maxNumberAv 5 with chapters 1–3 released gives avaiableCount 3.
        for (int i = 1; i <= maxNumberAv; i++)
        {
            DateTime date;
            if (delta.IsChapterAvailable(i, out date))
            {
                avaiableCount++;
            }
        }
        title.text = _title;
        descriptions.text = _description;
        // Formatted with the current chapter number and the available count. If the chapter is not
        // yet available, the Key_ChComSoon callback below also writes chapter.text, and whichever
        // callback runs last wins.
        LocalizationManager.Instance.GetValueForKey("Key_ChOfAva", (val) => { chapter.text = string.Format(val, number, avaiableCount); });

        poster.sprite = Poster;
        star.gameObject.SetActive(isFav);
        Cost.text = "1";
        // "X" shows only if a lookup never calls back; the callbacks must run before MaxLabel
        // reads these values.
        string fully = "X";
        string notFully = "X";
        LocalizationManager.Instance.GetValueForKey("Key_FullyReleased", (val) => { fully = val; });
        LocalizationManager.Instance.GetValueForKey("Key_NotFully", (val) => { notFully = val; });
        // With avaiableCount 3 and maxPlanned 3 this shows the fully-released text. With
        // maxPlanned 8 it shows notFully formatted with 3 and 8.
        MaxLabel.text = avaiableCount == maxPlanned ? fully : string.Format(notFully, avaiableCount,  maxPlanned);
        ReleaseLabel.text = string.Empty;
        unlockedButtons.SetActive(true);
        lockedButton.gameObject.SetActive(false);
        // An unavailable chapter swaps the unlocked buttons for the locked one, fills ReleaseLabel
        // and clears MaxLabel.
        if (!delta.IsChapterAvailable(number, out releaseDate))
        {
            unlockedButtons.SetActive(false);
            lockedButton.gameObject.SetActive(true);
            // Uses the Days and Hours parts of the remaining time. A release 5 hours away gives 0
            // days and 5 hours, so it counts as today. One 20 hours away gives 0 days and 20
            // hours, so it shows the dd-MM-yyyy date instead.
            bool isToday = releaseDate.Subtract(DateTime.Now).Days < 1 && releaseDate.Subtract(DateTime.Now).Hours < 12;
            string todayText = "TODAY";
            LocalizationManager.Instance.GetValueForKey("Key_Today", (val) => { todayText = val; });
            // The lambda reads todayText when it runs, so it gets the localised value only if the
            // Key_Today callback has already run.
            LocalizationManager.Instance.GetValueForKey("Key_ChAirs", (val) => { ReleaseLabel.text = string.Format(val, isToday ? todayText :  releaseDate.ToString("dd-MM-yyyy")); });
            MaxLabel.text = string.Empty;
            LocalizationManager.Instance.GetValueForKey("Key_ChComSoon", (val) => { chapter.text = string.Format(val, number); });
        }

        // NotStarted and ShouldPay label the play button with Key_PLAY, and Started with
        // Key_Resume. Locked and Completed write to LockLabel instead. An empty or null
        // translation keeps the label's current text.
        switch (state)
        {
            case EChapterState.NotStarted:
                LocalizationManager.Instance.GetValueForKey("Key_PLAY", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.ShouldPay:
                LocalizationManager.Instance.GetValueForKey("Key_PLAY", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.Started:
                LocalizationManager.Instance.GetValueForKey("Key_Resume", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.Locked:
                LocalizationManager.Instance.GetValueForKey("Key_Locked", (val) => { LockLabel.text = string.IsNullOrEmpty(val) ? LockLabel.text : val; });
                break;
            case EChapterState.Completed:
                LocalizationManager.Instance.GetValueForKey("Key_Completed", (val) => { LockLabel.text = string.IsNullOrEmpty(val) ? LockLabel.text : val; });
                break;
            default:
                break;
        }


        // Pay shows only for ShouldPay, Play only for Started or NotStarted, and the grey overlay
        // only for Locked or Completed.
        pay.gameObject.SetActive(state == EChapterState.ShouldPay);
        playButton.gameObject.SetActive(state == EChapterState.Started || state == EChapterState.NotStarted);
        grey.gameObject.SetActive(state == EChapterState.Locked || state == EChapterState.Completed);


        // Listeners are cleared before adding, so repeated Init calls do not stack handlers. The
        // captured state stops both buttons from firing playAction for Locked or Completed.
        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(() => { if (state == EChapterState.NotStarted || state == EChapterState.Started || state == EChapterState.ShouldPay) { playAction.Invoke(); } });
        pay.onClick.RemoveAllListeners();
        pay.onClick.AddListener(() => { if (state == EChapterState.NotStarted || state == EChapterState.Started || state == EChapterState.ShouldPay) { playAction.Invoke(); } });
        starButton.onClick.RemoveAllListeners();
        // Toggles the local star before notifying the caller. The new visibility comes from the
        // star's activeInHierarchy at click time.
        starButton.onClick.AddListener(() => { star.gameObject.SetActive(!star.gameObject.activeInHierarchy); favouriteAction.Invoke(); });

    }

    public void InitForFeatureArea(BookConfig book ,string _description, int number, EChapterState state,  Action playAction, BookDeltaConfig delta, bool isLight, float width)
    {

        DateTime releaseDate;
        string chapterString = "Chapter";
        LocalizationManager.Instance.GetValueForKey("Key_Chapter", (val) => { chapterString = string.Format(val); });
        // With isLight true, chapterString "Chapter", number 4 and a description, the result reads
        // "<color=#F5A000>Chapter 4:</color><color=#29284E> description ". The dark theme uses
        // #FFFFFF and #737373.
        chapter.text = string.Format("{0}{1} {2}:{3} {4} ", isLight ? "<color=#F5A000>" : "<color=#FFFFFF>", chapterString, number, "</color>" + (isLight? "<color=#29284E>" : "<color=#737373>"), _description);
        Cost.text = "1";
        // Stored so LoadUIForFeatureArea can rebuild this line without the caller.
        cashedDescription =_description; 

        cashedNumber = number;
        unlockedButtons.SetActive(true);
        lockedButton.gameObject.SetActive(false);
        // A null delta skips the availability check, so the chapter is shown as unlocked.
        if (delta != null && !delta.IsChapterAvailable(number, out releaseDate))
        {
            unlockedButtons.SetActive(false);
            lockedButton.gameObject.SetActive(true);
            bool isToday = releaseDate.Subtract(DateTime.Now).Days < 1 && releaseDate.Subtract(DateTime.Now).Hours < 12;
            string todayText = "TODAY";
            LocalizationManager.Instance.GetValueForKey("Key_Today", (val) => { todayText = val; });
            // When locked, the release text replaces the whole chapter line built above.
            LocalizationManager.Instance.GetValueForKey("Key_ChAirs", (val) => { chapter.text = string.Format(val, isToday ? todayText : releaseDate.ToString("dd-MM-yyyy")); });
        }

        switch (state)
        {
            case EChapterState.NotStarted:
                LocalizationManager.Instance.GetValueForKey("Key_PLAY", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.ShouldPay:
                LocalizationManager.Instance.GetValueForKey("Key_PLAY", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.Started:
                LocalizationManager.Instance.GetValueForKey("Key_Resume", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.Locked:
                LocalizationManager.Instance.GetValueForKey("Key_Locked", (val) => { LockLabel.text = string.IsNullOrEmpty(val) ? LockLabel.text : val; });
                break;
            case EChapterState.Completed:
                LocalizationManager.Instance.GetValueForKey("Key_Completed", (val) => { LockLabel.text = string.IsNullOrEmpty(val) ? LockLabel.text : val; });
                break;
            default:
                break;
        }


        pay.gameObject.SetActive(state == EChapterState.ShouldPay);
        playButton.gameObject.SetActive(state == EChapterState.Started || state == EChapterState.NotStarted);
        grey.gameObject.SetActive(state == EChapterState.Locked || state == EChapterState.Completed);


        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(() => { if (state == EChapterState.NotStarted || state == EChapterState.Started || state == EChapterState.ShouldPay) { playAction.Invoke(); } });
        pay.onClick.RemoveAllListeners();
        pay.onClick.AddListener(() => { if (state == EChapterState.NotStarted || state == EChapterState.Started || state == EChapterState.ShouldPay) { playAction.Invoke(); } });



        // Screens taller than the threshold switch to the 1.415 aspect and the phone banner. For
        // example, 1080×2340 gives about 2.17, which selects the phone layout, while 1536×2048
        // gives about 1.33 and keeps 2.11 with the regular banner.
        float screenRatio = (float)Screen.height / (float)Screen.width;
        float ratio = 2.11f;
        bool isForPhone = false;
        if (screenRatio > 1.4545455f)
        {
            ratio = 1.415f;
            isForPhone = true;
        }
        // Requires an AspectRatioFitter on this object; otherwise GetComponent returns null and
        // this line throws.
        gameObject.GetComponent<AspectRatioFitter>().aspectRatio = ratio;
        // The preview object is activated only when the banner load calls back. The poster check
        // skips the sprite if the Image has been destroyed by then.
        ResourceManager.Instance.LoadPromoArtImage(book.PromoArt, isForPhone? book.BannerForPhone : book.Banner, (s) => { if (poster) { poster.sprite = s; } gameObject.SetActive(true); });

    }

    public void UpdateButtonState(BookConfig book ,string _description, int number, EChapterState state,  Action playAction, BookDeltaConfig delta, bool isLight)
    {

        DateTime releaseDate;
        string chapterString = "Chapter";
        LocalizationManager.Instance.GetValueForKey("Key_Chapter", (val) => { chapterString = string.Format(val); });
        chapter.text = string.Format("{0}{1} {2}:{3} {4} ", isLight ? "<color=#F5A000>" : "<color=#FFFFFF>", chapterString, number, "</color>" + (isLight ? "<color=#29284E>" : "<color=#737373>"), _description);
        Cost.text = "1";
        cashedDescription = _description;
        cashedNumber = number;
        unlockedButtons.SetActive(true);
        lockedButton.gameObject.SetActive(false);
        // Unlike InitForFeatureArea, delta has no null check here, so callers must pass one.
        if (!delta.IsChapterAvailable(number, out releaseDate))
        {
            unlockedButtons.SetActive(false);
            lockedButton.gameObject.SetActive(true);
            bool isToday = releaseDate.Subtract(DateTime.Now).Days < 1 && releaseDate.Subtract(DateTime.Now).Hours < 12;
            string todayText = "TODAY";
            LocalizationManager.Instance.GetValueForKey("Key_Today", (val) => { todayText = val; });
            LocalizationManager.Instance.GetValueForKey("Key_ChAirs", (val) => { chapter.text = string.Format(val, isToday ? todayText : releaseDate.ToString("dd-MM-yyyy")); });
        }

        switch (state)
        {
            case EChapterState.NotStarted:
                LocalizationManager.Instance.GetValueForKey("Key_PLAY", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.ShouldPay:
                LocalizationManager.Instance.GetValueForKey("Key_PLAY", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.Started:
                LocalizationManager.Instance.GetValueForKey("Key_Resume", (val) => { PlayLabel.text = string.IsNullOrEmpty(val) ? PlayLabel.text : val; });
                break;
            case EChapterState.Locked:
                LocalizationManager.Instance.GetValueForKey("Key_Locked", (val) => { LockLabel.text = string.IsNullOrEmpty(val) ? LockLabel.text : val; });
                break;
            case EChapterState.Completed:
                LocalizationManager.Instance.GetValueForKey("Key_Completed", (val) => { LockLabel.text = string.IsNullOrEmpty(val) ? LockLabel.text : val; });
                break;
            default:
                break;
        }


        pay.gameObject.SetActive(state == EChapterState.ShouldPay);
        playButton.gameObject.SetActive(state == EChapterState.Started || state == EChapterState.NotStarted);
        grey.gameObject.SetActive(state == EChapterState.Locked || state == EChapterState.Completed);


        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(() => { if (state == EChapterState.NotStarted || state == EChapterState.Started || state == EChapterState.ShouldPay) { playAction.Invoke(); } });
        pay.onClick.RemoveAllListeners();
        pay.onClick.AddListener(() => { if (state == EChapterState.NotStarted || state == EChapterState.Started || state == EChapterState.ShouldPay) { playAction.Invoke(); } });

    }

    public void ResizeToScreenSize(float x)
    {
        (transform as RectTransform).sizeDelta = new Vector2(x, (transform as RectTransform).sizeDelta.y);
        // Same threshold as InitForFeatureArea, but the aspect values here are 2 and 1.35.
        float screenRatio = (float)Screen.height / (float)Screen.width;
        float ratio = 2f;
        if (screenRatio > 1.4545455f)
        {
            ratio = 1.35f;
        }
        gameObject.GetComponent<AspectRatioFitter>().aspectRatio = ratio;
    }

    public void LoadUIForFeatureArea(bool isLight)
    {
        string chapterString = "Chapter";
        LocalizationManager.Instance.GetValueForKey("Key_Chapter", (val) => { chapterString = string.Format(val); });
        // Rebuilds the line from the stored number and description. The dark second colour here is
        // #B3B3B3, while the init methods use #737373.
        chapter.text = string.Format("{0}{1} {2}:{3} {4} ", isLight ? "<color=#F5A000>" : "<color=#FFFFFF>", chapterString, cashedNumber, "</color>" + (isLight ? "<color=#29284E>" : "<color=#B3B3B3>"), cashedDescription);

        ResourceManager.Instance.LoadUIMenu(UIMenuNames.icon02, isLight, (sprite) => { ticket.sprite = sprite; });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.playButton, isLight, (sprite) => { playButtonImage.sprite = sprite; });
        // Play and Pay buttons both take the playButton sprite.
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.playButton, isLight, (sprite) => { payButtonImage.sprite = sprite; });
    }

    public void LoadUI(bool isLight)
    {
        Color color = Color.white;
        // The accent colour goes to the chapter and release labels. The same variable is reused
        // below for the secondary colour of the description and MaxLabel.
        ColorUtility.TryParseHtmlString(isLight ? "#F5A000" : "#FFFFFF", out color);
        chapter.color = color;
        ReleaseLabel.color = color;

        ResourceManager.Instance.LoadUIMenu(UIMenuNames.icon02, isLight, (sprite) => { ticket.sprite = sprite; });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.framePopup, isLight, (sprite) => { backgroundFrame.sprite = sprite; });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.playButton, isLight, (sprite) => { playButtonImage.sprite = sprite; });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.playButton, isLight, (sprite) => { payButtonImage.sprite = sprite; });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.addToFavourite, isLight, (sprite) => { starBack.sprite = sprite; });
        ColorUtility.TryParseHtmlString(isLight ? "#29284E" : "#B3B3B3", out color);
        descriptions.color = color;
        MaxLabel.color = color;
    }
}
