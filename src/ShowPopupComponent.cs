/*
 * Shows an item popup with an image, a title and a button, and scales it in and out. Init stores
 * the item image name, button text and description, adds Show to FlowManager.AfterHideAction and
 * then asks FlowManager to run its hide animation. Show adds this popup to the flow manager's
 * animation queue, loads the sprites and texts, and scales the background and then the button in.
 * Hide scales them out in reverse order, deactivates the object and takes it out of the queue, so
 * joining and leaving the queue frame the time the popup is visible. GoNext continues the dialogue
 * with a null link.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     класс отображения попапов предметов
/// </summary>
public class ShowPopupComponent : MonoBehaviour, IAnimateObject
{
    //паттерны поиска ресурсов
    private const string backgroundPostfix = "background";
    private const string buttonPostfix = "button";

    //изображения попапов
    public Image background;
    public Image item;
    public Image button;

    //текст попапов
    public TextMeshProUGUI textbutton;
    public TextMeshProUGUI title;

    //имя предмета
    private string itemImageName;

    //текст кнопки
    private string buttonText;

    private string descriptionText;

    /// <summary>
    ///     Запуск показа попапа с предметом
    /// </summary>
    /// <param name="itemName"></param>
    /// <param name="textButton"></param>
    /// <param name="description"></param>
    public void Init(string itemName, string textButton, string description)
    {
        itemImageName = itemName;
        buttonText = textButton;
        descriptionText = description;
        // Show is not called here; it runs only when FlowManager invokes AfterHideAction.
        // Subscribing before the hide is requested keeps the popup from missing that call.
        FlowManager.Instance.AfterHideAction += Show;
        FlowManager.Instance.RunHideAnimation(false);
    }

    /// <summary>
    ///     Настройка ресурсов попапа
    /// </summary>
    private void SetupView()
    {
        // The background key combines the enum name and the postfix, giving Light_background. The
        // button key is the bare postfix.
        var humor = Humor.Light;
        ResourceManager.Instance.LoadUIElements($"{humor}_{backgroundPostfix}", s => { background.sprite = s; });

        ResourceManager.Instance.LoadUIElements(buttonPostfix, s => { button.sprite = s; });

        ResourceManager.Instance.LoadItemImage(itemImageName, s => { item.sprite = s; });

        title.text = descriptionText;

        textbutton.text = buttonText;

        // The object must be active before Show starts ShowAnimation, because Unity cannot start a
        // coroutine on an inactive object.
        gameObject.SetActive(true);
    }

    /// <summary>
    ///     Продолжение диалога
    /// </summary>
    public void GoNext()
    {
        FlowManager.Instance.NextDialogue(null);
    }

    /// <summary>
    ///     Скрытие попапа
    /// </summary>
    public void Hide()
    {
        StartCoroutine(HideAnimation());
    }

    /// <summary>
    ///     Показ
    /// </summary>
    public void Show()
    {
        //добавляем в очередь анимаций
        FlowManager.Instance.AddAnimationToQueQue(this);
        SetupView();
        StartCoroutine(ShowAnimation());
    }

    //анимация показа окна
    private IEnumerator ShowAnimation()
    {
        // Both parts start at zero scale, so nothing shows during the 0.2 s pause. At rate 2.5 the
        // background then grows to 0.8 in 0.4 s, and the button grows to full size in another 0.4
        // s.
        background.transform.localScale = Vector3.zero;
        button.transform.localScale = Vector3.zero;
        yield return new WaitForSeconds(0.2f);
        var rateInit = 2.5f;
        var ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            background.transform.localScale =
                Tweener.Tween.Lerp(Vector3.zero, new Vector3(0.8f, 0.8f, 0.8f), ti, Tweener.Easing.BackOut);
            yield return null;
        }

        rateInit = 2.5f;
        ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            button.transform.localScale = Tweener.Tween.Lerp(Vector3.zero, Vector3.one, ti, Tweener.Easing.BackOut);
            yield return null;
        }
    }

    //анимация скрытия окна
    private IEnumerator HideAnimation()
    {
        // At rate 5 each phase takes 0.2 s: the button shrinks first, then the background shrinks
        // from 0.8, mirroring the show order.
        var rateInit = 5f;
        var ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            button.transform.localScale = Tweener.Tween.Lerp(Vector3.one, Vector3.zero, ti);
            yield return null;
        }

        rateInit = 5f;
        ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            background.transform.localScale =
                Tweener.Tween.Lerp(new Vector3(0.8f, 0.8f, 0.8f), Vector3.zero, ti);
            yield return null;
        }

        gameObject.SetActive(false);
        // The popup leaves the animation queue only after it is fully hidden.
        FlowManager.Instance.RemoveAnimationFromQueQue(this);
    }
}
