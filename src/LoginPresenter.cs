using System;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mock sign-in card for a story step: the player's input is written into the dialogue variable
/// named by the current dialogue entry.
/// </summary>
public class LoginPresenter : MonoBehaviour, IAnimateObject
{
    public CanvasGroup canvas;
    public Image       avatar;
    public TextMeshProUGUI      username;
    public TMP_InputField      password;
    public Button      signIn;

    private readonly List<IDisposable> binds = new List<IDisposable>();

    private string Var;
    private string Desc;
    private bool _onlyLetters;
    
    protected void Awake()
    {
        canvas.alpha = 0f;
        canvas.gameObject.SetActive(false);

        Bind();    
    }

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    private void Bind()
    {
        // Only a true value triggers registration; each true that arrives registers the action
        // again.
        binds.Add(InitGameBehaviour.AllManagersInitialized
                                   .Where(a => a)
                                   .Subscribe(_ => RegisterFunctions()));
    }

    private void Unbind()
    {
        for (var i = binds.Count - 1; i >= 0; i--)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
    }

    private void RegisterFunctions()
    {
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowLoginScreen, ShowLoginScreen);
    }
    
    private void ShowLoginScreen()
    {
        var data = FlowManager.Instance.currentDialogue.Value;
        
        ResourceManager.Instance.LoadItemImage(data.Image, sprite=> { avatar.sprite = sprite; });

        username.text = data.MenuText;
        Desc = data.DialogueText;
        Var  = data.VariableName;
        // NotOnlyLetters is stored as the letters-only flag, and Show applies Name validation when
        // it is true.
        _onlyLetters = data.NotOnlyLetters;
        
        // The card appears only after the flow manager's current hide animation completes.
        FlowManager.Instance.AfterHideAction += Show;
        FlowManager.Instance.RunHideAnimation();
    }

    public void SignIn()
    {
        StartCoroutine(StrechSignIn());
    }

    /// <summary>
    /// Presses the button down to 0.8 scale in 0.1 s, then springs it back while widening it from
    /// 300 to 500 over about 0.15 s, and finally swaps it for the input field.
    /// </summary>
    IEnumerator StrechSignIn()
    {
        var rateInit = 10f;
        var ti       = 0f;
        
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            //We can animate "ti" from 0 to 1 with any easing we want.
            signIn.gameObject.transform.localScale = Tweener.Tween.Lerp(Vector3.one,new Vector3(.8f,.8f),ti);

            //If you were in a coroutine, you can store your lerp between frames
            yield return null;
        }
        
        rateInit = 6.666666f;
        ti       = 0f;
        
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            //We can animate "ti" from 0 to 1 with any easing we want.
            signIn.gameObject.transform.localScale = Tweener.Tween.Lerp(new Vector3(.8f,.8f),Vector3.one,ti,Tweener.Easing.BackOut);
            signIn.GetComponent<RectTransform>().sizeDelta = Tweener.Tween.Lerp(new Vector2(300, 100),new Vector2(500, 100),ti);;

            //If you were in a coroutine, you can store your lerp between frames
            yield return null;
        }

        password.gameObject.SetActive(true);
        signIn.gameObject.SetActive(false);
    }

    public void Hide()
    {
        StartCoroutine(HideCoroutine());
    }    
    
    public void Close()
    {
        StartCoroutine(HideCoroutine(true));
    }

    public void Show()
    {
        // The current variable value becomes the placeholder, which is also what an empty submit
        // keeps.
        password.placeholder.GetComponent<TextMeshProUGUI>().text = DialogueLua.GetVariable(Var).AsString;
        // Added on every Show; OnSubmit removes all listeners, so a Show without a submit leaves
        // more than one listener attached.
        password.onSubmit.AddListener(OnSubmit);
        password.text = String.Empty;
        password.characterValidation = _onlyLetters ?  TMP_InputField.CharacterValidation.Name : TMP_InputField.CharacterValidation.None;
        password.gameObject.SetActive(false);
        signIn.gameObject.SetActive(true);
        
        StartCoroutine(ShowCoroutine());
    }

    private void OnSubmit (string inputText)
    {
        // Empty input keeps the existing value instead of clearing the variable.
        if (String.IsNullOrEmpty(inputText))
        {
            inputText = DialogueLua.GetVariable(Var).AsString;
        }

        Debug.Log(String.Format("Set variable {0} : {1}", Var, inputText));
        DialogueLua.SetVariable(Var, inputText);
        password.onSubmit.RemoveAllListeners();
        // Closing with nextStep advances the dialogue once the fade-out finishes.
        Close();
    }

    private IEnumerator ShowCoroutine()
    {
        yield return null;

        // Queued so the flow manager treats the card as a running animation until the hide removes
        // it.
        FlowManager.Instance.AddAnimationToQueQue(this);
        
        canvas.gameObject.SetActive(true);
        
        canvas.alpha = 0;
        canvas.transform.localScale = Vector3.zero;

        var rateInit = 2f;
        var ti   = 0f;
        
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            //We can animate "ti" from 0 to 1 with any easing we want.
            canvas.alpha = Mathf.Lerp(0,1f,ti);
            canvas.transform.localScale = Tweener.Tween.Lerp(Vector3.zero,Vector3.one,ti);

            //If you were in a coroutine, you can store your lerp between frames
            yield return null;
        }

        canvas.transform.localScale = Vector3.one;
        canvas.alpha = 1;
        canvas.interactable = true;
    }

    private IEnumerator HideCoroutine(bool nextStep = false)
    {
        yield return null;
        
        var rateInit = 2f;
        var ti       = 0f;
        
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;

            //We can animate "ti" from 0 to 1 with any easing we want.
            canvas.alpha = Mathf.Lerp(1f,0,ti);
            canvas.transform.localScale = Tweener.Tween.Lerp(Vector3.one,Vector3.zero,ti);

            //If you were in a coroutine, you can store your lerp between frames
            yield return null;
        }

        // Scale is restored to one while the card is invisible, and interactable stays false
        // until the next show.
        canvas.transform.localScale = Vector3.one;
        canvas.alpha = 0;
        canvas.interactable = false;
        
        FlowManager.Instance.RemoveAnimationFromQueQue(this);
        
        canvas.gameObject.SetActive(false);
        
        if (nextStep)
        {
            FlowManager.Instance.NextDialogue();
        }
    }
}
