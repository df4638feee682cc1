using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Компонент для переключения параметров
/// </summary>
public class SwitchComponent : MonoBehaviour
{

    //метки
    public TextMeshProUGUI onLabel;
    public TextMeshProUGUI offLabel;

    //ручка
    public GameObject Ball;

    //фон компонента
    public Image Background;

    //спрайты состояний компонента
    public Sprite On;
    public Sprite Off;
    public Sprite OffDark;

    //текущее значение
    public bool IsChecked;

    //событие изменения состояния
    public Action<bool> StateChanged;

    //точка начала движения ручки
    private Vector3 ballStartPosition;

    //корутина анимации ручки
    private Coroutine anim;

    //сдвиг ручки компонента
    public int offset = 80;

    private bool IsLigth = true;

    /// <summary>
    ///     Действие при нажатии на компонента
    /// </summary>
    public void OnClick()
    {
        IsChecked = !IsChecked;
        // The new value is set before the animation starts, because Animate reads IsChecked to
        // pick the direction; an earlier animation still running is stopped first.
        if (anim != null) StopCoroutine(anim);
        anim = StartCoroutine(Animate());

        // Listeners get the new value right away, while the handle is still moving.
        if (StateChanged != null) StateChanged(IsChecked);
    }

    public void SetUI(bool isLight)
    {
        IsLigth = isLight;
        // The on sprite is the same in both themes; only the off state has a dark variant.
        Background.sprite = IsChecked
            ? On
            : IsLigth
                ? Off
                : OffDark;
    }

    /// <summary>
    ///     Установка состояния компонента
    /// </summary>
    /// <param name="value"></param>
    public void SetState(bool value)
    {
        // A running toggle animation is stopped so it cannot move the handle after the state has
        // been set directly.
        if (anim != null) StopCoroutine(anim);

        IsChecked = value;
        onLabel.gameObject.SetActive(IsChecked);
        offLabel.gameObject.SetActive(!IsChecked);
        Background.sprite = IsChecked
            ? On
            : IsLigth
                ? Off
                : OffDark;
        // The first observed position is taken as the off position; a zero vector means "not
        // captured yet", so a handle placed exactly at the origin gets captured again each time.
        if (ballStartPosition == Vector3.zero) ballStartPosition = Ball.transform.localPosition;
        // The on position is offset pixels to the right, for example x 0 becomes 80 with the
        // default offset.
        var ballEndPosition = new Vector3(ballStartPosition.x + offset, ballStartPosition.y);
        Ball.transform.localPosition = IsChecked ? ballEndPosition : ballStartPosition;
    }

    //анимация компонента (переключения)
    private IEnumerator Animate()
    {
        if (ballStartPosition == Vector3.zero) ballStartPosition = Ball.transform.localPosition;

        // Both labels are hidden during the slide and only the matching one is shown when it ends.
        onLabel.gameObject.SetActive(false);
        offLabel.gameObject.SetActive(false);
        var ballEndPosition = new Vector3(ballStartPosition.x + offset, ballStartPosition.y);
        // A rate of 10 gives a slide of about 0.1 seconds.
        var rateInit = 10f;
        var ti = 0f;
        Background.sprite = IsChecked
            ? On
            : IsLigth
                ? Off
                : OffDark;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            if (IsChecked)
                Ball.transform.localPosition = Tweener.Tween.Lerp(ballStartPosition, ballEndPosition, ti);
            else
                Ball.transform.localPosition = Tweener.Tween.Lerp(ballEndPosition, ballStartPosition, ti);

            yield return null;
        }

        onLabel.gameObject.SetActive(IsChecked);
        offLabel.gameObject.SetActive(!IsChecked);
    }
}
