/*
 * Makes the attached CanvasGroup blink. Each time the object is enabled, a coroutine keeps the
 * group invisible for 5 s. After that it repeatedly fades in, holds for 0.4 s, fades out and holds
 * for 0.4 s until the object is disabled.
 */
using System.Collections;
using UnityEngine;

public class TapTutorialComponent : MonoBehaviour
{
    private Coroutine blinkCoroutine;
    private CanvasGroup canvas;

    private void OnEnable()
    {
        if (blinkCoroutine != null) StopCoroutine(blinkCoroutine);
        canvas = GetComponent<CanvasGroup>();
        blinkCoroutine = StartCoroutine(Animate());
    }

    //анимация мигания подсказки
    private IEnumerator Animate()
    {
        canvas.alpha = 0f;

        yield return new WaitForSeconds(5f);

        while (true)
        {
            // A rate of 5/3 makes each fade last 0.6 s.
            var rateInit = 5f / 3f;
            var ti = 0f;

            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                canvas.alpha = Mathf.Lerp(0, 1f, ti);
                yield return null;
            }

            yield return new WaitForSeconds(0.4f);

            ti = 0f;
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                canvas.alpha = Mathf.Lerp(1f, 0, ti);
                yield return null;
            }

            yield return new WaitForSeconds(0.4f);
        }
    }
}
