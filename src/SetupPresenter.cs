/*
 * Connects dialogue-flow function calls to the setup UI components. Once all managers report they
 * are initialized, it registers handlers with FlowManager. Each handler reads the current dialogue
 * entry and either hands its fields to one component or updates the actor customization stored in
 * the book being read. Customization handlers look up the entry's actor by ID in the active
 * database and match a saved customization by technical name. Several handlers end by advancing
 * the flow one frame later, and diamond count changes are forwarded to three of the components.
 */
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Assets._CrimeStories._Scripts.Observers.Data;

public class SetupPresenter : MonoBehaviour, ModelManager.IOnDiamondsChange, IEventObserver
{
    public SetUpTextVariableComponent setupText;
    public CharacterCustomizationComponent characterCustomization;
    public ShowBigCharacterComponent showBigCharacter;
    public SelectItemComponent selectItemcomponent;
    public ShowPopupComponent popupComponent;
    public ShowDocumentComponent docComponent;
    public ShowNotificationComponent notificationComponent;
    /// <summary>
    /// Subscriptions made in Bind; Unbind disposes and empties them when the object is destroyed.
    /// </summary>
    private readonly List<System.IDisposable> binds = new List<System.IDisposable>();
    protected void Awake()
    {
        Bind();
        ManagerBase.OnPreInit += ManagerBase_OnPreInit;
    }

    /// <summary>
    /// ManagerBase calls this before init with callbacks for adding observers, and only the
    /// event-observer callback is used, to add this presenter.
    /// </summary>
    private void ManagerBase_OnPreInit(System.Action<IEventObserver> addEventObserver, System.Action<IMethodObserver> addMethodObserver)
    {
        addEventObserver(this);
    }

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    private void Bind()
    {
        // The filter passes only true values, so registration runs each time the initialized
        // stream emits true and never on false.
        binds.Add(InitGameBehaviour.AllManagersInitialized.Where(a => a).Subscribe(_ =>
        {
            RegisterFunctions();
        }));
    }

    private void Unbind()
    {
        // Walks backwards so that RemoveAt does not shift entries that are still waiting to be
        // disposed.
        for (var i = binds.Count - 1; i >= 0; --i)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
    }

    private void RegisterFunctions()
    {
        // Several function ids share a handler: both CustomizationConfig ids open part selection,
        // and the three choose or in-list ids only advance the dialogue.
        FlowManager.Instance.RegisterAction(ArticyFunction.SetUPInputText, SetUpTextVariable);
        FlowManager.Instance.RegisterAction(ArticyFunction.SetCharacterCustomization, SetupCharacterCustomization);
        FlowManager.Instance.RegisterAction(ArticyFunction.CustomizationConfig, SelectCharacterPart);
        FlowManager.Instance.RegisterAction(ArticyFunction.CustomizationConfigCameo, SelectCharacterPart);
        FlowManager.Instance.RegisterAction(ArticyFunction.CustomizationConfigUnlock, ShowBigActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ChooseCustomizationConfig, CustomizationItem);
        FlowManager.Instance.RegisterAction(ArticyFunction.ChooseCustomizationConfigCameo, CustomizationItem);
        FlowManager.Instance.RegisterAction(ArticyFunction.Select, SelectItem);
        FlowManager.Instance.RegisterAction(ArticyFunction.SetCharacterCustomizationInList, CustomizationItem);
        FlowManager.Instance.RegisterAction(ArticyFunction.Popup, ShowPopup);
        FlowManager.Instance.RegisterAction(ArticyFunction.Notification, ShowNotification);
        FlowManager.Instance.RegisterAction(ArticyFunction.DocumentImage , ShowDocument);
    }

    private void ShowPopup()
    {
        // The popup receives dialogue text before menu text, whereas ShowDocument passes menu text
        // first and adds the alignment.
        popupComponent.Init(FlowManager.Instance.currentDialogue.Value.Image, FlowManager.Instance.currentDialogue.Value.DialogueText, FlowManager.Instance.currentDialogue.Value.MenuText);
    }

    private void ShowDocument()
    {
        docComponent.Init(FlowManager.Instance.currentDialogue.Value.Image, FlowManager.Instance.currentDialogue.Value.MenuText, FlowManager.Instance.currentDialogue.Value.DialogueText, FlowManager.Instance.currentDialogue.Value.Aligment);
    }

    private void SelectItem()
    {
        selectItemcomponent.CreateOptionButtons(FlowManager.Instance.currentDialogue.Value);
    }

