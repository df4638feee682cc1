/*
 * Holds an actor customization's name and three layer image names, and copies them into a new
 * instance through ICloneable.
 */
using System;

[Serializable]
public class ActorCustomization : ICloneable
{
    public string TechnicalName;
    public string imageNameForLayer1;
    public string imageNameForLayer2;
    public string imageNameForLayer3;
    /// <summary>
    /// Strings are immutable, so the copy shares nothing that can change.
    /// </summary>
    public object Clone()
    {
        return new ActorCustomization
        {
            TechnicalName = this.TechnicalName,
            imageNameForLayer1 = this.imageNameForLayer1,
            imageNameForLayer2 = this.imageNameForLayer2,
            imageNameForLayer3 = this.imageNameForLayer3,
        };
    }
}
