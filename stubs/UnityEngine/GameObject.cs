// Stand-in for the Unity engine's GameObject, Transform and RectTransform (UnityEngine), written for this project; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool template, placeholder, self = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform here, where Unity gives plain objects a Transform.
            this.components.Add(new RectTransform { go = this });
            EngineLoop.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && !destroyed && (transform.p ? transform.p.go.activeInHierarchy : !template);
        public void SetActive(bool value) { if (self != value) { self = value; EngineLoop.Refresh(this); } }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return transform;
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var q in r.types)
                    if (components.All(c => !q.IsInstanceOfType(c))) AddComponent(q);
            var n = (Component)Activator.CreateInstance(t, true);
            n.go = this;
            components.Add(n);
            EngineLoop.Refresh(n);
            return n;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t)
        {
            var c = components.FirstOrDefault(t.IsInstanceOfType);
            // A placeholder adds the missing component and returns it, whereas Unity's
            // GetComponent returns null.
            return c is null && placeholder && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract ? AddComponent(t) : c;
        }
        IEnumerable<T> InChildren<T>() => activeInHierarchy ? components.OfType<T>().Concat(transform.kids.SelectMany(k => k.go.InChildren<T>())) : new T[0];
        /// <summary>
        /// A placeholder with no match falls back to GetComponent, which adds the component,
        /// whereas Unity returns null.
        /// </summary>
        public T GetComponentInChildren<T>() { var c = InChildren<T>().FirstOrDefault(); return c == null && placeholder ? GetComponent<T>() : c; }
        public T GetComponentInParent<T>() => components.OfType<T>().Concat(transform.p ? new[] { transform.p.go.GetComponentInParent<T>() } : new T[0]).FirstOrDefault(x => x != null);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform p;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// Only positions add up here; parent rotation and scale are ignored, though Unity applies
        /// them.
        /// </summary>
        public Vector3 position { get => p ? p.position + localPosition : localPosition; set => localPosition = p ? value - p.position : value; }
        public void Rotate(Vector3 axis, float angle) => localRotation = Quaternion.Euler(localRotation.eulerAngles + axis * angle);
        public void Rotate(Vector3 eulers) => Rotate(eulers, 1);

        public Transform parent { get => p; set => SetParent(value); }
        public int childCount => kids.Count;
        public Transform GetChild(int i) => kids[i];
        public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
        public void SetParent(Transform t) => SetParent(t, true);
        public void SetParent(Transform t, bool worldPositionStays)
        {
            var w = position;
            p?.kids.Remove(this);
            p = t;
            t?.kids.Add(this);
            if (worldPositionStays) position = w;
            EngineLoop.Refresh(go);
        }
        public void SetSiblingIndex(int i) { if (p) { p.kids.Remove(this); p.kids.Insert(Math.Clamp(i, 0, p.kids.Count), this); } }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// Assumes a centred pivot and no stretching anchors, whereas Unity derives rect from the
        /// pivot and anchors as well.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }
}
