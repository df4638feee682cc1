/*
 * Holds a localization table as a Unity asset. ProcessData parses CSV text into a serialized
 * key/value list, and Init copies that list into the dictionary the indexer reads. Init must run
 * after ProcessData and before any lookup, because the dictionary is only built there.
 */
using Assets._CrimeStories._Scripts.Model;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Localizations
{
    public class Localization : ScriptableObject
    {        
        public Dictionary<string, string> LocalizationDict { get; private set; }

        [SerializeField]
        private string id = string.Empty;

        [SerializeField]
        private string version = string.Empty;

        public Bundle Bundle => new Bundle(id, version);

        public string Version => version;

        public string ID => id;

        [SerializeField]
        List<KeyValue> LocalizationList = new List<KeyValue>();
        public string this[string key]
        {
            get
            {
                // A missing key falls back to the key itself, so an untranslated entry shows its
                // key instead of failing.
                if (LocalizationDict.ContainsKey(key))
                    return LocalizationDict[key];
                return key;
            }
        }

        [System.Serializable]
        class KeyValue
        {
            [SerializeField]
            private string key = string.Empty;

            [SerializeField]
            private string value = string.Empty;

            public KeyValue(string key, string value)
            {
                this.key = key;
                this.value = value;
            }
            public string Key => key;
            public string Value => value;
        }

        /// <summary>
        /// Matches a comma only when an even number of quotes follow it on the line, so commas
        /// inside a quoted value do not split the line.
        /// </summary>
        private static string SPLIT_RE = @",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))";
        /// <summary>
        /// The alternatives are tried in order, so CRLF and LFCR each count as one break rather
        /// than two.
        /// </summary>
        private static string LINE_SPLIT_RE = @"\r\n|\n\r|\n|\r";

        public void Init()
        {
            LocalizationDict = new Dictionary<string, string>();
            foreach (var l in LocalizationList)
            {
                // On duplicate keys the first entry in the list wins.
                if (!LocalizationDict.ContainsKey(l.Key))
                {
                    LocalizationDict.Add(l.Key, l.Value);
                }
            }
        }

        public void ProcessData(TextAsset data)
        {
            LocalizationList = new List<KeyValue>();
            string[] lines = Regex.Split(data.text, LINE_SPLIT_RE);

            if (lines.Length > 0)
            {
                for (int z = 0; z < lines.Length; z++)
                {
                    string[] key_value_pair = Regex.Split(lines[z], SPLIT_RE);
                    // Lines without exactly two fields, including blank lines, are skipped. For
                    // example, greeting,"Hello, world" splits into greeting and "Hello, world",
                    // and the quotes are then stripped.
                    if (key_value_pair.Length == 2)
                    {
                        // A value of at least two characters that starts with a quote loses its
                        // first and last characters.
                        if (key_value_pair[1].Length > 1 && key_value_pair[1][0] == '\"')
                        {
                            key_value_pair[1] = key_value_pair[1].Remove(key_value_pair[1].Length - 1, 1);
                            key_value_pair[1] = key_value_pair[1].Remove(0, 1);
                        }
                        LocalizationList.Add(new KeyValue(key_value_pair[0], key_value_pair[1]));
                    }
                }
            }
        }
    }
}
