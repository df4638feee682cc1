/*
 * Every two seconds, while the object stays enabled, pulses its scale up by 20% and back with quad
 * easing, keeping the negative x sign when the arrow is mirrored. The coroutine starts again on
 * each enable because Unity stops it when the object is deactivated.
 */
using System.Collections;
using Assets._CrimeStories._Scripts.AssetBundles;
using Tweener;
using UnityEngine;
using UnityEngine.UI;

public class ArrowTaunt : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(TauntAnimation());
    }

    private IEnumerator TauntAnimation()
    {
        while(true)
        {
            yield return new WaitForSeconds(2);
            float rateInit = 5;
            float ti = 0;
            // Only exact scales of (1,1,1) or (-1,1,1) pulse; any other scale skips the cycle and
            // waits another two seconds.
            if (gameObject.transform.localScale == Vector3.one)
            {
                while (ti < 1)
                {
                    ti += Time.deltaTime * rateInit;
                    gameObject.transform.localScale = Tweener.Tween.Lerp(Vector3.one, new Vector3(1.2f, 1.2f), ti, Easing.QuadOut);
                    yield return null;
                }
                rateInit = 5;
                ti = 0;
                while (ti < 1)
                {
                    ti += Time.deltaTime * rateInit;
                    gameObject.transform.localScale = Tweener.Tween.Lerp(new Vector3(1.2f, 1.2f), Vector3.one, ti, Easing.QuadIn);
                    yield return null;
                }
                // Snapping to the exact value lets the exact equality test above match again on
                // the next cycle.
                gameObject.transform.localScale = Vector3.one;
            }
            else if (gameObject.transform.localScale == new Vector3(-1, 1, 1))
            {
                // ti and rateInit still hold 0 and 5 from above, so this branch needs no reset
                // before its first loop.
                while (ti < 1)
                {
                    ti += Time.deltaTime * rateInit;
                    gameObject.transform.localScale = Tweener.Tween.Lerp(new Vector3(-1f, 1, 1), new Vector3(-1.2f, 1.2f, 1), ti, Easing.QuadOut);
                    yield return null;
                }
                rateInit = 5;
                ti = 0;
                while (ti < 1)
                {
                    ti += Time.deltaTime * rateInit;
                    gameObject.transform.localScale = Tweener.Tween.Lerp(new Vector3(-1.2f, 1.2f, 1), new Vector3(-1, 1, 1), ti, Easing.QuadIn);
                    yield return null;
                }
                gameObject.transform.localScale = new Vector3(-1, 1, 1);
            }
        }
    }

}
