/*
 * Shows one dialogue entry as a clickable article card with title, subtitle, body text and an
 * image. InitArticle must run first: it keeps the entry's first outgoing link and, only when
 * ToggleArticle is set, makes the card fully opaque and hooks OnButtonClick up to advance the flow
 * along that link. Press and release each start a short scale coroutine, and both share one handle
 * so that starting one stops the other.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
 
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using Tweener;

 

public class BrowserArticleComponent : 
    MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public TextMeshProUGUI articleTitle;
        public TextMeshProUGUI articleSubtitle;
        public TextMeshProUGUI articleDescription;

        public Image articleImage;
 
        public CanvasGroup canvasGroup;

        [HideInInspector]
        public Link OutgoingLink;

        private bool enableOption = true;

        public void InitArticle(DialogueEntry dialogueEntry)
        {

            // Indexes the first link directly, so an entry with no outgoing links throws here
            // before any text is set.
            OutgoingLink = dialogueEntry.outgoingLinks[0];

            // The sprite is applied in the callback, whenever the load finishes, not necessarily
            // before InitArticle returns.
            ResourceManager.Instance.LoadItemImage("burn_paper", s => { this.SetImage(s); });

            if (dialogueEntry.ToggleArticle)
            {
                canvasGroup.alpha = 1f;
                // Uses +=, so calling InitArticle twice on a toggled entry subscribes NextStep
                // twice and one click advances twice.
                disableAction += NextStep;
            }
            else
            {
                // Half alpha marks the card as inactive; disableAction stays unset here, so clicks
                // on it do nothing.
                canvasGroup.alpha = .5f;
            }

            articleTitle.text = dialogueEntry.MenuText;
            articleSubtitle.text = dialogueEntry.DialogueText;
            articleDescription.text = dialogueEntry.ArticleText;
        }

        private void NextStep()
        {
            FlowManager.Instance.NextDialogue(OutgoingLink);
        }

        private void SetImage(Sprite s)
        {
            articleImage.sprite = s;
        }

 
  

        private System.Action disableAction = null;
        public void OnButtonClick()
        {
            if (disableAction != null)
            {
                disableAction(); 
            }
        }
            private Coroutine scaleAnim;

        public void OnPointerDown(PointerEventData eventData)
        {
            // Stops the running animation so press and release never write localScale at the same
            // time.
            if (scaleAnim != null)
                StopCoroutine(scaleAnim);

            scaleAnim = StartCoroutine(PointerDown());
        }

        public void OnPointerUp(PointerEventData eventData)
        {

            if (scaleAnim != null)
                StopCoroutine(scaleAnim);

            scaleAnim = StartCoroutine(PointerUp());
        }

        
        private IEnumerator PointerDown()
        {
            var rateInit = 20f;
            var ti = 0f;
            while (ti < 1)
            {
                // At 20 per second, ti reaches 1 after about 0.05 s, which is three frames at 60
                // fps (1/60 × 20 ≈ 0.33 per frame).
                ti += Time.deltaTime * rateInit;
                gameObject.transform.localScale = Tween.Lerp(Vector3.one, new Vector3(.98f, .95f), ti);
                yield return null;
            }
        }

        private IEnumerator PointerUp()
        {
            var rateInit = 20f;
            var ti = 0f;
            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                // Always starts from the full pressed scale, so a release mid-press first jumps to
                // that scale.
                gameObject.transform.localScale = Tween.Lerp(new Vector3(.98f, .95f),Vector3.one, ti);
                yield return null;
            }


        }

        IEnumerator ClickAnimation()
        {
            Vector3 end = new Vector3(.8f, .8f);
            Vector3 start = Vector3.one;
            float rateInit = 10;
            float ti = 0;

            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                this.gameObject.transform.localScale = Tween.Lerp(start, end, ti);
                yield return null;
            }

            rateInit = 6.6666665f;
            ti = 0;
            EasingFunction easing = Easing.BackOut;
            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                this.gameObject.transform.localScale = Tween.Lerp(end, start, ti, easing);
                yield return null;
            }
        }

    }
