/*
 * Base for UI elements that keep a stored order. Position is recorded and applied as the
 * transform's sibling index, so UpdatePosition can restore it after siblings move.
 */
using System;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Menu
{
    [RequireComponent(typeof(RectTransform))]
    abstract class BaseUI : MonoBehaviour
    {
        public int Position { get; private set; }

        public abstract void Clear();

        public void SetParent(Transform parent, int position, bool worldPositionStays = false)
        {
            // With worldPositionStays false by default, the local position, rotation and scale are
            // kept rather than the world ones.
            transform.SetParent(parent, worldPositionStays);
            SetPosition(position);
        }

        public void SetPosition(int position)
        {
            Position = position;
            transform.SetSiblingIndex(position);
        }

        public void UpdatePosition()
        {
            transform.SetSiblingIndex(Position);
        }
        public abstract void Show(Action onShow);

        public abstract void Hide(Action onHide);
    }


}
