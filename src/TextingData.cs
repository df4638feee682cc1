/*
 * Serializable fields for one texting message and its display flags.
 */
using UnityEngine;

[System.Serializable]
public class TextingData
{    
    public string actorName;
    public string message;
    public bool isOld;
    public bool isPlayer;
    public string color;
}
