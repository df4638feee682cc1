/*
 * Slides a notification card down from its resting position, holds it three seconds and slides it
 * back up. One second after each call the dialogue advances unless FlowManager reports
 * isInBackToShop. A new call stops both running coroutines first, so only the latest notification
 * animates and only its one-second delay advances the dialogue.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tweener;

public class ShowNotificationComponent : MonoBehaviour
{
    private const string cloudNamePrefix = "some_rectangle";
    public Image Cloud;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI NotificationText;
    Coroutine showCoroutine;
    Coroutine nextCoroutine;
    Vector3 startPosition;

    public void ShowNotification(string title, string text)
    {
        ResourceManager.Instance.LoadUIElements(cloudNamePrefix, (sprite) =>
        {
            Cloud.sprite = sprite;
        });
        Title.text = title;
        NotificationText.text = text;
        if (showCoroutine != null)
        {
            StopCoroutine(showCoroutine);
        }
        showCoroutine = StartCoroutine(ShowNotificationAnimation());

        if (nextCoroutine != null)
        {
            StopCoroutine(nextCoroutine);
        }
        nextCoroutine = StartCoroutine(DelayCuzNotification());
    }

    private IEnumerator DelayCuzNotification()
    {
        yield return new WaitForSeconds(1f);
        if (!FlowManager.Instance.isInBackToShop)
        {
            FlowManager.Instance.NextDialogue(null);
        }
    }

    private IEnumerator ShowNotificationAnimation()
    {
        float rateInit = 2.5f;
        float ti = 0f;
        Cloud.gameObject.SetActive(true);
        // The resting position is captured on the first show; zero counts as unset.
        if (startPosition == Vector3.zero)
        {
            startPosition = Cloud.gameObject.transform.localPosition;
        }
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            // The card drops 300 units over about 0.4 s with BackOut easing, and later returns to
            // the start with BackIn.
            Cloud.gameObject.transform.localPosition = Tween.Lerp(startPosition, new Vector3(startPosition.x, startPosition.y - 300, startPosition.z), ti, Easing.BackOut);
            yield return null;
        }
        yield return new WaitForSeconds(3f);
        ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            Cloud.gameObject.transform.localPosition = Tween.Lerp(new Vector3(startPosition.x, startPosition.y - 300, startPosition.z), startPosition, ti, Easing.BackIn);
            yield return null;
        }

        Cloud.gameObject.SetActive(false);
    }
}
