// Stand-in for the Tweener tween helper (Tweener), written for this project; not its code.
using System;
using UnityEngine;

namespace Tweener
{
    public delegate float EasingFunction(float t);

    public static class Tween
    {
        // Eased point between from and to; t is clamped to 0..1, no easing is linear.
        public static Vector3 Lerp(Vector3 from, Vector3 to, float t, EasingFunction easing = null)
        {
            t = Math.Clamp(t, 0f, 1f);
            var k = easing == null ? t : easing(t);
            return new Vector3(from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k, from.z + (to.z - from.z) * k);
        }
    }

    public static class Easing
    {
        const float S = 1.70158f;

        public static readonly EasingFunction QuadIn = t => t * t;
        public static readonly EasingFunction QuadOut = t => t * (2f - t);
        public static readonly EasingFunction QuadInOut = t => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
        public static readonly EasingFunction CubicIn = t => t * t * t;
        public static readonly EasingFunction CubicOut = t => (t - 1f) * (t - 1f) * (t - 1f) + 1f;
        public static readonly EasingFunction QuintIn = t => t * t * t * t * t;
        public static readonly EasingFunction QuintOut = t => MathF.Pow(t - 1f, 5f) + 1f;
        public static readonly EasingFunction SineIn = t => 1f - MathF.Cos(t * MathF.PI / 2f);
        public static readonly EasingFunction BackIn = t => t * t * ((S + 1f) * t - S);
        public static readonly EasingFunction BackOut = t => (t - 1f) * (t - 1f) * ((S + 1f) * (t - 1f) + S) + 1f;
    }
}
