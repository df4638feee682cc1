/*
 * Shows a widget for each database variable whose name contains "ShowOnScreen". After the managers
 * report ready, it gives FlowManager its init and update callbacks and registers flow actions.
 * Showing a character hides the widgets. Hiding a character shows them again after half a second.
 * Background changes show them only if they were hidden. shouldHide keeps that hidden state across
 * a rebuild, and the back-to-shop and wardrobe actions destroy every widget.
 */
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class VariablePresenter : MonoBehaviour
{
    public GameObject container;
    public GameObject varPrefab;

    /// <summary>
    /// Pending delayed-show coroutine; it is stopped before a new one starts, and on hide or
    /// remove, so it cannot reactivate widgets afterwards.
    /// </summary>
    private Coroutine show;
    /// <summary>
    /// True while a character is shown and the widgets are hidden.
    /// </summary>
    private bool shouldHide = false;

    readonly List<IDisposable> binds = new List<IDisposable>();
    private List<VariableComponent> variableToShow = new List<VariableComponent>();

    protected void Awake()
    {
        Bind();
    }

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    void Bind()
    {
        binds.Add(
            InitGameBehaviour.AllManagersInitialized.Where(a => a).Subscribe(_ =>
            {
                RegisterToFlowmanager();
            }));
    }

    void Unbind()
    {
        for(int i = binds.Count - 1; i >= 0; i--)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
        // Guarded because the FlowManager instance may already be gone during teardown.
        if(FlowManager.Instance != null)
        {
            FlowManager.Instance.BackToShopAction -= RemoveVariable;
            FlowManager.Instance.ShowWardrobeAction -= RemoveVariable;
        }
    }

    void RegisterToFlowmanager()
    {
        FlowManager.Instance.InitVariable = InitVariable;
        FlowManager.Instance.UpdateVariable = UpdateVariable;
        FlowManager.Instance.RegisterAction(ArticyFunction.RemoveVariable, RemoveVariable);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowCharacter, HideVariable);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowCharacterWithFade, HideVariable);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowCharacterWithoutFade, HideVariable);
        FlowManager.Instance.RegisterAction(ArticyFunction.HideCharacter, ShowVariable);
        FlowManager.Instance.RegisterAction(ArticyFunction.HideCharacterWithFade, ShowVariable);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowBackground, ShowVariableIfNeeded);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowWhiteBackground, ShowVariableIfNeeded);
        FlowManager.Instance.RegisterAction(ArticyFunction.HideBackground, ShowVariableIfNeeded);
        FlowManager.Instance.BackToShopAction += RemoveVariable;
        FlowManager.Instance.ShowWardrobeAction += RemoveVariable;
    }

    void HideVariable()
    {
        if(show != null)
        {
            StopCoroutine(show);
        }
        shouldHide = true;
        foreach (var item in variableToShow)
        {
            item.gameObject.SetActive(false);
        }
    }

    void ShowVariableIfNeeded()
    {
        // Background changes restore widgets only if a character had hidden them.
        if (shouldHide)
        {
            ShowVariable();
        }
    }

    void ShowVariable()
    {
        shouldHide = false;
        if(show != null)
        {
            StopCoroutine(show);
        }
        show = StartCoroutine(ShowCorutine());
    }

    IEnumerator ShowCorutine()
    {
        // Widgets reappear half a second after a character is hidden.
        yield return new WaitForSeconds(0.5f);
        foreach (var item in variableToShow)
        {
            item.gameObject.SetActive(true);
        }
    }

    void InitVariable()
    {
        // A rebuild clears the old widgets first. RemoveVariable resets shouldHide, so the hidden
        // state is saved and restored around it.
        if(variableToShow.Count > 0)
        {
            var hidden = shouldHide;
            RemoveVariable();
            shouldHide = hidden;
        }
        var variablesOnScreen = FlowManager.Instance.actualDatabase.variables.Where(x => x.Name.Contains("ShowOnScreen")).ToList();
        foreach (var item in variablesOnScreen)
        {
            var variableObject = Instantiate(varPrefab, container.transform);
            var component = variableObject.GetComponent<VariableComponent>();
            variableToShow.Add(component);
            // New widgets start visible only when no character currently hides them.
            component.Init(item.Name, !shouldHide);
        }
    }

    void UpdateVariable()
    {
        foreach (var item in variableToShow)
        {
            item.UpdateVariable();
        }
    }

    void RemoveVariable()
    {
        shouldHide = false;
        // The list is cleared immediately, while Destroy removes the objects at the end of the
        // frame.
        variableToShow.Clear();
        if(show != null)
        {
            StopCoroutine(show);
        }
        foreach (Transform item in container.transform)
        {
            Destroy(item.gameObject);
        }
    }
}
