// Stand-in for the Unity engine's JsonUtility and ISerializationCallbackReceiver (UnityEngine), written for this project; not Unity's code. Hands on to Newtonsoft.Json with a contract that sees fields only, as Unity's serializer does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        class Fields : DefaultContractResolver
        {
            // Public or [SerializeField] fields of serializable types; no properties.
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization ms)
            {
                var list = new List<JsonProperty>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && Ok(f.FieldType))
                        {
                            var p = CreateProperty(f, ms);
                            p.Readable = p.Writable = true;
                            list.Add(p);
                        }
                return list;
            }

            static bool Ok(Type t) =>
                t.IsPrimitive || t.IsEnum || t == typeof(string) ||
                (t.IsArray ? t.GetArrayRank() == 1 && Ok(t.GetElementType()) && !t.GetElementType().IsArray :
                t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Ok(t.GetGenericArguments()[0]) :
                t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"));

            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(t))
                {
                    c.OnSerializingCallbacks.Add((o, x) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, x) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        /// <summary>
        /// A null field is written as null here, whereas Unity's serializer writes a null
        /// serializable-class field as an object holding default values.
        /// </summary>
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Fields(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }
}
