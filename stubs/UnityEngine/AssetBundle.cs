// Stand-in for the Unity engine's AssetBundle (UnityEngine), written for this project; not Unity's code.
// A bundle here is a UTF-8 JSON file:
//   {"assets": {"<name>": <asset>, ...}}
//   <asset> = {"type": "<type name>", "json": {...}, "components": [...], "children": [...]}
// "type" is a type's full or short name from any loaded assembly.
// - ScriptableObject types: a new instance filled from "json" (its JsonUtility form).
// - "GameObject" (a prefab): a template outside the scene named after the asset, with
//   "components": [{"type": "...", "json": {...}}] filled by JsonUtility and
//   "children": [{"name": "...", "components": [...], "children": [...]}]; Instantiate brings it to life.
//   A component's "refs": {"<array field>": ["<child name>", ...]} points the field at those children's components.
// - A component type: such a prefab holding that component first.
// - Any other engine-object type (Sprite, AudioClip, Texture2D...): a blank placeholder with that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        JObject assets;
        Dictionary<string, Object> made = new Dictionary<string, Object>();

        static AssetBundleCreateRequest Create(Func<byte[]> read)
        {
            var r = new AssetBundleCreateRequest();
            try { r.assetBundle = new AssetBundle { assets = (JObject)JObject.Parse(Encoding.UTF8.GetString(read()))["assets"] }; }
            catch (Exception e) { Debug.LogError("Failed to read data for the AssetBundle: " + e.Message); }
            r.Finish();
            return r;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => Create(() => File.ReadAllBytes(path));
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => Create(() => binary);
        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream, uint crc) => Create(() =>
        {
            var m = new MemoryStream();
            stream.CopyTo(m);
            return m.ToArray();
        });

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var r = new AssetBundleRequest { asset = LoadAsset(name, typeof(T)) };
            r.Finish();
            return r;
        }

        public Object LoadAsset(string name, Type type)
        {
            var p = assets?.Properties().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (p == null) return null;
            if (!made.TryGetValue(p.Name, out var o)) made[p.Name] = o = Make(p.Name, (JObject)p.Value);
            if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            return type.IsInstanceOfType(o) ? o : null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in made.Values) EngineLoop.Kill(o);
            destroyed = true;
        }

        static Object Make(string name, JObject a)
        {
            var t = Find((string)a["type"]);
            Object o;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var g = EngineLoop.CreatePrefab(name);
                if (t != typeof(GameObject)) g.AddComponent(t);
                o = Prefab(g, a);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                o = ScriptableObject.CreateInstance(t);
                if (a["json"] != null) JsonUtility.FromJsonOverwrite(a["json"].ToString(), o);
            }
            else o = (Object)EngineLoop.New(t);
            o.name = name;
            return o;
        }

        static GameObject Prefab(GameObject g, JObject a)
        {
            foreach (JObject c in a["components"] ?? new JArray())
            {
                var k = g.AddComponent(Find((string)c["type"]));
                if (c["json"] != null) JsonUtility.FromJsonOverwrite(c["json"].ToString(), k);
            }
            foreach (JObject c in a["children"] ?? new JArray())
                Prefab(new GameObject((string)c["name"] ?? "GameObject") { template = true }, c).transform.SetParent(g.transform, false);
            foreach (JObject c in a["components"] ?? new JArray())
                foreach (var r in (JObject)c["refs"] ?? new JObject())
                {
                    var k = g.GetComponent(Find((string)c["type"]));
                    var f = k.GetType().GetField(r.Key, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    var v = Array.CreateInstance(f.FieldType.GetElementType(), r.Value.Count());
                    int i = 0;
                    foreach (var n in r.Value)
                        v.SetValue(g.transform.Cast<Transform>().First(x => x.name == (string)n).gameObject.GetComponent(v.GetType().GetElementType()), i++);
                    f.SetValue(k, v);
                }
            return g;
        }

        static Type Find(string n) => AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(n)).FirstOrDefault(x => x != null) ??
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => { try { return x.GetTypes(); } catch { return new Type[0]; } }).First(x => x.Name == n);
    }
}
