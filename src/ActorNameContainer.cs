/*
 * Pairs a technical ID with a current name and copies both into a new instance through ICloneable.
 */
using System;

[Serializable]
public class ActorNameContainer : ICloneable
{
    public string TechnicalID;
    public string CurrentName;
    public object Clone()
    {
        return new ActorNameContainer
        {
            TechnicalID = this.TechnicalID,
            CurrentName = this.CurrentName,
        };
    }
}
