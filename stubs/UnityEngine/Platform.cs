// Stand-in of Unity's platform services: Application, Screen, Input, Debug, PlayerPrefs (kept in
// the JSON file that GAME_PREFS names), Resources (text assets read from the output folder's
// Resources/), Camera, Canvas and RectTransformUtility. No renderer: screen values are fixed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum KeyCode { None, Escape }

    public static class Application
    {
        /// <summary>Reachable unless a test says otherwise.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Fixed to false, so code that only runs in the editor never runs here.
        /// </summary>
        public static bool isEditor { get { return false; } }

        /// <summary>
        /// A fixed string, not the version from the player settings.
        /// </summary>
        public static string version { get { return "1.5"; } }

        /// <summary>No browser here: the address is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void Quit() { Host.Quit(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values, whatever the window or device.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>
        /// Always zero, so touch-driven paths never run here.
        /// </summary>
        public static int touchCount { get { return 0; } }

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }

        /// <summary>The host presses a key: GetKeyDown answers true for the next frame.</summary>
        public static void PressKey(KeyCode key) { pressed.Add(key); }

        internal static void EndFrame() { pressed.Clear(); }

        internal static void Reset() { pressed.Clear(); mousePosition = Vector3.zero; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message); }

        /// <summary>
        /// Unity logs this with the error log type rather than with a text prefix.
        /// </summary>
        public static void LogError(object message) { Write("Error: " + message); }

        private static void Write(object message)
        {
            string line = message == null ? "Null" : message.ToString();
            Host.Log.Add(line);
            Console.Error.WriteLine(line);
        }
    }

    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static Store store = new Store();

        private static string FilePath { get { return Environment.GetEnvironmentVariable("GAME_PREFS"); } }

        internal static void Reload()
        {
            string path = FilePath;
            store = !string.IsNullOrEmpty(path) && File.Exists(path)
                ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : new Store();
        }

        public static bool HasKey(string key) { return store.ints.ContainsKey(key) || store.strings.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0) { return store.ints.TryGetValue(key, out var v) ? v : defaultValue; }

        public static string GetString(string key, string defaultValue = "") { return store.strings.TryGetValue(key, out var v) ? v : defaultValue; }

        public static void SetInt(string key, int value) { store.strings.Remove(key); store.ints[key] = value; }

        public static void SetString(string key, string value) { store.ints.Remove(key); store.strings[key] = value; }

        public static void DeleteKey(string key) { store.ints.Remove(key); store.strings.Remove(key); }

        public static void Save()
        {
            string path = FilePath;
            if (!string.IsNullOrEmpty(path)) File.WriteAllText(path, JsonConvert.SerializeObject(store));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }

    public static class Resources
    {
        /// <summary>Unity leaves the extension out of the path, so any file of that name matches.</summary>
        public static Object Load(string path, Type type)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            // Only text assets are loaded here; a request for any other type gives null, where
            // Unity loads any asset type.
            if (type != typeof(TextAsset) || !Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault();
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    public class Camera : Behaviour
    {
        private static Camera mainCamera;

        public static Camera main
        {
            get
            {
                // Unity returns the first enabled camera tagged MainCamera, or null; this stub
                // creates one the first time it is asked for.
                if (mainCamera == null) mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
                return mainCamera;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
    }

    public class Canvas : Behaviour
    {
        /// <summary>No layout pass to run without a renderer.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        /// <summary>With no camera (an overlay canvas) world space is screen space.</summary>
        public static Vector2 WorldToScreenPoint(Camera camera, Vector3 worldPoint) { return worldPoint; }
    }
}
