/*
 * Shows a document image with scrolling text and a button that continues the dialogue. Init tilts
 * the background by direction, stores the names and texts, and registers Show as FlowManager's
 * after-hide callback. Show joins the animation queue and calls SetupView, whose background-load
 * callback starts ShowAnimation. That coroutine pops the document in, then scrolls the text from
 * top to bottom unless Skip clears isAnimating.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Tweener;
using TMPro;
using PixelCrushers.DialogueSystem;
public class ShowDocumentComponent : MonoBehaviour, IAnimateObject
{
    private const string backgroundPostfix = "background";
    private const string buttonPostfix = "button";
    public Image background;
    public TextMeshProUGUI mainText;
    public Image button;
    public TextMeshProUGUI textbutton;
    public FadingText textAnim;
    public ScrollRect scrollview;
    public GameObject skipButton;
    private string backgroundImageName;
    private string buttonText;
    private string textOnDoc;
    private bool isAnimating;
    public void Init(string backgroundName, string textButton, string main, Directions rotation)
    {
        this.background.transform.localRotation = default(Quaternion);
        // Left means no tilt, Right 5 degrees and any other direction -5 degrees about Z;
        // resetting rotation first stops repeated Init calls from adding up.
        this.background.transform.Rotate(new Vector3(0, 0, 1f), rotation == Directions.Left ? 0 : rotation == Directions.Right ? 5 : -5);
        backgroundImageName = backgroundName;
        buttonText = textButton;
        textOnDoc = main;
        FlowManager.Instance.AfterHideAction += Show;
        FlowManager.Instance.RunHideAnimation(false);
    }
    private void SetupView()
    {
        ResourceManager.Instance.LoadUIElements(buttonPostfix, (s) =>
        {
            button.sprite = s;
        });
        ResourceManager.Instance.LoadItemImage(backgroundImageName, (s) =>
        {
            background.sprite = s;
            // The pop-in starts only once the background sprite has arrived, so it never scales in
            // an empty image.
            StartCoroutine(ShowAnimation());
        });
        textbutton.text = buttonText;
        mainText.text = textOnDoc;
        gameObject.SetActive(true);
    }
    public void GoNext()
    {
        FlowManager.Instance.NextDialogue(null);
    }
    public void Hide()
    {
        StartCoroutine(HideAnimation());
    }
    public void Skip()
    {
        skipButton.SetActive(false);
        textAnim.Skip();
        isAnimating = false;
    }
    public void Show()
    {
        background.transform.localScale = Vector3.zero;
        button.transform.localScale = Vector3.zero;

        FlowManager.Instance.AddAnimationToQueQue(this);
        SetupView();
    }

    private IEnumerator ShowAnimation()
    {
        skipButton.SetActive(true);
        isAnimating = true;
        background.transform.localScale = Vector3.zero;
        button.transform.localScale = Vector3.zero;

        yield return new WaitForSeconds(0.2f);

        float rateInit = 2.5f;
        float ti = 0f;
        textAnim.RunAnimationForDocument(2);
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            background.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);
            button.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti, Easing.BackOut);

            yield return null;
        }
        scrollview.verticalNormalizedPosition = 1f;
        yield return new WaitForSeconds(2f);
        // The scroll lasts about one second per text line: 20 lines give a rate of 0.05, so ti
        // reaches 1 after 20 seconds.
        rateInit = 1f / mainText.textInfo.lineCount;
        ti = 0f;

        // Skip clears isAnimating, which ends this loop and leaves the scroll where it stopped.
        while (ti < 1f && isAnimating)
        {
            ti += Time.deltaTime * rateInit;
            scrollview.verticalNormalizedPosition = Mathf.Lerp(1f, 0f, ti);
            yield return null;
        }
        isAnimating = false;
        skipButton.SetActive(false);
    }

    private IEnumerator HideAnimation()
    {
        float rateInit = 5f;
        float ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            background.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            button.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            yield return null;
        }

        gameObject.SetActive(false);
        FlowManager.Instance.RemoveAnimationFromQueQue(this);
    }
}
