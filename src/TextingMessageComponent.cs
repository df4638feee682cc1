/*
 * Fills a chat bubble with the actor name, message and colour. It can also hold the message back
 * behind the dots animation. With animation on, the real message is hidden at zero scale, and
 * DotsAnimation is started with Show as its callback. When the dots finish or are skipped, Show
 * scales the message in over 0.3 s.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextingMessageComponent : MonoBehaviour
{
    //текст из диалога
    public TextMeshProUGUI textForSize;
    public TextMeshProUGUI text;

    //текст в врайтах
    public TextMeshProUGUI name;

    //фон в врайтах
    public Image nameBack;

    //стрелка окна сообщения
    public Image arrow;

    //фон окна сообщения
    public Image cloud;

    //анимация точек
    public DotsAnimation dots;

    //окно сообщение до пропуска анимации
    public GameObject trueMessage;

    //следующий диалог
    private GameObject next;

    //инициализация компонента
    public void Init(string actorName, string message, bool isOld, Color color, bool withAnimation, GameObject nextButton = null)
    {
        text.text = message;
        textForSize.text = message;

        name.text = FlowManager.Instance.ReplaceVariablesInText(actorName);
        // Both the name plate and the arrow are hidden for old messages.
        nameBack.gameObject.SetActive(!isOld);
        arrow.gameObject.SetActive(!isOld);
        arrow.color = color;
        cloud.color = color;
        if (withAnimation)
        {
            trueMessage.SetActive(false);
            trueMessage.transform.localScale = Vector3.zero;
            // When withAnimation is true, a nextButton must be passed, because it is used without
            // a null check.
            nextButton.SetActive(true);
            //запуск анимации точек
            ShowDotsAnimation();
        }
    }

    //запуск анимации точек
    private void ShowDotsAnimation()
    {
        dots.Init(cloud.color, Show);
    }
    
    //пропуск анимации по клику
    public void Skip()
    {
        // Once the dots are inactive they have already called Show. This check keeps a later click
        // from calling it a second time.
        if (dots.gameObject.activeInHierarchy)
            dots.Skip();
    }
    
    //анимация компонента текстинга
    private void Show()
    {
        // Starting a coroutine on an inactive object fails, so Show does nothing if the bubble was
        // hidden in the meantime.
        if (gameObject.activeInHierarchy)
            StartCoroutine(ShowAnimation());
    }

    private IEnumerator ShowAnimation()
    {
        var rateInit = 10f / 3f;
        var ti = 0f;
        trueMessage.SetActive(true);
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            trueMessage.transform.localScale =
                Tweener.Tween.Lerp(Vector3.zero, Vector3.one, ti, Tweener.Easing.BackOut);
            yield return null;
        }

        // The last ti step can pass 1, so the scale is set to exactly one at the end.
        trueMessage.transform.localScale = Vector3.one;
    }
}
