// Stand-in for the engine's input, settings and storage: UnityEngine.Input (with Touch, TouchPhase,
// KeyCode), Application, QualitySettings, ShadowProjection, AudioListener, and PlayerPrefs kept in a
// file so that coins, items and levels last from one run to the next.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None, Escape, Space, Return }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>The host sets the input for the next frame; a press is seen for that one frame.</summary>
    public static class Input
    {
        public static bool simulateMouseWithTouches;
        public static Vector3 mousePosition;
        static bool _mouseDown;
        static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        static Touch[] _touches = new Touch[0];

        public static bool GetMouseButtonDown(int button) => button == 0 && _mouseDown;
        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static int touchCount => _touches.Length;
        public static Touch GetTouch(int index) => _touches[index];

        /// <summary>Host-facing: the mouse at a screen point, the button pressed for the next frame.</summary>
        public static void Click(Vector3 screenPoint) { mousePosition = screenPoint; _mouseDown = true; }
        /// <summary>Host-facing: a key pressed for the next frame.</summary>
        public static void PressKey(KeyCode key) => _keysDown.Add(key);
        /// <summary>Host-facing: the touches of the next frame (they stay until the host changes them).</summary>
        public static void SetTouches(params Touch[] touches) => _touches = touches;

        internal static void EndFrame() { _mouseDown = false; _keysDown.Clear(); }
        internal static void Reset() { EndFrame(); _touches = new Touch[0]; mousePosition = Vector3.zero; }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public enum ShadowProjection { CloseFit, StableFit }

    public static class QualitySettings
    {
        static int _level = 3;
        /// <summary>The stand-in's six quality levels.</summary>
        public static readonly string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static ShadowProjection shadowProjection = ShadowProjection.StableFit;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index) => _level = Mathf.Clamp(index, 0, names.Length - 1);
        internal static void Reset() { _level = 3; shadowProjection = ShadowProjection.StableFit; }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    /// <summary>Kept in a JSON file: PLAYERPREFS_FILE, else PlayerPrefs.json beside the program.</summary>
    public static class PlayerPrefs
    {
        static string _filePath;
        static Dictionary<string, JsonElement> _values;

        public static string FilePath
        {
            get => _filePath ??= System.Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
                ?? Path.Combine(System.AppContext.BaseDirectory, "PlayerPrefs.json");
            set { _filePath = value; _values = null; }
        }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return _values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static int GetInt(string key) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : 0;
        public static string GetString(string key) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : "";
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        /// <summary>Host-facing: every key now stored.</summary>
        public static string[] Keys => Values.Keys.ToArray();
    }
}
