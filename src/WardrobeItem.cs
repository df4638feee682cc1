/*
 * Serializable wardrobe entry with image name, cost and text. Clone copies all four fields into a
 * new instance.
 */
using System;

[Serializable]
public class WardrobeItem : ICloneable
{
    public string ImageName;
    public int Cost;
    public string Title;
    public string Description;

    public object Clone()
    {
        return new WardrobeItem()
        {
            ImageName = this.ImageName,
            Cost = this.Cost,
            Title = this.Title,
            Description = this.Description
        };
    }
}
