// Stand-in for the Scroll Snaps UI package (DirectionalScrollSnap) and the ScrollRectEx scroll view, written for this project; not their code. Values are held; nothing scrolls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.ScrollSnaps
{
    public class DirectionalScrollSnap : UIBehaviour
    {
        public RectTransform content;
        public RectTransform startItem;
    }
}

namespace UnityEngine.UI
{
    public class ScrollRectEx : ScrollRect { }
}
