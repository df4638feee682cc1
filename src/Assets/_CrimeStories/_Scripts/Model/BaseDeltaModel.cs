/*
 * Base type for models built from a flat parameter dictionary, plus one such model, BookCategory,
 * which parses a single delimited string instead. Subclasses inherit binary round-tripping of the
 * whole object and a typed lookup helper, TryGetValue, that logs each hit or miss with the [DDSDK]
 * prefix. BookCategory exposes its parsed values through read-only properties and offers two
 * preset categories built through the same string format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

namespace Assets._CrimeStories._Scripts.Model
{
    [Serializable]
    public class BaseDeltaModel : IStreamSerializable<BaseDeltaModel>
    {
        /// <summary>
        /// Writes this object with BinaryFormatter into a new MemoryStream. The stream is returned
        /// positioned after the written bytes, not rewound.
        /// </summary>
        public virtual Stream Serialize()
        {
            var stream = new MemoryStream();
            var binary = new BinaryFormatter();
            binary.Serialize(stream, this);
            return stream;
        }

        public BaseDeltaModel Deserialzie(Stream stream)
        {
            var binary = new BinaryFormatter();
            return (BaseDeltaModel)binary.Deserialize(stream);
        }

        /// <summary>
        /// Copies parameters[name] into param. A missing key logs a warning and returns false with
        /// param untouched, so the caller's starting value acts as the default. A value of another
        /// type only warns and the cast is still tried; if the cast throws (for example a boxed
        /// long read as int), the exception is swallowed and false is returned. A null value
        /// becomes null for a reference T and returns true.
        /// </summary>
        protected bool TryGetValue<T>(string name, Dictionary<string, object> parameters, ref T param)
        {
            if (!parameters.ContainsKey(name))
            {
                Debug.LogWarningFormat("[DDSDK] [DEBUG] {0} not found in deltaDNA json response.", name);
                return false;
            }

            if (!(parameters[name] is T))
            {
                Debug.LogWarningFormat("[DDSDK] [DEBUG] {0} is type of {1} not {2}.", name, parameters[name]?.GetType(), typeof(T));
            }

            try
            {
                param = (T)parameters[name];
                Debug.LogFormat("[DDSDK] [DEBUG] {0}: {1}", name, param);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    [Serializable]
    public class BookCategory : BaseDeltaModel
    {
        long id;
        string name = string.Empty;
        string type = string.Empty;
        long order;

        /// <summary>
        /// Expects exactly four fields separated by ";?/", with empty pieces dropped: id, name,
        /// type, order. Any other count keeps the defaults of 0 and empty strings, and a
        /// non-numeric id or order parses to 0. Example: "1;?/Recommended for
        /// You;?/recommendations;?/2" gives id 1 and order 2.
        /// </summary>
        public BookCategory(string deltaData)
        {
            var separator = new string[] { ";?/" };
            var parts = deltaData.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 4)
            {
                long.TryParse(parts[0], out id);
                name = parts[1];
                type = parts[2];
                long.TryParse(parts[3], out order);
            }
        }

        /// <summary>
        /// The stored long is cast to int here.
        /// </summary>
        public int ID
        {
            get { return (int)id; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Type
        {
            get { return type; }
        }

        public int Order
        {
            get { return (int)order; }
        }

        /// <summary>
        /// The type field is left out of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1} {2}", id, name, order);
        }

        public static BookCategory DefaultMyBookCategories
        {
            get
            {
                return new BookCategory(string.Format("{0};?/{1};?/{2};?/{3}", 0, "my books", "my_books", 1));
            }
        }

        public static BookCategory DefaultRecommendationsCategories
        {
            get
            {
                return new BookCategory(string.Format("{0};?/{1};?/{2};?/{3}", 1, "Recommended for You", "recommendations", 2));
            }
        }
    }
}
