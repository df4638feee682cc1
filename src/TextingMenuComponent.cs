using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class TextingMenuComponent : MonoBehaviour
{
    //список кнопок вариантов выбора ответа
    public List<GameObject> OptionsContainer = new List<GameObject>();

    //корутины анимации компонента
    private Coroutine showCor;
    private Coroutine hideCor;

    //префаб элемента варианта ответа
    public TextingOptionComponent optionPrefab;

    /// <summary>
    ///     Создание варинатов ответа с текстом
    /// </summary>
    /// <param name="currentDialogue"></param>
    /// <param name="parentForOptions"></param>
    public void CreateOptionButtons(DialogueEntry currentDialogue, Transform parentForOptions)
    {
        //счетчик кнопок варинатов
        var count = 0;

        TextingOptionComponent option = null;
        
        // A menu that follows a player line is moved to the local origin; otherwise its position
        // is left as it is.
        var actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == currentDialogue.ActorID)
            .FirstOrDefault();
        if (actor != null && actor.Type == ActorType.Player)
        {
            gameObject.transform.localPosition = new Vector3(0, 0);
        }

        // Stopping a pending hide keeps it from destroying the buttons that are about to be built.
        if (hideCor != null) StopCoroutine(hideCor);

        //очистка контейнера с вариантамин
        foreach (var child in OptionsContainer) Destroy(child);

        OptionsContainer.Clear();

        //итерация по возможным выборам из исходящих связей
        foreach (var outgoingLink in currentDialogue.outgoingLinks)
        {
            //создание варианта выбора
            var newOption = Instantiate(optionPrefab, parentForOptions);

            //получение текста из возможной связи
            var text = FlowManager.Instance.ReplaceVariablesInText(FlowManager.Instance.actualDatabase.conversations
                .Where(x => x.id == outgoingLink.destinationConversationID)
                .FirstOrDefault()
                .dialogueEntries.Where(x => x.id == outgoingLink.destinationDialogueID).FirstOrDefault().MenuText);

            //проверка на доступность выбора, по платности
            var isPaidOption = FlowManager.Instance.CheckIsCondition(outgoingLink);

            //если доступен, то добавляем в контейнер
            if (newOption.InitOption(text, outgoingLink, isPaidOption, DisableAndRemove))
            {
                OptionsContainer.Add(newOption.gameObject);
                count++;
                option = newOption;
            }
        }

        // When only one option remains it is hidden. The component still holds a reference to it.
        if (count <= 1 && option != null) option.gameObject.SetActive(false);

        //запуск анимации показа
        StartCoroutine(AnimateShow(false));
    }

    /// <summary>
    ///     Скрытие анимации, по выбору
    /// </summary>
    public void DisableAndRemove()
    {
        if (showCor != null) StopCoroutine(showCor);

        hideCor = StartCoroutine(AnimateHide());
    }

    //анимация компонента текстинга
    private IEnumerator AnimateShow(bool timeEvent)
    {
        var rateInit = 5f;
        var ti = 0f;
        // All options start at zero scale so they can pop in one after another, each over about
        // 0.2 seconds.
        foreach (var child in OptionsContainer) child.transform.localScale = Vector3.zero;
        foreach (var child in OptionsContainer)
        {
            rateInit = 5f;
            ti = 0f;

            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                child.transform.localScale = Tweener.Tween.Lerp(Vector3.zero, Vector3.one, ti, Tweener.Easing.BackOut);
                yield return null;
            }
        }

        // Input is enabled again only after the last option finishes appearing, so no choice can
        // be clicked partway through.
        FlowManager.Instance.disableInput = false;
    }

    //анимация компонента текстинга
    private IEnumerator AnimateHide()
    {
        // The options are destroyed at once; no shrink tween runs.
        foreach (var child in OptionsContainer) Destroy(child);

        OptionsContainer.Clear();
        yield return null;
    }
}
