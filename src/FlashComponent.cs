/*
 * Slides the Image to the right by twice its rect width over about 0.7 s (rate 10/7), after the
 * given delay. Calling FlashAfter again cancels any pending or running slide and starts over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tweener;
using UnityEngine.UI;

public class FlashComponent : MonoBehaviour
{
    private Vector2 StartPosition;
    private Image image;
    private Coroutine flashCoroutine;

    public void FlashAfter(float time)
    {
        image = GetComponent<Image>();

        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
        }

        flashCoroutine = StartCoroutine(Flash(time));
    }

    IEnumerator Flash(float time)
    {
        yield return new WaitForSeconds(time);
        float rateInit = 10f / 7f;
        float ti = 0;
        // The rest position is captured only on the first run, so every flash starts from the
        // original spot. A zero vector counts as not yet captured.
        if (StartPosition == Vector2.zero)
        {
            StartPosition = image.transform.localPosition;
        }
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            image.transform.localPosition =
                Tween.Lerp(StartPosition, 
                    new Vector2(StartPosition.x + 2*image.rectTransform.rect.width,
                        StartPosition.y), ti);
            yield return null;
        }
    }
}
