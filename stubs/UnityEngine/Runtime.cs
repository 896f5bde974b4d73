// Stand-in for the Unity engine: time, input, logging, saved preferences, resources, web requests
// and the attributes that the scripts carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
    public static class Time {
        /// <summary>Game time; it stands still while timeScale is 0.</summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1f;
    }

    public static class Random {
        static System.Random _random = new System.Random();

        public static void InitState(int seed) { _random = new System.Random(seed); }

        /// <summary>An int from min up to, but not including, max.</summary>
        public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float min, float max) {
            double d = _random.Next(0, (1 << 24) + 1) / (double)(1 << 24);
            return (float)(min + (max - min) * d);
        }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    /// <summary>Kept in a JSON file, named by the environment variable PLAYERPREFS_PATH
    /// (else PlayerPrefs.json in the working folder), so that saved settings outlive the process.</summary>
    public static class PlayerPrefs {
        static string path {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? "PlayerPrefs.json"; }
        }

        static Dictionary<string, string> Load() {
            if (!File.Exists(path)) return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        }

        public static bool HasKey(string key) { return Load().ContainsKey(key); }

        public static string GetString(string key, string defaultValue = "") {
            string v;
            return Load().TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value) {
            var d = Load();
            d[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(d));
        }
    }

    public static class Application {
        public static bool isEditor { get { return false; } }

        /// <summary>Quits at the end of the frame.</summary>
        public static void Quit() { Engine.quitRequested = true; }

        /// <summary>
        /// Only prints the address; Unity passes it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[open url] " + url); }
    }

    public enum KeyCode { Escape }

    public static class Input {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<int> buttonsDown = new HashSet<int>();

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
    }

    public static class Screen {
        /// <summary>
        /// Fixed, writable fields here; in Unity width and height are read-only properties that
        /// follow the real screen or window.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public class TextAsset : Object {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public static class Resources {
        /// <summary>Reads Resources/&lt;path&gt;.* beside the program; null when there is none.</summary>
        public static T Load<T>(string path) where T : Object {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*")) {
                // Takes the first matching file and casts a TextAsset to T, so here any T other
                // than TextAsset or Object throws InvalidCastException; Unity gives null when no
                // asset of that type is found.
                return (T)(Object)new TextAsset(File.ReadAllText(f));
            }
            return null;
        }
    }

    /// <summary>A real HTTP GET.</summary>
    public class WWW {
        static readonly HttpClient _client = new HttpClient();
        readonly Task<HttpResponseMessage> _request;
        string _text, _error;
        bool _read;

        public WWW(string url) {
            _request = _client.GetAsync(url);
        }

        public bool isDone { get { return _request.IsCompleted; } }
        public string text { get { Read(); return _text; } }
        public string error { get { Read(); return _error; } }

        void Read() {
            if (_read || !_request.IsCompleted) return;
            _read = true;
            if (_request.IsFaulted) {
                _error = _request.Exception.GetBaseException().Message;
                return;
            }
            var response = _request.Result;
            _text = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
        }
    }

    public class UnityException : Exception {
        public UnityException(string message) : base(message) {}
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) {}
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute {
        /// <summary>
        /// Min and max are dropped here; Unity's attribute keeps them in public fields.
        /// </summary>
        public RangeAttribute(float min, float max) {}
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    /// <summary>This is not Android: creating one throws, as it does off Android.</summary>
    public class AndroidJavaObject {
        public AndroidJavaObject(string className) {
            throw new UnityException("AndroidJavaObject " + className + ": not on Android");
        }

        public T Call<T>(string method, params object[] args) { throw new UnityException("not on Android"); }
        public T CallStatic<T>(string method, params object[] args) { throw new UnityException("not on Android"); }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) {}
    }
}
