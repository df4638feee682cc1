/*
 * Shows dialogue fragments that FlowManager supplies, and applies the per-fragment actions they
 * carry. Once InitGameBehaviour.AllManagersInitialized emits true, handlers are registered with
 * FlowManager for ArticyFunction values; each one reads FlowManager.Instance.currentDialogue.Value
 * and then shows a fragment, updates Lua variables or book state, or advances the flow.
 * ShowDialogueFragment chooses which character view speaks, using the actor type and the persisted
 * flip list, and swaps two pairs of views between the UP and DOWN parents whenever the speaker
 * changes. Advancing goes through NextButtonClick and NextCoroutine, which call
 * FlowManager.NextDialogue. oldActor, actorsHumor, wasSecond and isInOneOptionDialogue carry state
 * between fragments, and the menu and wardrobe handlers reset it.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using TMPro;
using UniRx;

public class DialoguePresenter : MonoBehaviour
{
#pragma warning disable
    
    /// <summary>
    /// Passed to every view's Init. DisableAllViews hides it, and ActivateNextButton shows it again
    /// after a scene-only fragment.
    /// </summary>
    public GameObject NextButton;
    /// <summary>
    /// npc/npc2 and player/player2 form two pairs. Whichever pair is parented under UP is the
    /// current target, held in trueNPC and truePlayer.
    /// </summary>
    public DialogueCharacterComponent npc;
    public DialogueCharacterComponent npc2;
    public DialogueCharacterComponent player;
    public DialogueCharacterComponent player2;
    public DialogueCharacterComponent narrator;
    public MenuComponent menuComponent;

    /// <summary>
    /// Parents used to swap the pairs. The pair under UP receives the next fragment, and the other
    /// pair is moved under DOWN.
    /// </summary>
    public Transform UP;
    public Transform DOWN;

    /// <summary>
    /// Used only by RewardedChoice to show the reward label and image.
    /// </summary>
    public ApprovedAnimationComponent approved;

    /// <summary>
    /// Shown when a fragment has at most one outgoing link, and for scene-only fragments. Hidden
    /// again when advancing.
    /// </summary>
    public GameObject TapTutorial;

    /// <summary>
    /// Its text is set from the fragment text in ShowSceneWithItems. Every advance and every
    /// RemoveOldActor call hides it.
    /// </summary>
    public TextMeshProUGUI SelectItemsInstruction;
    
#pragma warning restore

    /// <summary>
    /// Subscriptions made in Bind. Unbind disposes and clears them.
    /// </summary>
    private readonly List<IDisposable> binds = new List<IDisposable>();

    /// <summary>
    /// Records which pair is current. It toggles on every speaker change, and false means the first
    /// pair is current.
    /// </summary>
    private bool wasSecond = false;
    /// <summary>
    /// Set only by ShowDialogWithOneOption. While it is true, NextCoroutine does not advance, so
    /// the menu option has to move the flow on. DisableAllViews clears it.
    /// </summary>
    private bool isInOneOptionDialogue = false;

    private string bookId = "Ch1";

    /// <summary>
    /// Last actor whose fragment was shown. Null makes the next fragment count as a speaker change.
    /// </summary>
    private Actor oldActor;
    /// <summary>
    /// Last humor shown for each actor, keyed by the Actor object from actualDatabase. Lets
    /// fragments with Humor.None keep the previous expression.
    /// </summary>
    private Dictionary<Actor, Humor> actorsHumor = new Dictionary<Actor, Humor>();

    private DialogueCharacterComponent truePlayer;
    private DialogueCharacterComponent trueNPC;

    /// <summary>
    /// The first pair is the starting target. wasSecond is false, so the first fragment (oldActor
    /// null) switches to player2/npc2 under UP.
    /// </summary>
    protected void Awake()
    {
        this.truePlayer = this.player;
        this.trueNPC = this.npc;
        this.Bind();
    }

    protected virtual void OnDestroy()
    {
        this.Unbind();
    }

    private void Bind()
    {
        // Registration waits for a true value because the handlers depend on FlowManager.Instance.
        this.binds.Add(InitGameBehaviour.AllManagersInitialized
           .Where(a => a)
           .Subscribe(_ =>
           {
               this.RegisterFunctions();
           }));
    }


    private void Unbind()
    {
        // Disposes in reverse order and empties the list, so calling this a second time does
        // nothing. The two FlowManager events joined in RegisterFunctions are left too, so a
        // FlowManager that outlives this presenter does not call into it through them.
        for (var i = this.binds.Count - 1; i >= 0; i--)
        {
            this.binds[i].Dispose();
            this.binds.RemoveAt(i);
        }
        if (FlowManager.Instance != null)
        {
            FlowManager.Instance.BackToShopAction -= this.BackToMenu;
            FlowManager.Instance.ShowWardrobeAction -= this.HideForWardrobe;
        }
    }

    /// <summary>
    /// Several ArticyFunction values share a handler. The ShowDialog variants go to ShowDialog, and
    /// many removal and no-fragment variants go to RemoveOldActor.
    /// </summary>
    private void RegisterFunctions()
    {
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialog, this.ShowDialog);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialog2, this.ShowDialog);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogWithoutMenu, this.ShowDialogWithOneOption);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogTimerEvent, this.ShowDialogTimeEvent);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowOnlyScene, this.ShowOnlyScene);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowSceneWithItems, this.ShowSceneWithItems);
        FlowManager.Instance.RegisterAction(ArticyFunction.SetBoolVariable, this.SetBoolVariable);
        FlowManager.Instance.RegisterAction(ArticyFunction.PaidOption, this.PaidOption);
        FlowManager.Instance.RegisterAction(ArticyFunction.RewardedChoice, this.RewardedChoice);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialog3, this.ShowDialog);
        FlowManager.Instance.RegisterAction(ArticyFunction.Skip, this.Skip);
        FlowManager.Instance.RegisterAction(ArticyFunction.EnableWardrobe, this.EnableWardrobe);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogWithShake, this.ShowDialog);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogWithShakeAndTimeEvent, this.ShowDialog);
        // Clearing oldActor here makes the next shown fragment count as a speaker change, which
        // triggers the pair swap.
        FlowManager.Instance.RegisterAction(ArticyFunction.RemoveCharacter, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.RemoveCharacterAfterThis, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.RemoveCharacterAndEnableWardrobe, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogRemoveEmotionsShakeNoShake, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogRemoveEmotionsNoShake, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogRemoveEmotionsShake, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogDontShowFragmentSceneInTheLeft, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogDontShowFragmentSceneInTheRight, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogInTheBottomDontShowFragment, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogInTheBottomShakeOnFinishDontShowFragment, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.RemoveHumorsOnChangeScene, this.RemoveHumorsOnChangeScene);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogAndRemoveAll, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogFirstPersonByDefaultNoFragment, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowDialogNoFragmentAnimations, this.RemoveOldActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ShowMenu, this.BackToMenu);
        FlowManager.Instance.RegisterAction(ArticyFunction.FlipCharacter, this.FlipCharacter);
        FlowManager.Instance.RegisterAction(ArticyFunction.ChangeActorName, this.ChangeActorName);
        
        // These event subscriptions are removed in Unbind.
        FlowManager.Instance.BackToShopAction += this.BackToMenu;
        FlowManager.Instance.ShowWardrobeAction += this.HideForWardrobe;
    }

    /// <summary>
    /// Looks up the current fragment's actor by ActorID. It then stores MenuText as that actor's
    /// current name in readedBook.ActorsNames, keyed by TechnicalName, updating the existing entry
    /// or adding a new one, and finally advances.
    /// </summary>
    private void ChangeActorName()
    {
        var actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == FlowManager.Instance.currentDialogue.Value.ActorID).FirstOrDefault();
        var actorNameContainer = FlowManager.Instance.readedBook.ActorsNames.Where(x => x.TechnicalID == actor.TechnicalName).FirstOrDefault();
        if (actorNameContainer != null)
        {
            actorNameContainer.CurrentName = FlowManager.Instance.currentDialogue.Value.MenuText;
        }
        else
        {
            FlowManager.Instance.readedBook.ActorsNames.Add(new ActorNameContainer()
            {
                TechnicalID = actor.TechnicalName,
                CurrentName = FlowManager.Instance.currentDialogue.Value.MenuText
            });
        }

        this.Skip();
    }
    
    /// <summary>
    /// Same reset as BackToMenu, but it leaves isInBackToShop and AfterHideAction unchanged.
    /// </summary>
    private void HideForWardrobe()
    {
        this.DisableAllViews();
        this.StopAllCoroutines();
        this.oldActor = null;
        this.actorsHumor.Clear();
        this.menuComponent.DisableAndRemove();
    }

    private void BackToMenu()
    {
        // While this is true, NextButtonClick only hides the button and does not advance.
        FlowManager.Instance.isInBackToShop = true;
        this.DisableAllViews();
        this.StopAllCoroutines();
        this.oldActor = null;
        this.actorsHumor.Clear();
        this.menuComponent.DisableAndRemove();
        // Drops pending callbacks, such as the ActivateNextButton added by ShowOnlyScene.
        FlowManager.Instance.AfterHideAction = null;
    }

    /// <summary>
    /// With the humor memory empty, a later Humor.None fragment gets default(Humor) rather than the
    /// actor's last humor.
    /// </summary>
    private void RemoveHumorsOnChangeScene()
    {
        this.RemoveOldActor();
        this.actorsHumor.Clear();
    }
    
    private void RemoveOldActor()
    {
        this.SelectItemsInstruction.gameObject.SetActive(false);
        this.oldActor = null;
    }

    /// <summary>
    /// Stores the fragment's EnableWardrobe flag in the book, sets the wardrobe button to match,
    /// then advances.
    /// </summary>
    public void EnableWardrobe()
    {
        ReadedBook readedBook = FlowManager.Instance.readedBook;
        readedBook.WardrobeEnabled = FlowManager.Instance.currentDialogue.Value.EnableWardrobe;
        FlowManager.Instance.WardrobeButtonEnable(FlowManager.Instance.currentDialogue.Value.EnableWardrobe);
        this.Skip();
    }

    public void Skip()
    {
        this.NextButtonClick();
    }

    /// <summary>
    /// Keeps readedBook.actorsFlip as a set of actor ids. The Exists check prevents duplicates, so
    /// a single Remove clears an id. ShowDialogueFragment reads this list to choose the view side.
    /// </summary>
    public void FlipCharacter()
    {
        var actorId = FlowManager.Instance.currentDialogue.Value.ActorID;
        var readedBook = FlowManager.Instance.readedBook;
        if (readedBook.actorsFlip == null)
        {
            readedBook.actorsFlip = new List<int>();
        }

        if (FlowManager.Instance.currentDialogue.Value.FlipCharacter)
        {
            if (!readedBook.actorsFlip.Exists(x => x == actorId))
            {
               readedBook.actorsFlip.Add(actorId);
            }
        }
        else
        {
            if (readedBook.actorsFlip.Exists(x => x == actorId))
            {
               readedBook.actorsFlip.Remove(actorId);
            }
        }

        this.Skip();
    }

    /// <summary>
    /// Adds RewardValue to the Lua variable. The approval animation plays only while
    /// showApprovedIcon is still false, and this method then sets it to true.
    /// </summary>
    private void RewardedChoice()
    {
        DialogueEntry currentDialogue = FlowManager.Instance.currentDialogue.Value;

        string variableName = currentDialogue.VariableName;
        int rewardToAdd = currentDialogue.RewardValue;
        int oldValue = DialogueLua.GetVariable(variableName).asInt;

        if (currentDialogue.ShowApproveAnimation &&  !FlowManager.Instance.showApprovedIcon)
        {
            FlowManager.Instance.showApprovedIcon = currentDialogue.ShowApproveAnimation;
            if (string.IsNullOrEmpty(currentDialogue.DialogueText))
            {
                // The label comes from the number. A reward of 5 gives "+ 5", and -3 gives "-3",
                // because int.ToString keeps the sign without a space.
                approved.Show(rewardToAdd > 0, rewardToAdd > 0 ? "+ " + rewardToAdd.ToString() : rewardToAdd.ToString(), currentDialogue.Image);
            }
            else
            {
                approved.Show(rewardToAdd > 0, rewardToAdd > 0 ? "+ " + currentDialogue.DialogueText : "- " + currentDialogue.DialogueText, currentDialogue.Image);
            }
        }
        

        // The variable is updated whether or not the animation is shown.
        DialogueLua.SetVariable(variableName, oldValue + rewardToAdd);
        Debug.Log(string.Format("Updated variable: {0}, old value: {1}, new value: {2}", variableName, oldValue, oldValue + rewardToAdd));

        this.DisableAllViews();
        // Calls NextCoroutine directly, so isInBackToShop is not checked. DisableAllViews has just
        // cleared isInOneOptionDialogue, so the link checks in NextCoroutine run.
        this.StartCoroutine(NextCoroutine());
    }
    
    /// <summary>
    /// A variable whose name contains "Diamonds" is charged once per fragment id. The cost is
    /// mapped through GetTierValue, and the purchase is saved so a replay is free. Any other
    /// variable has Cost subtracted every time.
    /// </summary>
    private void PaidOption()
    {
        DialogueEntry currentDialogue = FlowManager.Instance.currentDialogue.Value;

        string VariableName = currentDialogue.VariableName;
        int priceToPurchase = currentDialogue.Cost;
        bool isDiamonds = VariableName.Contains("Diamonds");

        if (isDiamonds)
        {
            if (!FlowManager.Instance.CheckPurchaseWasBought(currentDialogue.id))
            {
                priceToPurchase = ModelManager.Instance.DeltaParameters.GetTierValue(currentDialogue.Cost);
                ModelManager.Instance.SpendDiamond(priceToPurchase);

                // Copies the model's diamond total into Lua after spending, rather than
                // subtracting inside Lua.
                DialogueLua.SetVariable(VariableName, ModelManager.Instance.Model.Diamonds);
                FlowManager.Instance.SavePurchase(currentDialogue.id, string.Empty);
            }
        }
        else
        {
            int oldValue = DialogueLua.GetVariable(VariableName).asInt;
            DialogueLua.SetVariable(VariableName, oldValue - priceToPurchase);
            Debug.Log(string.Format("Updated variable: {0}, old value: {1}, new value: {2}", VariableName, oldValue, oldValue - priceToPurchase));
        }

        this.DisableAllViews();
        this.Skip();
    }

    private void SetBoolVariable()
    {
        DialogueEntry currentDialogue = FlowManager.Instance.currentDialogue.Value;

        DialogueLua.SetVariable(currentDialogue.VariableName, currentDialogue.VariableBoolValue);
        this.DisableAllViews();
        // Advances at once with no one-frame wait, unlike the NextCoroutine path.
        FlowManager.Instance.NextDialogue(null);
    }

    /// <summary>
    /// Shows no fragment. ActivateNextButton is added to AfterHideAction, so the next button
    /// appears when FlowManager invokes that action.
    /// </summary>
    public void ShowOnlyScene()
    {
        this.DisableAllViews();
        FlowManager.Instance.AfterHideAction += this.ActivateNextButton;
        this.oldActor = null;
        this.TapTutorial.SetActive(true);
        this.StartCoroutine(this.LateRunHideAnimation());
    }

    public void ShowSceneWithItems()
    {
        this.SelectItemsInstruction.text = FlowManager.Instance.currentDialogue.Value.DialogueText;
        this.DisableAllViews();
        this.oldActor = null;
        this.SelectItemsInstruction.gameObject.SetActive(true);
        this.StartCoroutine(this.LateRunHideAnimation());
    }
    
    /// <summary>
    /// Waits one frame before asking FlowManager to run its hide animation.
    /// </summary>
    private IEnumerator LateRunHideAnimation()
    {
        yield return null;
        FlowManager.Instance.RunHideAnimation();
    }

    /// <summary>
    /// Does nothing in texting mode. Option buttons are built only when there are two or more
    /// links; otherwise the wardrobe button is enabled.
    /// </summary>
    public void ShowDialog()
    {
        this.isInOneOptionDialogue = false;
        if (!FlowManager.Instance.isInTextingMode)
        {
            var currentDialogue = FlowManager.Instance.currentDialogue.Value;
            if (currentDialogue.outgoingLinks.Count > 1)
            {
                this.menuComponent.CreateOptionButtons(currentDialogue);
            }
            else
            {
                FlowManager.Instance.WardrobeButtonEnable(true);
            }
            this.ShowDialogueFragment(currentDialogue);
        }
    }

    public void ShowDialogWithOneOption()
    {
        if (!FlowManager.Instance.isInTextingMode)
        {
            var currentDialogue = FlowManager.Instance.currentDialogue.Value;
            this.isInOneOptionDialogue = true;
            // The extra false argument is passed to the menu for one-option fragments. The flag
            // set just before it stops NextCoroutine from advancing by itself.
            this.menuComponent.CreateOptionButtons(currentDialogue, false);
            this.ShowDialogueFragment(currentDialogue);
        }
    }
    
    /// <summary>
    /// Unlike ShowDialog, this does not check texting mode, and it shows the fragment before
    /// building the timed option buttons.
    /// </summary>
    public void ShowDialogTimeEvent()
    {
        this.isInOneOptionDialogue = false;
        var currentDialogue = FlowManager.Instance.currentDialogue.Value;
        this.ShowDialogueFragment(currentDialogue);
        if (currentDialogue.outgoingLinks.Count > 1)
        {
            this.menuComponent.CreateOptionButtonsWithTime(currentDialogue);
        }
    }
    
    private void DisableAllViews()
    {
        this.isInOneOptionDialogue = false;
        this.NextButton.SetActive(false);
        this.TapTutorial.SetActive(false);
        this.SelectItemsInstruction.gameObject.SetActive(false);
    }

    public void NextButtonClick()
    {
        if (!FlowManager.Instance.isInBackToShop)
        {
            this.StartCoroutine(this.NextCoroutine());
        }
        else
        {
            this.NextButton.SetActive(false);
        }
    }

    /// <summary>
    /// After a one-frame wait, it advances with no link when the fragment has exactly one outgoing
    /// link. When exactly one option button exists, it advances through that button's link instead.
    /// With no links, or several option buttons, it does nothing and waits for a menu choice.
    /// </summary>
    private IEnumerator NextCoroutine()
    {
        yield return null;
        this.TapTutorial.SetActive(false);
        this.SelectItemsInstruction.gameObject.SetActive(false);
        if (!this.isInOneOptionDialogue)
        {
            if (FlowManager.Instance.currentDialogue.Value.outgoingLinks.Count == 1)
            {
                this.DisableAllViews();
                FlowManager.Instance.NextDialogue(null);
            }
            else if (this.menuComponent.OptionsContainer.transform.childCount == 1)
            {
                // The link is read before the buttons are destroyed below.
                Link nextLink = this.menuComponent.OptionsContainer.transform.GetChild(0).gameObject.GetComponent<DialogueOptionsComponent>().OutgoingLink;
                this.DisableAllViews();
                // Clears the lone option button so it does not remain in the container for the
                // next fragment.
                foreach (Transform child in this.menuComponent.OptionsContainer.transform)
                {
                    GameObject.Destroy(child.gameObject);
                }
                FlowManager.Instance.NextDialogue(nextLink);
            }
        }
    }

    private void ActivateNextButton()
    {
        NextButton.SetActive(true);
    }

    /// <summary>
    /// Empty text and an actor id not found in actualDatabase both lead to Skip without updating
    /// oldActor.
    /// </summary>
    private void ShowDialogueFragment(DialogueEntry currentDialogue)
    {
        if (string.IsNullOrEmpty(currentDialogue.DialogueText))
        {
            this.Skip();
            return;
        }

        // FlowManager substitutes variables in the text before any view receives it.
        string clearText = FlowManager.Instance.ReplaceVariablesInText(currentDialogue.DialogueText);

        Actor actor = FlowManager.Instance.actualDatabase.actors.Where(x => x.id == currentDialogue.ActorID).FirstOrDefault();
        if (actor != null)
        {
            // Humor.None keeps the actor's stored humor. With nothing stored, TryGetValue writes
            // default(Humor).
            Humor humor = currentDialogue.Humor;
            Humor oldHumor = Humor.Joyful;

            if (humor == Humor.None)
            {
                this.actorsHumor.TryGetValue(actor, out humor);
            }

            // On a miss, TryGetValue also overwrites oldHumor with default(Humor). So oldHumor is
            // the previously stored humor or the default, and the Joyful initial value never
            // reaches Init.
            if (this.actorsHumor.TryGetValue(actor, out oldHumor))
            {
                this.actorsHumor.Remove(actor);
            }
            // Removing and then adding amounts to overwriting the stored humor with the new one.
            this.actorsHumor.Add(actor, humor);

            // Speakers are compared by TechnicalName, so two Actor objects with the same
            // TechnicalName count as the same speaker.
            bool sameCharacter = this.oldActor != null && this.oldActor.TechnicalName == actor.TechnicalName;
            bool isChangingCharacterTypeInNarrative = false;
            if (this.oldActor != null)
            {
                // && binds tighter than ||. This is true when either the previous or the current
                // speaker has type Other and a name other than "Narrator". Only the narrator view
                // receives it.
                isChangingCharacterTypeInNarrative = this.oldActor.Name != "Narrator" && this.oldActor.Type == ActorType.Other
                ||
                    actor.Name != "Narrator" && actor.Type == ActorType.Other;
            }

            // Each speaker change swaps which pair is under UP. For example, if A speaks, pair 2
            // goes UP. B then brings pair 1 up, and a second B fragment leaves the pairs
            // unchanged.
            if (!sameCharacter)
            {
                if (wasSecond)
                {
                    this.truePlayer = this.player;
                    this.trueNPC = this.npc;
                    this.wasSecond = false;
                    this.player.transform.SetParent(this.UP);
                    this.npc.transform.SetParent(this.UP);
                    this.player2.transform.SetParent(this.DOWN);
                    this.npc2.transform.SetParent(this.DOWN);
                } 
                else
                {
                    this.truePlayer = this.player2;
                    this.trueNPC = this.npc2;
                    this.wasSecond = true;
                    this.player2.transform.SetParent(this.UP);
                    this.npc2.transform.SetParent(this.UP);
                    this.player.transform.SetParent(this.DOWN);
                    this.npc.transform.SetParent(this.DOWN);
                }
            }
            ReadedBook readedBook = FlowManager.Instance.readedBook;

            if (readedBook.actorsFlip == null)
            {
                readedBook.actorsFlip = new List<int>();
            }

            bool actorFlip = readedBook.actorsFlip.Exists(x => x == actor.id);

            bool shakeAvatar = currentDialogue.ShakeAvatar;
            bool shakeCloud = currentDialogue.ShakeCloud;
            float time = currentDialogue.TimeInMS;
            bool shakeOnfinish = currentDialogue.ShakeOnFinish;

            // Without a flip, NPC actors go to truePlayer and PC actors go to trueNPC; a flip
            // reverses both. Type Other and any other type go to the narrator view.
            switch (actor.Type)
            {
                case ActorType.NPC:
                    if (actorFlip)
                    {
                        this.trueNPC.Init(actor, humor, oldHumor, clearText, sameCharacter, this.NextButton, shakeAvatar, shakeCloud, time, shakeOnfinish);
                    }
                    else
                    {
                        this.truePlayer.Init(actor, humor, oldHumor, clearText, sameCharacter, this.NextButton, shakeAvatar, shakeCloud, time, shakeOnfinish);
                    }

                    break;
                case ActorType.PC:
                    if (actorFlip)
                    {
                        this.truePlayer.Init(actor, humor, oldHumor, clearText, sameCharacter, this.NextButton, shakeAvatar, shakeCloud, time, shakeOnfinish);
                    }
                    else
                    {
                        this.trueNPC.Init(actor, humor, oldHumor, clearText, sameCharacter, this.NextButton, shakeAvatar, shakeCloud, time, shakeOnfinish);
                    }
                    break;
                case ActorType.Other:
                default:
                    this.narrator.Init(actor, humor, oldHumor, clearText, sameCharacter, this.NextButton, shakeAvatar, shakeCloud, time, shakeOnfinish, isChangingCharacterTypeInNarrative);
                    break;
            }

            // Signals a tap to continue when there is no choice to make.
            if (currentDialogue.outgoingLinks.Count <= 1)
            {
                this.TapTutorial.SetActive(true);
            }
        }
        // Is the actor NULL in this specific fragment
        else
        {
            Skip();
            return;
        }
        
        // Updated only after a fragment is actually shown, so skipped fragments leave the previous
        // speaker in place.
        this.oldActor = actor;
    }
}
