/*
 * Asset describing one book chapter: its dialogue database, a starting conversation picked from
 * that database, a link to a previous book, and version strings that default to "1.0".
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

[System.Serializable]
public class BookComponent : ScriptableObject
{
	public string BookName;
	public string ChapterName;
	[TextArea(3, 10)]
	public string Description;
	public int ChapterNumber;
	public string PreviousBookID;
	public DialogueDatabase BookDatabase;
	[ConversationPopup(true)]
	public string BookStartStep;
	public string AssetsVersion = "1.0";
	public string BookVersion = "1.0";
}
