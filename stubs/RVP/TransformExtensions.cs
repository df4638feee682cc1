// Stand-in for the RVP package's Transform extension (RVP), written for this project; not its code.
using UnityEngine;

namespace RVP
{
    public static class TransformExtensions
    {
        public static RectTransform AsRectTransform(this Transform t) => t as RectTransform;
    }
}
