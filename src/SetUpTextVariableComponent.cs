/*
 * Asks the player to type a value for a Dialogue System Lua variable in a popup. The
 * three-argument Show stores the prompt, variable name and input mode, hooks the parameterless
 * Show onto AfterHideAction, and starts the hide run. The parameterless Show picks one of two
 * input fields, uses the variable's current value as placeholder, listens for submit and scales
 * the cloud in. OnSubmit writes the value back, clears both fields' listeners and advances the
 * dialogue. Show and Hide each stop the other's running animation.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using TMPro;
using Tweener;
using UnityEngine;
using UnityEngine.UI;

public class SetUpTextVariableComponent : MonoBehaviour, IAnimateObject
{
    public Image CloudImage;
    public TextMeshProUGUI Description;
    public TMP_InputField Input;
    public GameObject inputObject;
    public TMP_InputField InputLetters;
    public GameObject inputLettersObject;
    private const string framePostfix = "narrator_ramka";
    private string Var;
    private string Desc;
    private Coroutine show;
    private Coroutine hide;
    /// <summary>
    /// Selects the InputLetters field instead of Input.
    /// </summary>
    private bool _onlyLetters;

    public void Show(string description, string variable, bool onlyLetters)
    {
        Desc = description;
        Var = variable;
        _onlyLetters = onlyLetters;
        FlowManager.Instance.AfterHideAction += Show;
        FlowManager.Instance.RunHideAnimation(false);
    }

    public void Show()
    {
        // Stops a running hide so its end cannot deactivate the popup after it is shown again.
        if (hide != null)
        {
            StopCoroutine(hide);
        }

        FlowManager.Instance.AddAnimationToQueQue(this);

        ResourceManager.Instance.LoadUIElements(framePostfix, sprite =>
          {
              CloudImage.sprite = sprite;
          });
        Description.text = Desc;

        if (_onlyLetters)
        {
            inputObject.SetActive(false);
            inputLettersObject.SetActive(true);
            // The placeholder shows the current value and the text is cleared, so an empty submit
            // keeps that value.
            InputLetters.placeholder.GetComponent<TextMeshProUGUI>().text = DialogueLua.GetVariable(Var).AsString;
            // A listener is added on every Show; OnSubmit removes all listeners from both fields
            // so they do not pile up.
            InputLetters.onSubmit.AddListener(OnSubmit);
            InputLetters.text = string.Empty;
        }
        else
        {
            inputObject.SetActive(true);
            inputLettersObject.SetActive(false);
            Input.placeholder.GetComponent<TextMeshProUGUI>().text = DialogueLua.GetVariable(Var).AsString;
            Input.onSubmit.AddListener(OnSubmit);
            Input.text = string.Empty;
        }

        gameObject.SetActive(true);
        show = StartCoroutine(ShowAnimation());
    }

    public void Hide()
    {
        if (show != null)
        {
            StopCoroutine(show);
        }

        hide = StartCoroutine(HideAnimation());
    }

    private void OnSubmit(string inputText)
    {
        // Empty input keeps the variable's current value.
        if (string.IsNullOrEmpty(inputText))
        {
            inputText = DialogueLua.GetVariable(Var).AsString;
        }
        Debug.Log($"Set variable {Var} : {inputText}");
        DialogueLua.SetVariable(Var, inputText);
        Input.onSubmit.RemoveAllListeners();
        InputLetters.onSubmit.RemoveAllListeners();
        FlowManager.Instance.NextDialogue();
    }

    public void OnOkButtonClick()
    {
        OnSubmit(_onlyLetters ? InputLetters.text : Input.text);
    }

    private IEnumerator ShowAnimation()
    {
        float rateInit = 5f;
        float ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            CloudImage.transform.localScale = Tween.Lerp(Vector3.zero, Vector3.one, ti);
            yield return null;
        }
    }

    /// <summary>
    /// Scales the cloud out over about 0.2 seconds at rate 5, then deactivates the popup and leaves
    /// the animation queue.
    /// </summary>
    private IEnumerator HideAnimation()
    {
        float rateInit = 5f;
        float ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            CloudImage.transform.localScale = Tween.Lerp(Vector3.one, Vector3.zero, ti);
            yield return null;
        }
        gameObject.SetActive(false);
        FlowManager.Instance.RemoveAnimationFromQueQue(this);
    }
}
