/*
 * A snapshot of a player's place in one chapter of a book: IDs, current step and dialogue, scene,
 * audio, texting and wardrobe state, actor customizations and collected items. PlayerData keeps
 * one per started chapter in its Books list, and reads BookID, ChapterNumber, ChapterID and
 * BookWasFinished from it. Each new instance starts with empty lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.Model;

[Serializable]
public class ReadedBook
{
    public string BookID;
    public string ChapterID;
    public int ChapterNumber;
    public string StartStep;
    public string ActualStep;
    public int ActualDialogID;

    public string VariablesForLua;
    
    public List<ActorCustomization> Actors = new List<ActorCustomization>();
    public List<int> actorsFlip = new List<int>();

    public bool BookWasFinished;
    
    public List<TextingData> oldTextsInTexting = new List<TextingData>();
    
    public string NextStepName;
    public string ActualScene;
    public string ActualSceneColor;
    public int ActualScenePosition;
    
    public int SpeakerDeviation;
    
    public string ActualAudio;
    public string ActualSoundEffect;
    public bool LoopAudio;
    public bool LoopSoundEffect;
    public bool blur;
    
    public string conversationTextingTitle;
    public int whoSeeScreenInTexting;
    public bool WardrobeEnabled;
    public List<WardrobeForActor> WardrobeElements = new List<WardrobeForActor>();
    
    public List<ActorNameContainer> ActorsNames = new List<ActorNameContainer>();

    public List<string> CollectedItems = new List<string>();

    public ReadedBook()
    {
        BookWasFinished = false;
    }

    /// <summary>
    /// Copies the book ID, chapter ID and chapter number. BookWasFinished starts false through the
    /// parameterless constructor.
    /// </summary>
    public ReadedBook(BookConfig book, ChapterConfig chapter) : this()
    {
        BookID = book.ID;
        ChapterID = chapter.ID;
        ChapterNumber = chapter.ChapterNumber;
    }

    /// <summary>
    /// Builds on the constructor above and adds the starting and current step names.
    /// </summary>
    public ReadedBook(BookConfig book, ChapterConfig chapter, string actualStep, string startStep) : this(book, chapter)
    {
        ActualStep = actualStep;
        StartStep = startStep;
    }
}
