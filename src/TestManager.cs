/*
 * Steps through a Dialogue System conversation with the keyboard and shows the current speaker,
 * line and choices in three UI Text fields. Start sets up the Lua variables and takes the first
 * entry of the named conversation. Update follows an outgoing link on Space or on keys 1 to 4, and
 * DialogEntry then runs the entry's Lua script and rebuilds the text. Actor names and lines go
 * through FlowManager.Instance, so that singleton and its current book must exist.
 */
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TestManager : MonoBehaviour
{
    public DialogueDatabase initialDatabase;
    [ConversationPopup(true)]
    public string conversation;
    public Text actor;
    public Text dialog;
    public Text menu;
    Conversation actualConversation;
    DialogueEntry currentDialogue;
    List<DialogueDatabase> loadedDatabases;

    void Start()
    {
        loadedDatabases = new List<DialogueDatabase>();
        DialogueLua.InitializeChatMapperVariables();
        // The list is still empty at this call; the initial database is added to it just after.
        DialogueLua.AddChatMapperVariables(initialDatabase, loadedDatabases);
        loadedDatabases.Add(initialDatabase);
        actualConversation = initialDatabase.GetConversation(conversation);
        // If there is no such conversation or it has no entries, currentDialogue stays null and
        // Update does nothing.
        if (actualConversation != null && actualConversation.dialogueEntries.Count > 0)
        {
            currentDialogue = actualConversation.dialogueEntries[0];
        }
        actor.text = string.Empty;
        menu.text = string.Empty;
        dialog.text = "Start the game";
    }

    /// <summary>
    /// This runs before UpdateUI in DialogEntry, so whatever the script changes is in place when
    /// the text is built.
    /// </summary>
    void ExecuteLuaScripts()
    {
        if (!string.IsNullOrEmpty(currentDialogue.userScript))
        {
            Lua.Run(currentDialogue.userScript);
        }
    }

    void UpdateUI()
    {
        if (currentDialogue != null)
        {
            // The database actor gives a default name. A book actor whose TechnicalID equals the
            // actor's TechnicalName replaces it with its CurrentName.
            var actorDes = initialDatabase.actors.Where(x => x.id == currentDialogue.ActorID).FirstOrDefault();
            if (actorDes != null)
            {
                string actorName = actorDes.Name;
                var bookActor = FlowManager.Instance.readedBook.ActorsNames.Where(x => x.TechnicalID == actorDes.TechnicalName).FirstOrDefault();
                if (bookActor != null)
                {
                    actorName = bookActor.CurrentName;
                }
                actor.text = FlowManager.Instance.ReplaceVariablesInText(actorName);
            }

            // Entries without dialogue text show their menu text instead.
            if (string.IsNullOrEmpty(currentDialogue.DialogueText))
            {
                dialog.text = FlowManager.Instance.ReplaceVariablesInText(currentDialogue.MenuText);
            }
            else
            {
                dialog.text = FlowManager.Instance.ReplaceVariablesInText(currentDialogue.DialogueText);
            }
            menu.text = string.Empty;
            // Choices are listed only when there is more than one link, numbered from 1 to match
            // the number keys. For three links the text reads 1), 2), 3), each followed by the
            // destination entry's menu text on its own line.
            if (currentDialogue.outgoingLinks.Count > 1)
            {
                int i = 0;
                foreach (var link in currentDialogue.outgoingLinks)
                {
                    i++;
                    menu.text += FlowManager.Instance.ReplaceVariablesInText($"{i.ToString()}) {initialDatabase.conversations.Where(x => x.id == link.destinationConversationID).FirstOrDefault().dialogueEntries.Where(x => x.id == link.destinationDialogueID).FirstOrDefault().MenuText} \n");
                }
            }
        }
    }

    private void Update()
    {
        if (currentDialogue == null) return;

        // Group entries advance along their first link every frame, with no key press.
        if (Input.GetKeyDown(KeyCode.Space) || currentDialogue.isGroup)
        {
            if (currentDialogue.outgoingLinks.Count > 0)
            {
                actualConversation = initialDatabase.conversations.Where(x => x.id == currentDialogue.outgoingLinks[0].destinationConversationID).FirstOrDefault();
                currentDialogue = actualConversation.dialogueEntries.Where(x => x.id == currentDialogue.outgoingLinks[0].destinationDialogueID).FirstOrDefault();
                DialogEntry();
            }
        }

        // These checks read the entry reached above, so a step made by Space or by a group entry
        // in this frame can be followed by a numbered step. Key N follows link N-1.
        if (Input.GetKeyDown(KeyCode.Alpha1) && currentDialogue.outgoingLinks.Count > 0)
        {
            actualConversation = initialDatabase.conversations.Where(x => x.id == currentDialogue.outgoingLinks[0].destinationConversationID).FirstOrDefault();
            currentDialogue = actualConversation.dialogueEntries.Where(x => x.id == currentDialogue.outgoingLinks[0].destinationDialogueID).FirstOrDefault();
            DialogEntry();
        }
        if (Input.GetKeyDown(KeyCode.Alpha2) && currentDialogue.outgoingLinks.Count > 1)
        {
            actualConversation = initialDatabase.conversations.Where(x => x.id == currentDialogue.outgoingLinks[1].destinationConversationID).FirstOrDefault();
            currentDialogue = actualConversation.dialogueEntries.Where(x => x.id == currentDialogue.outgoingLinks[1].destinationDialogueID).FirstOrDefault();
            DialogEntry();
        }
        if (Input.GetKeyDown(KeyCode.Alpha3) && currentDialogue.outgoingLinks.Count > 2)
        {
            actualConversation = initialDatabase.conversations.Where(x => x.id == currentDialogue.outgoingLinks[2].destinationConversationID).FirstOrDefault();
            currentDialogue = actualConversation.dialogueEntries.Where(x => x.id == currentDialogue.outgoingLinks[2].destinationDialogueID).FirstOrDefault();
            DialogEntry();
        }
        if (Input.GetKeyDown(KeyCode.Alpha4) && currentDialogue.outgoingLinks.Count > 3)
        {
            actualConversation = initialDatabase.conversations.Where(x => x.id == currentDialogue.outgoingLinks[3].destinationConversationID).FirstOrDefault();
            currentDialogue = actualConversation.dialogueEntries.Where(x => x.id == currentDialogue.outgoingLinks[3].destinationDialogueID).FirstOrDefault();
            DialogEntry();
        }
    }

    void DialogEntry()
    {
        ExecuteLuaScripts();
        UpdateUI();
    }
}