    private void CustomizationItem()
    {
        // Choosing an item needs no UI here, so the flow simply moves on one frame later.
        StartCoroutine(NextDialogWithDelay());
    }

    private void SetUpTextVariable()
    {
        // The third argument is the inverse of the entry's NotOnlyLetters flag, so an entry with
        // NotOnlyLetters false passes true.
        setupText.Show(FlowManager.Instance.currentDialogue.Value.DialogueText, FlowManager.Instance.currentDialogue.Value.VariableName, !FlowManager.Instance.currentDialogue.Value.NotOnlyLetters);
    }

    private void SetupCharacterCustomization()
    {
        FlowManager.Instance.RunHideAnimation(false);
        var crimeBook = FlowManager.Instance.readedBook;
        var dialogue = FlowManager.Instance.currentDialogue.Value;
        // The actor is found by the entry's ActorID, and its customization is matched by
        // TechnicalName; when none is saved, a fresh object is created.
        var actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == dialogue.ActorID).FirstOrDefault();
        var actorCust = crimeBook.Actors.Where(x => x.TechnicalName == actor.TechnicalName).FirstOrDefault();
        if (actorCust == null)
        {
            actorCust = new ActorCustomization();
        }
        else
        {
            // An existing entry is removed here and re-added below, so the updated customization
            // ends up last in the book's list.
            crimeBook.Actors.Remove(actorCust);
        }
        actorCust.TechnicalName = actor.TechnicalName;
        // Each layer is overwritten only when the entry's layer name does not contain this marker
        // string; otherwise the previously saved image name stays.
        if (!dialogue.Layer_01.Contains("0x0000000000000000"))
            actorCust.imageNameForLayer1 = dialogue.Layer_01;
        if (!dialogue.Layer_02.Contains("0x0000000000000000"))
            actorCust.imageNameForLayer2 = dialogue.Layer_02;
        if (!dialogue.Layer_03.Contains("0x0000000000000000"))
            actorCust.imageNameForLayer3 = dialogue.Layer_03;
        
        crimeBook.Actors.Add(actorCust);
        StartCoroutine(NextDialogWithDelay());
    }

    private IEnumerator NextDialogWithDelay()
    {
        // Waits one frame so the flow advances after the current handler has returned, not inside
        // the registered action call.
        yield return null;
        FlowManager.Instance.NextDialogue(null);
    }

    /// <summary>
    /// Returns null when the book holds no customization for the entry's actor.
    /// </summary>
    private ActorCustomization GetCustomization()
    {
        var crimeBook = FlowManager.Instance.readedBook;
        var dialogue = FlowManager.Instance.currentDialogue.Value;
        var actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == dialogue.ActorID).FirstOrDefault();
        return crimeBook.Actors.Where(x => x.TechnicalName == actor.TechnicalName).FirstOrDefault();
    }

    private void SelectCharacterPart()
    {
        // May pass null to Init when the actor has no saved customization yet.
        characterCustomization.Init(GetCustomization());
    }

    private void ShowBigActor()
    {
        var crimeBook = FlowManager.Instance.readedBook;
        var dialogue = FlowManager.Instance.currentDialogue.Value;
        var actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == dialogue.ActorID).FirstOrDefault();
        ActorCustomization actorCust = crimeBook.Actors.Where(x => x.TechnicalName == actor.TechnicalName).FirstOrDefault();
        // A saved customization takes precedence; otherwise the database actor itself is shown,
        // and both paths pass the entry's ShowFlash flag.
        if (actorCust != null)
        {
            showBigCharacter.Init(actorCust, dialogue.ShowFlash);
        }
        else
        {
            showBigCharacter.Init(actor, dialogue.ShowFlash);
        }
    }

    private void ShowNotification()
    {
        var dialogue = FlowManager.Instance.currentDialogue.Value;
        notificationComponent.ShowNotification(dialogue.MenuText, dialogue.DialogueText);
        // The notification is shown first, then RunHideAnimation(false) is called, the same call
        // SetupCharacterCustomization makes before saving.
        FlowManager.Instance.RunHideAnimation(false);
    }

    /// <summary>
    /// Forwards the new diamond total to the three components that react to it; the other
    /// components are not notified.
    /// </summary>
    public void OnDiamondsChange(int diamonds)
    {
        this.characterCustomization.OnDiamondsChange(diamonds);
        this.selectItemcomponent.OnDiamondsChange(diamonds);
        this.showBigCharacter.OnDiamondsChange(diamonds);
    }
}
