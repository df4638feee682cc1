// Stand-in for the Dialogue System's database types (PixelCrushers) with this project's Articy fields, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Conversation GetConversation(string title)
        {
            return conversations.Find(x => x.Title == title);
        }
    }

    [Serializable]
    public class Actor
    {
        public int id;
        public string Name;
        public ActorType Type;
        public string TechnicalName;
        public string BigImage;

        public string GetSpriteNameForBigImage()
        {
            return BigImage;
        }
    }

    [Serializable]
    public class Variable
    {
        public string Name;
        public FieldType Type;
        public string InitialValue;
    }

    public enum FieldType
    {
        Text,
        Number,
        Boolean
    }

    [Serializable]
    public class Conversation
    {
        public int id;
        public string Title;
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();
    }

    [Serializable]
    public class Link
    {
        public int destinationConversationID;
        public int destinationDialogueID;
    }

    [Serializable]
    public class DialogueEntry
    {
        public int id;
        public int ActorID;
        public bool isGroup;
        /// <summary>
        /// These are plain fields starting empty in this stub; in the Dialogue System, DialogueText
        /// and MenuText are properties read from and written to the entry's field list.
        /// </summary>
        public string DialogueText = "";
        public string MenuText = "";
        public string userScript;
        public List<Link> outgoingLinks = new List<Link>();

        public ArticyFunction FunctionID;
        public string ArticyId;
        public string NextStepName;
        public Humor Humor;
        public int TimeInMS;
        public float Time;
        public bool ShakeAvatar;
        public bool ShakeCloud;
        public bool ShakeOnFinish;
        public bool FlipCharacter;
        public bool EnableWardrobe;

        public string VariableName;
        public bool VariableBoolValue;
        public bool NotOnlyLetters;
        public int NeededValue;
        public string NeededString;
        public bool ShowWhenUnavailable;
        public int Cost;
        public int RewardValue;
        public bool ShowApproveAnimation;
        public bool ShowApproveParticle;
        public bool HideLastOptionForTime;
        public bool NeedConfirmation;

        public string Image;
        public string ImageSecond;
        public Directions StartPoint;
        public Directions SpeakerDeviation;
        public Directions To;
        public Directions Aligment;
        public bool BlendScenes;
        public bool BlurBackgroundToggle;
        public string SaturateColor;
        public int SaturateTimeInMS;
        public string Particle;
        public int ParticleXPosition;
        public int ParticleYPosition;
        public string Audio;
        public bool LoopAudio;
        public bool FadeAudio;
        public bool SoundEffect;
        public string BackColor;
        public bool ShowFlash;

        public string Layer_01;
        public string Layer_02;
        public string Layer_03;
        public int Layer;
        public int LayerSecond;
        public bool AddItemToWardrobe;

        public string GiftName;
        public int Diamonds;
        public int Tickets;
        public string Header;
        public string Description;
        public string ArticleText;
        public bool ToggleArticle;
    }
}
