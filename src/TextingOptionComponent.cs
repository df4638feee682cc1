/*
 * Represents one answer button in a dialogue. InitOption sets the text and link. For options
 * marked conditional, it checks the Lua variable named by FlowManager.neededCurrency against
 * neededAmount or neededString. If the check fails, it destroys the button and returns false so
 * the caller leaves it out. OnButtonClick either advances the dialogue through the stored link or
 * reports that there is not enough currency.
 */
using System;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;

public class TextingOptionComponent : MonoBehaviour
{
    //текст варианта выбора для компонента
    public TextMeshProUGUI textSizeOption;
    public TextMeshProUGUI textOption;

    /// <summary>
    ///     переменная связи с диалогом
    /// </summary>
    public Link OutgoingLink;

    public Action disableAction;
    private bool enableOption = true;

    /// <summary>
    ///     инициализация варианта выбора на очереди в диалоге
    /// </summary>
    /// <param name="text"></param>
    /// <param name="outgoingLink"></param>
    /// <param name="isPaidOption"></param>
    /// <param name="disable"></param>
    /// <returns></returns>
    public bool InitOption(string text, Link outgoingLink, bool isPaidOption = false, Action disable = null)
    {
        textOption.text = text;
        textSizeOption.text = text;
        OutgoingLink = outgoingLink;
        disableAction = disable;

        if (isPaidOption)
        {
            // Bool variable: a positive neededAmount requires true and zero requires false. A
            // negative amount fails both tests, so the option is removed.
            if (DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).isBool)
            {
                var valueForCheck = DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).asBool;
                enableOption = FlowManager.Instance.neededAmount > 0 && valueForCheck ||
                               FlowManager.Instance.neededAmount == 0 && !valueForCheck;
                if (!enableOption)
                {
                    Destroy(gameObject);
                    return false;
                }
            }
            else
            {
                if (DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).isString)
                {
                    // Only the variable's value is lowercased, so only a lowercase neededString
                    // can ever match. A positive amount requires equality, and zero requires
                    // inequality.
                    var valueForCheck = DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).AsString.ToLower();
                    enableOption = FlowManager.Instance.neededAmount > 0 && valueForCheck == FlowManager.Instance.neededString ||
                                   FlowManager.Instance.neededAmount == 0 && valueForCheck != FlowManager.Instance.neededString;
                    if (!enableOption)
                    {
                        Destroy(gameObject);
                        return false;
                    }
                }
                else
                {
                    // A non-negative amount is a minimum: amount 3 enables values 3 and above. A
                    // negative amount is an exclusive maximum: -3 enables values below 3.
                    if(FlowManager.Instance.neededAmount >= 0) {
                        enableOption = DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).asInt >= FlowManager.Instance.neededAmount;
                    }
                    else {
                        enableOption = DialogueLua.GetVariable(FlowManager.Instance.neededCurrency).asInt < -FlowManager.Instance.neededAmount;
                    }
                    // Only in the numeric case can a failed check keep the button, when
                    // showOptionWhenUnavailable is set. enableOption then stays false, so a click
                    // takes the not-enough-currency path.
                    if (!enableOption && !FlowManager.Instance.showOptionWhenUnavailable)
                    {
                        Destroy(gameObject);
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    ///     нажатие на кнопку варианта выбора в диалоге
    /// </summary>
    public void OnButtonClick()
    {
        // The lock blocks repeated choices. It is set here and cleared again when the menu's show
        // animation finishes.
        if (FlowManager.Instance.disableInput)
            return;

        if (enableOption)
        {
            FlowManager.Instance.disableInput = true;
            // The menu is hidden before NextDialogue runs.
            if (disableAction != null) disableAction();
            FlowManager.Instance.NextDialogue(OutgoingLink);
        }
        else
        {
            Debug.Log("You don't have enough currency");
            FlowManager.Instance.NoPointsForThisChoice();
        }
    }
}
