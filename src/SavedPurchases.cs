/*
 * A purchase record keyed by book, chapter, conversation and dialogue, holding the name of the
 * bought item.
 */
using System;

using UnityEngine;

[Serializable]
public class SavedPurchases
{
    public string BookID;
    public int ChapterNumber;
    public int ConversationID;
    public int DialogueID;
    public string ItemName;


    public SavedPurchases()
    {
    }
}
