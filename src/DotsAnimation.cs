/*
 * Makes a row of dots hop up and back down one after another, then hides itself and reports back
 * through a callback. Init colours the background, stores the callback and activates the object.
 * Activation runs OnEnable, which starts one Animate coroutine per dot. When the last dot lands,
 * or when Skip is called first, the callback runs and the object is deactivated, which also stops
 * its coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Компонент анимации точек в Текстинге
/// </summary>
public class DotsAnimation : MonoBehaviour
{

    //компоненты
    public Image background;
    public List<Image> dots;

    //смещение анимации точек по очереди
    public float offset = 0.3f;

    //задержка между после цикла анимации
    public float delay = 1f;

    //время на 1 цикл анимации
    public float timeForLoop = 1f;

    public float height = 10f;

    //обратится к контроллеру
    private int destroyIndex;
    private Action onDestroy;

    // Resting positions, so a skip mid-jump does not shift where the next run starts.
    private List<Vector3> startPositions;

    private void Awake()
    {
        // Awake runs before the first OnEnable, so the positions are captured before any coroutine
        // moves a dot.
        startPositions = dots.ConvertAll(dot => dot.transform.localPosition);
    }

    public void Init(Color color, Action destroy)
    {
        gameObject.SetActive(true);
        background.color = color;
        onDestroy = destroy;
    }

    //пропуск анимации, по клику
    public void Skip()
    {
        onDestroy();
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Each dot gets its own coroutine, and the index sets both its start delay and which dot
        // it moves.
        for (var i = 0; i < dots.Count; i++) StartCoroutine(Animate(i));
    }

    //анимация точек
    private IEnumerator Animate(int index)
    {
        // This staggers the dots: with offset 0.3, the dot at index 2 starts 0.6 s after the
        // first.
        yield return new WaitForSeconds(offset * index);
        var startPosition = startPositions[index];
        // ti runs from 0 to 1 over timeForLoop seconds. With timeForLoop 1, the dot rises by
        // height with QuadOut for 0.5 s (ti*2), then falls back with QuadIn ((ti-0.5)*2).
        var rateInit = 1f / timeForLoop;
        var ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            if (ti < 0.5)
                dots[index].transform.localPosition =
                    Tweener.Tween.Lerp(startPosition, new Vector3(startPosition.x, startPosition.y + height), ti * 2f,
                        Tweener.Easing.QuadOut);
            else
                dots[index].transform.localPosition =
                    Tweener.Tween.Lerp(new Vector3(startPosition.x, startPosition.y + height), startPosition,
                        (ti - 0.5f) * 2f, Tweener.Easing.QuadIn);
            yield return null;
        }

        // The last dot starts latest, so its coroutine is the one that ends the run.
        if (index == dots.Count - 1)
        {
            destroyIndex++;

            if (destroyIndex > 0)
            {
                onDestroy();
                // Deactivating stops every coroutine on this object, including the pending delay
                // wait.
                gameObject.SetActive(false);
            }
            else
            {
                for (var i = 0; i < dots.Count; i++) StartCoroutine(Animate(i));
            }
        }

        yield return new WaitForSeconds(delay);
    }
}
