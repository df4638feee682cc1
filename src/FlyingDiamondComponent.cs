/*
 * Moves the object from its current position to FlowManager's diamond or ticket counter position,
 * chosen by isDiamond. It fades the image out over about one second (rate 1.0), then runs the
 * optional callback and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using Tweener;
using UnityEngine;
using UnityEngine.UI;

public class FlyingDiamondComponent : MonoBehaviour
{
    public bool isDiamond = true;
    public Image diamondImage;
    private Vector3 startPosition;
    private Vector3 endPosition;
    private System.Action onDestroy;

    public void Fly(Vector3 end, System.Action onDestroy = null)
    {
        this.onDestroy = onDestroy;
        endPosition = end;
        StartCoroutine(FlyAnimation());
    }

    /// <summary>
    /// Disabling the object also destroys it, and in that case the callback does not run.
    /// </summary>
    private void OnDisable()
    {
        Destroy(gameObject);
    }

    IEnumerator FlyAnimation()
    {
        // Waits one frame so a position the caller sets right after Fly is the one used as the
        // start.
        yield return null;

        startPosition = transform.position;
        float rateInit = 0.6666667f * 1.5f;
        float ti = 0;
        Vector3 end = isDiamond? FlowManager.Instance.currentDiamondCounterPosition : FlowManager.Instance.currentTicketsCounterPosition;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            diamondImage.color = new Color(1, 1, 1, Mathf.Lerp(1f, 0f, ti));
            transform.position =
                Tween.Lerp(startPosition, end, ti);
            yield return null;
        }

        onDestroy?.Invoke();
        Destroy(gameObject);
    }
}
