// Stand-in for the Unity engine's Application, Screen, Input and PlayerPrefs (UnityEngine), written for this project; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        // GAME_DATA_PATH names the folder; by default ".gamedata" in the current directory.
        public static string persistentDataPath => Directory.CreateDirectory(Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? ".gamedata").FullName;
        public static string dataPath => Directory.GetCurrentDirectory();
        /// <summary>
        /// These are fixed values here, unlike Unity, which reads version, productName and
        /// identifier from the project's player settings.
        /// </summary>
        public static string version => "1.0";
        public static string productName => "Game";
        public static string identifier => "com.company.game";
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => EngineLoop.QuitRequested = true;
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        // No advertising identifier on this platform: false, and the callback is not called.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height can be set here and start at fixed defaults, unlike Unity, where
        /// Screen.width and height are read-only and report the actual screen.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static int sleepTimeout { get; set; }
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, Alpha1 = 49, Alpha2, Alpha3, Alpha4, C = 99, D, Mouse0 = 323, Mouse1, Mouse2 }

    public static class Input
    {
        public static int touchCount { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyDown(KeyCode key) => EngineLoop.keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    }

    // Kept in PlayerPrefs.json in persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> data;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> D => data ??= System.IO.File.Exists(File) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, object>();
        static void Set(string key, object v) { D[key] = v; Save(); }
        public static void Save() => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(D));
        public static bool HasKey(string key) => D.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;
    }
}
