/*
 * Collects wardrobe items offered by the current dialogue entry into the book's per-actor wardrobe
 * and opens or closes the wardrobe UI. It adds itself as an event observer during ManagerBase
 * pre-init. After the managers report ready, it registers both customization actions and a
 * back-to-shop handler. Items are sorted into layers 1 to 3 and de-duplicated by image name.
 * Opening the wardrobe always uses the first actor wardrobe in the book.
 */
using Assets._CrimeStories._Scripts.Observers.Events;
using PixelCrushers.DialogueSystem;
using System.Linq;
using UniRx;
using UnityEngine;
using static FlowManager;

public class WardrobePresenter : MonoBehaviour, IWardrobeOpen, ModelManager.IOnDiamondsChange, IEventObserver
{
    public WardrobeCustomizationComponent wardrobeComponent;

    readonly System.Collections.Generic.List<System.IDisposable> binds = new System.Collections.Generic.List<System.IDisposable>();

    protected void Awake()
    {
        Bind();

        ManagerBase.OnPreInit += ManagerBase_OnPreInit;
    }

    /// <summary>
    /// Adds this object only as an event observer; the method-observer callback is left unused.
    /// </summary>
    private void ManagerBase_OnPreInit(System.Action<IEventObserver> addEventObserver, System.Action<Assets._CrimeStories._Scripts.Observers.Methods.IMethodObserver> addMethodObserver)
    {
        addEventObserver.Invoke(this);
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
                RegisterFunctions();
            }));
    }

    void Unbind()
    {
        for(int i = binds.Count - 1; i >= 0; i--)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
    }

    void RegisterFunctions()
    {
        FlowManager.Instance.RegisterAction(ArticyFunction.CustomizationConfig, GetAvailableCustomizationItems);
        FlowManager.Instance.RegisterAction(ArticyFunction.CustomizationConfigCameo, GetAvailableCustomizationItems);

        FlowManager.Instance.BackToShopAction += BackToMenu;
    }

    void GetAvailableCustomizationItems()
    {
        // Each outgoing link's destination entry in the current conversation describes one offered
        // item. Only entries with an Image and the AddItemToWardrobe flag are stored.
        var actual = FlowManager.Instance.currentDialogue.Value;

        var actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == actual.ActorID).FirstOrDefault();

        foreach(var link in actual.outgoingLinks)
        {
            var dialogue = FlowManager.Instance.actualConversation.Value.dialogueEntries.Where(x => x.id == link.destinationDialogueID).FirstOrDefault();
            if(dialogue != null && dialogue.Image != null && dialogue.AddItemToWardrobe)
            {
                // When a second layer is set, the item is split: the first image goes to Layer at
                // cost 0, and ImageSecond goes to LayerSecond with the full Cost. Example: Layer
                // 1, LayerSecond 2, Cost 50 gives a layer-1 item at 0 and a layer-2 item at 50.
                if(actual.LayerSecond > 0)
                {
                    AddItemToList(actor.TechnicalName, actual.Layer, dialogue.Image, 0, dialogue.MenuText, dialogue.DialogueText);
                    AddItemToList(actor.TechnicalName, actual.LayerSecond, dialogue.ImageSecond, dialogue.Cost, dialogue.MenuText, dialogue.DialogueText);
                }
                else
                {
                    AddItemToList(actor.TechnicalName, actual.Layer, dialogue.Image, dialogue.Cost, dialogue.MenuText, dialogue.DialogueText);
                }
            }
        }
    }

    void AddItemToList(string technicalID, int layer, string imageName, int cost, string title, string description)
    {
        var readed = FlowManager.Instance.readedBook;
        // A wardrobe container for the actor is created the first time that actor gets an item.
        var wardrobForActorInBook = readed.WardrobeElements.Where(x => x.TechnicalID == technicalID).FirstOrDefault();
        if(wardrobForActorInBook == null)
        {
            wardrobForActorInBook = new WardrobeForActor()
            {
                TechnicalID = technicalID,
            };
            readed.WardrobeElements.Add(wardrobForActorInBook);
        }

        var itemModel = new WardrobeItem()
        {
            ImageName = imageName,
            Cost = cost,
            Description = description,
            Title = title
        };

        // Layers other than 1 to 3 are ignored. An item whose image name is already in the layer
        // is skipped, so the first title, description and cost are kept.
        switch(layer)
        {
            case 1:
                if(!wardrobForActorInBook.Layer1Elements.Where(x => x.ImageName == imageName).Any())
                {
                    wardrobForActorInBook.Layer1Elements.Add(itemModel);
                }
                break;
            case 2:
                if(!wardrobForActorInBook.Layer2Elements.Where(x => x.ImageName == imageName).Any())
                {
                    wardrobForActorInBook.Layer2Elements.Add(itemModel);
                }
                break;
            case 3:
                if(!wardrobForActorInBook.Layer3Elements.Where(x => x.ImageName == imageName).Any())
                {
                    wardrobForActorInBook.Layer3Elements.Add(itemModel);
                }
                break;
            default:
                break;
        }
    }

    public void OnDiamondsChange(int diamonds)
    {
        // Forwards diamond balance changes to the wardrobe UI.
        wardrobeComponent.OnDiamondsChange(diamonds);
    }

    public void WardrobeOpen()
    {
        // Only the first actor wardrobe in the book is opened.
        var wardrobe = FlowManager.Instance.readedBook.WardrobeElements.FirstOrDefault();
        var actor = FlowManager.Instance.readedBook.Actors.Where(x => x.TechnicalName == wardrobe.TechnicalID).FirstOrDefault();
        // Resetting AfterHideAction drops earlier subscribers, so only the wardrobe initialisation
        // runs after the hide.
        FlowManager.Instance.AfterHideAction = null;
        FlowManager.Instance.AfterHideAction += () =>
        {
            wardrobeComponent.Init(actor, wardrobe, FlowManager.Instance.EnableBurstParticles, FlowManager.Instance.EnablePremiumParticles);
        };
        // VariablePresenter also subscribes to this action and removes its widgets.
        FlowManager.Instance.ShowWardrobeAction();
    }

    void BackToMenu()
    {
        wardrobeComponent.Hide();
    }
}
