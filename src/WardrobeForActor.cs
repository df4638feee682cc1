/*
 * Serializable wardrobe for one actor, split into three layers of WardrobeItem lists that are
 * identified by TechnicalID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class WardrobeForActor : ICloneable
{
    public string TechnicalID;
    public List<WardrobeItem> Layer1Elements = new List<WardrobeItem>();
    public List<WardrobeItem> Layer2Elements = new List<WardrobeItem>();
    public List<WardrobeItem> Layer3Elements = new List<WardrobeItem>();

    /// <summary>
    /// Makes a deep copy: each layer gets a new list holding clones of the items, so editing the
    /// copy leaves the original untouched.
    /// </summary>
    public object Clone()
    {
        return new WardrobeForActor()
        {
            TechnicalID = this.TechnicalID,
            Layer1Elements = Layer1Elements.Select(item => (WardrobeItem)item.Clone()).ToList(),
            Layer2Elements = Layer2Elements.Select(item => (WardrobeItem)item.Clone()).ToList(),
            Layer3Elements = Layer3Elements.Select(item => (WardrobeItem)item.Clone()).ToList()
        };
    }
}
