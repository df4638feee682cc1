/*
 * Wraps a scene prefab's main sprite, extra sprite renderers and glowing items so callers can size
 * it, swap materials and toggle glow.
 */
using UnityEngine;

namespace Assets._CrimeStories._Scripts.AssetBundles
{
    public class SceneBundle : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer main;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private SpriteRenderer[] spriteRenderers;
        [SerializeField] private GlowItemComponent[] items;
        
        public SpriteRenderer Main
        {
            get => main;
            set => main = value;
        }

        public RectTransform RectTransform
        {
            get => rectTransform;
            set => rectTransform = value;
        }

        public SpriteRenderer[] SpriteRenderers
        {
            get => spriteRenderers;
            set => spriteRenderers = value;
        }

        public GlowItemComponent[] Items
        {
            get => items;
            set => items = value;
        }
        
        /// <summary>
        /// Making it the first sibling draws it behind its UI siblings; it is then centred on its
        /// parent and hidden until shown.
        /// </summary>
        private void Awake()
        {
            if(!rectTransform)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            rectTransform.SetAsFirstSibling();
            rectTransform.localPosition = Vector3.zero;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Width over height of the main sprite's rect, e.g. 1920 by 1080 gives about 1.78.
        /// </summary>
        public float Ratio => Main.sprite.rect.width / Main.sprite.rect.height;
        public Rect MainSpriteRect => Main.sprite.rect;

        public void SetScale(float scale)
        {
            // Turns a target height into a uniform scale factor: a rect 540 high with scale 1080
            // gives a localScale of 2.
            scale /= RectTransform.rect.height;
            transform.localScale = new Vector2(scale, scale);
        }

        public void SetMaterialForSprites(Material mat)
        {
            foreach (var spr in spriteRenderers)
            {
                spr.material = mat;
            }
        }

        /// <summary>
        /// A null items array means there are no glowing items, so both glow calls then do nothing.
        /// </summary>
        public void GlowAllItems()
        {
            if (items != null)
                foreach(var glow in items)
                {
                    glow.StartGlow();
                }
        }

        public void TurnOffGlowItems()
        {
            if (items != null)
                foreach(var glow in items)
                    glow.StopGlow();
        }
    }
}
