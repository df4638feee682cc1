/*
 * Component that holds a sprite atlas reference assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Assets._CrimeStories._Scripts.AssetBundles
{
    public class LocalAsset : MonoBehaviour
    {
        public SpriteAtlas atlas;
    }
}
