/*
 * Slides a page horizontally by its own width over about 0.2 s, since the rate is 5 per second. A
 * forward show enters from the right and a forward hide leaves to the left; isBack mirrors both,
 * so back navigation moves the other way.
 */
using Tweener;
using UnityEngine;

public class PageComponent : MonoBehaviour
{
    public string PageID;

    public void Hide(bool isBack = false)
    {
        StartCoroutine(HideCoroutine(isBack));
    }

    public void Show(bool isBack = false)
    {
        // Must be active before the coroutine starts. A hide still sliding is stopped, so it cannot
        // deactivate the page once shown.
        gameObject.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(ShowCoroutine(isBack));
    }

    /// <summary>
    /// Requires a RectTransform for the width. Starts one width off to the side and eases to the
    /// local origin.
    /// </summary>
    public System.Collections.IEnumerator ShowCoroutine(bool isBack)
    {
        var width = (gameObject.transform as RectTransform).rect.width;
        var start = new Vector3(isBack ? -width : width, 0.0f);

        gameObject.transform.localPosition = start;

        var rateInit = 5.0f;
        var ti = 0.0f;
        while (ti < 1.0f)
        {
            ti += Time.deltaTime * rateInit;
            gameObject.transform.localPosition =
                Tween.Lerp(start, Vector3.zero, ti, Easing.CubicIn);

            yield return null;
        }
    }

    public System.Collections.IEnumerator HideCoroutine(bool isBack)
    {
        var width = (gameObject.transform as RectTransform).rect.width;
        // A forward hide leaves to -width, matching a forward show entering from +width, so the
        // outgoing and incoming pages move the same way.
        var end = new Vector3(isBack ? width : -width, 0.0f);

        var rateInit = 5.0f;
        var ti = 0.0f;
        while (ti < 1.0f)
        {
            ti += Time.deltaTime * rateInit;
            gameObject.transform.localPosition =
                Tween.Lerp(Vector3.zero, end, ti, Easing.CubicIn);

            yield return null;
        }

        // Deactivating only after the slide ends keeps the page visible while it leaves.
        gameObject.SetActive(false);
    }
}
