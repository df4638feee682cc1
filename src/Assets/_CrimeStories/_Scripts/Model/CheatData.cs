/*
 * A ScriptableObject asset holding a list of scene bundle entries.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    public class CheatData : ScriptableObject
    {
        public List<Bundle> Scenes = new List<Bundle>();

    }
}
