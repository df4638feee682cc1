// Stand-in for the Unity engine's player loop, coroutines and object life cycle (UnityEngine), written for this project; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // The host's handle on the engine: one Frame() per frame at a fixed simulated step.
    public static class EngineLoop
    {
        public static float DeltaTime = 1f / 30;
        public static bool QuitRequested;
        static bool quitSent;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<Object> doomed = new List<Object>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static List<Component> filling = new List<Component>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void PressKey(KeyCode key) => keys.Add(key);

        public static GameObject CreatePrefab(string name) => new GameObject(name) { template = true };

        // The scene's windows saved closed: a placeholder of such a type starts inactive, its parts already in place.
        public static Func<Type, bool> SavedClosed = type => false;

        public static void Frame()
        {
            // Time.time advances by the fixed DeltaTime on every frame, whatever the wall-clock
            // time, whereas Unity measures each frame.
            Time.frameCount++;
            Time.time += DeltaTime;
            foreach (var b in live.ToList())
                if (b.live && !b.started)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
            Each("Update");
            Resume(false);
            Each("LateUpdate");
            Resume(true);
            while (doomed.Count > 0)
            {
                var d = doomed.ToList();
                doomed.Clear();
                d.ForEach(Kill);
            }
            keys.Clear();
            if (QuitRequested && !quitSent)
            {
                quitSent = true;
                Each("OnApplicationQuit");
            }
        }

        // The app going to the background (true) or coming back (false).
        public static void Pause(bool paused) => Each("OnApplicationPause", paused);

        public static void Reset()
        {
            foreach (var g in objects.ToList()) Kill(g);
            objects.Clear(); live.Clear(); routines.Clear(); doomed.Clear(); keys.Clear(); filling.Clear();
            Time.time = 0; Time.frameCount = 0;
            QuitRequested = quitSent = false;
            Random.rng = new System.Random(0);
            PlayerPrefs.data = null;
            Input.touchCount = 0;
            RenderTexture.active = null;
        }

        static void Each(string message, params object[] args)
        {
            foreach (var b in live.ToList())
                if (b.live && b.started) Call(b, message, args);
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var c in routines.ToList())
                if (!c.done && c.Ready(endOfFrame)) c.Step();
        }

        // Calls a message method (any access, base classes included); exceptions are logged as Unity does.
        internal static object Call(object o, string name, params object[] args)
        {
            var t = o.GetType();
            if (!methods.TryGetValue((t, name), out var m))
            {
                for (var s = t; m == null && s != null; s = s.BaseType)
                    m = s.GetMethods(All).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                methods[(t, name)] = m;
            }
            try { return m?.Invoke(o, args); }
            catch (TargetInvocationException x) { Debug.LogException(x.InnerException); return null; }
        }

        internal static void Refresh(Object o)
        {
            if (o is GameObject g)
            {
                foreach (var c in g.components.ToList()) Refresh(c);
                foreach (var k in g.transform.kids.ToList()) Refresh(k.go);
                return;
            }
            if (!(o is MonoBehaviour b) || b.go is null) return;
            if (!b.destroyed && !b.awoken && b.go.activeInHierarchy)
            {
                b.awoken = true;
                FillParts(b);
                Call(b, "Awake");
            }
            var on = !b.destroyed && b.enabled && b.go.activeInHierarchy;
            if (on == b.live) return;
            b.live = on;
            if (on) live.Add(b);
            else
            {
                live.Remove(b);
                if (!b.go.activeInHierarchy) StopAll(b);
            }
            Call(b, on ? "OnEnable" : "OnDisable");
        }

        internal static void Kill(Object o)
        {
            if (!o) return;
            o.destroyed = true;
            if (o is GameObject g)
            {
                Refresh(g);
                foreach (var k in g.transform.kids.ToList()) Kill(k.go);
                foreach (var c in g.components.ToList()) Kill(c);
                objects.Remove(g);
                g.transform.p?.kids.Remove(g.transform);
            }
            else if (o is Component c && !(o is Transform))
            {
                Refresh(c);
                if (c is MonoBehaviour b)
                {
                    StopAll(b);
                    if (b.awoken) Call(b, "OnDestroy");
                }
                c.go.components.Remove(c);
            }
        }

        static void FillParts(Component c)
        {
            filling.Add(c);
            Fill(c, 0);
            filling.Remove(c);
        }

        // Scene references: each null serialized engine-object field gets a blank placeholder before Awake.
        static void Fill(object o, int depth)
        {
            for (var t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    var ft = f.FieldType;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.IsInitOnly || f.GetValue(o) != null) continue;
                    object v = null;
                    // Unity leaves an unassigned object reference null. Here the field gets a
                    // component of the object being set up when one fits its type, or else a new
                    // object named after the field.
                    if (typeof(Component).IsAssignableFrom(ft) || ft == typeof(GameObject))
                    {
                        v = filling.FirstOrDefault(ft.IsInstanceOfType);
                        if (v == null && !ft.IsAbstract)
                        {
                            var g = new GameObject(f.Name) { placeholder = true, self = !SavedClosed(ft) };
                            v = ft == typeof(GameObject) ? g : g.AddComponent(ft);
                            if (!g.self) FillParts((Component)v);
                            if (v is SpriteRenderer r) r.sprite = new Sprite { name = f.Name };
                        }
                    }
                    else if (typeof(Object).IsAssignableFrom(ft))
                        v = ft.IsAbstract ? null : typeof(ScriptableObject).IsAssignableFrom(ft) ? ScriptableObject.CreateInstance(ft) : New(ft);
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft == typeof(string)) v = "";
                    else if (ft.IsClass && !ft.IsAbstract && (ft.IsSerializable && ft.Assembly != typeof(object).Assembly || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) && depth < 7)
                    {
                        v = Activator.CreateInstance(ft, true);
                        Fill(v, depth + 1);
                    }
                    if (v != null) f.SetValue(o, v);
                }
        }

        internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        // Instantiate: clones the hierarchy; references inside it point at the clones.
        internal static Object Clone(Object src, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = src as GameObject ?? (src as Component)?.go;
            // An object outside any hierarchy is copied field by field and keeps its name, whereas
            // Unity adds (Clone) to every instantiated object's name.
            if (root is null) return (Object)Copy(src, map, true);
            var n = Shell(root, map);
            n.name += "(Clone)";
            foreach (var p in map.ToList())
                if (p.Key is Component) CopyFields(p.Key, p.Value, map);
            if (parent) n.transform.SetParent(parent, false);
            else Refresh(n);
            return (Object)map[src];
        }

        static GameObject Shell(GameObject g, Dictionary<object, object> map)
        {
            var n = new GameObject(g.name) { placeholder = g.placeholder, self = g.self };
            map[g] = n;
            map[g.transform] = n.transform;
            foreach (var c in g.components.Skip(1))
            {
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.go = n;
                n.components.Add(k);
                map[c] = k;
            }
            foreach (var t in g.transform.kids)
            {
                var kt = Shell(t.go, map).transform;
                kt.p = n.transform;
                n.transform.kids.Add(kt);
            }
            return n;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(All))
                    if (!f.IsNotSerialized && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
                        (t.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        f.SetValue(to, Copy(f.GetValue(from), map, false));
        }

        static object Copy(object v, Dictionary<object, object> map, bool root)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var r)) return r;
            var t = v.GetType();
            if (v is Object && !root || t.IsValueType || v is string || v is Delegate) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, false), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Copy(e, map, false));
                return nl;
            }
            if (!root && !(t.IsSerializable && t.Assembly != typeof(object).Assembly || t.Assembly == typeof(Object).Assembly)) return v;
            var n = New(t);
            map[v] = n;
            CopyFields(v, n, map);
            return n;
        }

        internal static Coroutine Start(MonoBehaviour b, IEnumerator routine)
        {
            if (!b.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b };
            c.stack.Push(routine);
            routines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopAll(MonoBehaviour b)
        {
            foreach (var c in routines.Where(c => c.owner == b).ToList()) c.Stop();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object wait;
        int frame;
        float until;

        internal void Stop()
        {
            done = true;
            stack.Clear();
            EngineLoop.routines.Remove(this);
        }

        internal bool Ready(bool endOfFrame) => wait switch
        {
            WaitForEndOfFrame _ => endOfFrame,
            Coroutine c => c.done,
            AsyncOperation a => a.isDone,
            _ => !endOfFrame && Time.frameCount > frame && Time.time + 1e-4f >= until
        };

        // Runs the routine to its next wait; a yielded IEnumerator runs nested to its end first.
        internal void Step()
        {
            while (!done && stack.Count > 0)
            {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Debug.LogException(x); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator n) { stack.Push(n); continue; }
                wait = y;
                frame = Time.frameCount;
                until = Time.time + ((y as WaitForSeconds)?.seconds ?? 0);
                if (!(y is Coroutine k && k.done)) return;
            }
            Stop();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        /// <summary>
        /// Unity sets isDone when the engine finishes the work; here only a Finish call does.
        /// </summary>
        internal void Finish() => isDone = true;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// This is always the fixed simulated step, whereas Unity reports the measured length of
        /// the last frame.
        /// </summary>
        public static float deltaTime => EngineLoop.DeltaTime;
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard output with a level prefix, whereas Unity sends them to its log
        /// and console.
        /// </summary>
        static void W(string level, object m) => Console.WriteLine(level + m);
        public static void Log(object message) => W("", message);
        public static void LogFormat(string format, params object[] args) => W("", string.Format(format, args));
        public static void LogWarning(object message) => W("Warning: ", message);
        public static void LogWarningFormat(string format, params object[] args) => W("Warning: ", string.Format(format, args));
        public static void LogError(object message) => W("Error: ", message);
        public static void LogErrorFormat(string format, params object[] args) => W("Error: ", string.Format(format, args));
        public static void LogException(Exception exception) => W("Exception: ", exception);
    }
}
