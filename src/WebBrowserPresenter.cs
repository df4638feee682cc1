/*
 * Shows a web browser panel inside the conversation flow. Once all managers report that they are
 * initialized, it registers the browser open, close and article actions with FlowManager. Opening
 * fills the panel with one article for each outgoing link that leads to a browser-article entry,
 * then shows the panel after the flow's hide animation. Showing and hiding are coroutines that
 * scale and fade the canvas over about half a second. The panel joins FlowManager's animation
 * queue when shown and leaves it when hidden, and closing also advances the dialogue after the
 * fade-out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UniRx;
using UnityEngine;

public class WebBrowserPresenter : MonoBehaviour, IAnimateObject
{
    public CanvasGroup canvas;

    public Transform articlesParent;
    public GameObject articlePrefab;

    public TMPro.TextMeshProUGUI siteTitle;

    /// <summary>
    /// Holds the subscriptions so Unbind can dispose them when the object is destroyed.
    /// </summary>
    private readonly List<IDisposable> binds = new List<IDisposable>();

    protected void Awake()
    {
        // Starts hidden and inactive; ShowBrowser turns it back on.
        this.canvas.alpha = 0f;
        this.canvas.gameObject.SetActive(false);
        this.Bind();
    }

    protected virtual void OnDestroy()
    {
        this.Unbind();
    }

    private void Start()
    {
    }

    #region Binds

    private void Bind()
    {
        // Where(a => a) drops false values, so the actions are registered only when a true
        // initialization signal arrives, once for each true value.
        this.binds.Add(InitGameBehaviour.AllManagersInitialized.Where(a => a).Subscribe(_ =>
        {
            this.RegisterFunctions();
        }));
    }

    private void Unbind()
    {
        // Walks backwards so that RemoveAt never shifts entries that are still waiting to be
        // disposed.
        for (int i = this.binds.Count - 1; i >= 0; --i)
        {
            this.binds[i].Dispose();
            this.binds.RemoveAt(i);
        }
    }

    #endregion

    private void RegisterFunctions()
    {
        FlowManager.Instance.RegisterAction(ArticyFunction.BrowserOpen, BrowserOpen);
        FlowManager.Instance.RegisterAction(ArticyFunction.BrowserClose, BrowserClose);
        FlowManager.Instance.RegisterAction(ArticyFunction.BrowserArticle, BrowserArticle);
    }

    #region Browser actions

    private void BrowserOpen()
    {
        var currentDialogue = FlowManager.Instance.currentDialogue.Value;

        FlowManager.Instance.isInBrowserMode = true;
        // The current dialogue entry's menu text becomes the site title.
        this.siteTitle.text = currentDialogue.MenuText;

        // Removes the articles left from an earlier opening.
        foreach (Transform article in articlesParent) Destroy(article.gameObject);

        foreach (var outgoingLink in currentDialogue.outgoingLinks)
        {
            // Each link is resolved in the active database, first by destination conversation and
            // then by the entry inside it.
            var articleEntry = FlowManager.Instance.actualDatabase.conversations.Where(x => x.id == outgoingLink.destinationConversationID)
                .FirstOrDefault().dialogueEntries.Where(x => x.id == outgoingLink.destinationDialogueID).FirstOrDefault();

            // Links to anything other than a browser-article entry produce no article.
            if (articleEntry.FunctionID != ArticyFunction.BrowserArticle)
                continue;

            var article = Instantiate(articlePrefab, articlesParent).
                GetComponent<BrowserArticleComponent>();

            article.InitArticle(articleEntry);
        }

        // The panel appears only after the flow's hide animation finishes and calls Show.
        FlowManager.Instance.AfterHideAction += Show;
        FlowManager.Instance.RunHideAnimation(false);
    }

    private void BrowserClose()
    {
        FlowManager.Instance.isInBrowserMode = false;

        // Close runs after the hide animation; it fades the panel out and then advances the
        // dialogue.
        FlowManager.Instance.AfterHideAction += Close;
        FlowManager.Instance.RunHideAnimation(false);
    }

    private void BrowserArticle()
    {
    }

    #endregion

    #region Actions

    public void Hide()
    {
        StartCoroutine(HideBrowser());
    }

    public void Close()
    {
        StartCoroutine(HideBrowser(true));
    }

    public void Show()
    {
        StartCoroutine(ShowBrowser());
    }

    #endregion

    #region Corutines

    /// <summary>
    /// After a one-frame wait, ti rises by Time.deltaTime times 2 each frame, so the tween lasts
    /// about 0.5 seconds. At 60 fps that is roughly 0.033 per frame, or about 30 frames. The
    /// assignments after the loop set the exact end values.
    /// </summary>
    private IEnumerator ShowBrowser()
    {
        yield return null;

        FlowManager.Instance.AddAnimationToQueQue(this);

        this.canvas.gameObject.SetActive(true);
        this.canvas.alpha = 0;
        this.canvas.transform.localScale = Vector3.zero;

        float rateInit = 2f;
        float ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            this.canvas.alpha = Mathf.Lerp(0f, 1f, ti);

            this.canvas.transform.localScale = Tweener.Tween.Lerp(Vector3.zero, Vector3.one, ti);

            yield return null;
        }

        this.canvas.transform.localScale = Vector3.one;
        this.canvas.alpha = 1f;
        // Input is enabled only once the panel is fully shown.
        this.canvas.interactable = true;
    }

    /// <summary>
    /// nextStep is true only when the call comes from Close; the finished fade then advances the
    /// dialogue.
    /// </summary>
    private IEnumerator HideBrowser(bool nextStep = false)
    {
        yield return null;

        float rateInit = 2f;
        float ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            this.canvas.alpha = Mathf.Lerp(1f, 0f, ti);

            this.canvas.transform.localScale = Tweener.Tween.Lerp(Vector3.one, Vector3.zero, ti);

            yield return null;
        }

        // Scale is left at one while hidden, and ShowBrowser sets it to zero again before fading
        // in; interactable stays false until the next show.
        this.canvas.transform.localScale = Vector3.one;
        this.canvas.alpha = 0;
        this.canvas.interactable = false;

        // Leaves the animation queue before deactivating, so the flow no longer waits on this
        // panel.
        FlowManager.Instance.RemoveAnimationFromQueQue(this);
        this.canvas.gameObject.SetActive(false);

        if (nextStep)
        {
            FlowManager.Instance.NextDialogue(null);
        }
    }

    #endregion
}
