// Stand-in for the deltaDNA SDK (DeltaDNA), written for this project; not deltaDNA's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DeltaDNA
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }
    }

    public class Configuration
    {
        public string environmentKeyDev;
        public string environmentKeyLive;
        public int environmentKey;
        public string collectUrl;
        public string engageUrl;
        public bool useApplicationVersion;
    }

    public class AndroidNotifications
    {
        /// <summary>
        /// Empty in this stub; the deltaDNA SDK registers the device for push notifications here.
        /// </summary>
        public void RegisterForPushNotifications(bool secondary = false)
        {
        }
    }

    /// <summary>
    /// Events are written to the log. An engagement asks the local server (setting GAME_SERVER_URL)
    /// for "engage/&lt;decision point&gt;" and answers on a later frame; with no server or no answer
    /// it answers the last response cached in persistentDataPath/engage, or empty JSON.
    /// </summary>
    public class DDNA : Singleton<DDNA>
    {
        private static readonly HttpClient client = new HttpClient();

        public string ClientVersion { get; set; }

        public AndroidNotifications AndroidNotifications { get; } = new AndroidNotifications();

        /// <summary>
        /// The configuration is ignored here; the deltaDNA SDK uses it to start sending events to
        /// collectUrl and requesting engagements from engageUrl.
        /// </summary>
        public void StartSDK(Configuration config)
        {
            Debug.Log("DDNA: StartSDK " + ClientVersion);
        }

        public void RecordEvent<T>(T gameEvent) where T : GameEvent<T>
        {
            Debug.Log("DDNA: " + gameEvent.name + " " + JsonConvert.SerializeObject(gameEvent.parameters));
        }

        public void RequestEngagement(Engagement engagement, Action<Engagement> callback, Action<Exception> onError)
        {
            // onError is never called in this stub, and a failed request still ends in callback;
            // the deltaDNA SDK can report failures to onError.
            StartCoroutine(Request(engagement, callback));
        }

        private IEnumerator Request(Engagement engagement, Action<Engagement> callback)
        {
            var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            var task = url == null
                ? Task.FromResult("{}")
                : client.GetStringAsync(url.TrimEnd('/') + "/engage/" + Uri.EscapeDataString(engagement.DecisionPoint));
            do
            {
                yield return null;
            } while (!task.IsCompleted);

            // As the SDK does, a response is cached and answers the same decision point when the service can't be reached.
            var cache = Path.Combine(Application.persistentDataPath, "engage", engagement.DecisionPoint + ".json");
            string json = null;
            if (task.Status == TaskStatus.RanToCompletion)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cache));
                File.WriteAllText(cache, json = task.Result);
            }
            else if (File.Exists(cache))
                json = File.ReadAllText(cache);
            engagement.JSON = (json != null
                ? ToObject(JsonConvert.DeserializeObject<JToken>(json,
                    new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }))
                : null) as Dictionary<string, object> ?? new Dictionary<string, object>();
            callback(engagement);
        }

        private static object ToObject(JToken token)
        {
            if (token is JObject o)
                return o.Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));
            if (token is JArray a)
                return a.Select(ToObject).ToList();
            return (token as JValue)?.Value;
        }
    }

    public class Engagement
    {
        public Engagement(string decisionPoint)
        {
            DecisionPoint = decisionPoint;
        }

        public string DecisionPoint { get; private set; }

        public Dictionary<string, object> JSON { get; internal set; }

        /// <summary>
        /// The key and value are dropped in this stub, so requests carry no parameters; the
        /// deltaDNA SDK sends them with the engagement.
        /// </summary>
        public Engagement AddParam(string key, object value)
        {
            return this;
        }
    }

    public abstract class GameEvent<T> where T : GameEvent<T>
    {
        internal readonly string name;
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        protected GameEvent(string name)
        {
            this.name = name;
        }

        public T AddParam(string key, object value)
        {
            parameters[key] = value;
            return (T)this;
        }
    }

    public class GameEvent : GameEvent<GameEvent>
    {
        public GameEvent(string name) : base(name)
        {
        }
    }

    public class Transaction : GameEvent<Transaction>
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
            AddParam("transactionName", name)
                .AddParam("transactionType", type)
                .AddParam("productsReceived", productsReceived.parameters)
                .AddParam("productsSpent", productsSpent.parameters);
        }

        public Transaction SetServer(string server)
        {
            return AddParam("transactionServer", server);
        }

        public Transaction SetReceipt(string receipt)
        {
            return AddParam("transactionReceipt", receipt);
        }

        public Transaction SetReceiptSignature(string signature)
        {
            return AddParam("transactionReceiptSignature", signature);
        }
    }

    public class Product<T> where T : Product<T>
    {
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public T SetRealCurrency(string type, int amount)
        {
            parameters["realCurrency"] = new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } };
            return (T)this;
        }

        /// <summary>The price in the currency's minor units (ISO 4217 digits, 2 when unknown).</summary>
        public static int ConvertCurrency(string code, decimal value)
        {
            var culture = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .FirstOrDefault(c => new RegionInfo(c.Name).ISOCurrencySymbol == code);
            var digits = culture != null ? culture.NumberFormat.CurrencyDecimalDigits : 2;
            return (int)Math.Round(value * (decimal)Math.Pow(10, digits));
        }
    }

    public class Product : Product<Product>
    {
    }
}
