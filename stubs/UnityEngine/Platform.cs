// Stand-in for UnityEngine's platform services: Debug (writes to stderr), Application (OpenURL is
// recorded), Screen, SystemInfo (a fixed stand-in device) and PlayerPrefs (kept in a file
// under a data folder). Written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        static void Write(string kind, object message)
        {
            if (!unityLogger.logEnabled) return;
            Console.Error.WriteLine(kind + (message == null ? "Null" : message.ToString()));
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e);
    }

    public static class Application
    {
        public static readonly List<string> OpenedUrls = new List<string>();
        public static int targetFrameRate = -1;
        public static string productName = "Game";
        /// <summary>
        /// The persistent path is the PlayerPrefs data folder made absolute, so saved files and
        /// prefs share one folder, whereas Unity picks a fixed folder for each platform.
        /// </summary>
        public static string persistentDataPath => Path.GetFullPath(PlayerPrefs.DataFolder);

        public static void OpenURL(string url) { lock (OpenedUrls) OpenedUrls.Add(url); }
        /// <summary>
        /// Quit does nothing in this stub, unlike Unity, where it closes the running player.
        /// </summary>
        public static void Quit() { }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size here is a fixed 1080 by 1920 that any caller may overwrite, while
        /// Unity's Screen.width and Screen.height are read-only and report the real window.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
        public static int sleepTimeout = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel = "StandIn Phone";
        public static string operatingSystem = "Android OS 10 / API-29";
        public static string deviceUniqueIdentifier = "standin-device-0001";
    }

    // Values live in DataFolder/playerprefs.json as {"key": ["s"|"i", "value"]}, written on
    // every change, and are read again whenever DataFolder changes.
    public static class PlayerPrefs
    {
        static string _folder = Environment.GetEnvironmentVariable("GAME_DATA_DIR") is string e && e != "" ? e : "./data";
        static string _loadedFrom;
        static Dictionary<string, string[]> _values = new Dictionary<string, string[]>();
        static readonly object _lock = new object();
        static readonly JsonSerializerOptions _json = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string DataFolder { get => _folder; set { lock (_lock) _folder = value; } }
        public static string FilePath => Path.Combine(Path.GetFullPath(_folder), "playerprefs.json");

        static Dictionary<string, string[]> Values()
        {
            string path = FilePath;
            if (_loadedFrom != path)
            {
                _loadedFrom = path;
                _values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)) ?? new Dictionary<string, string[]>()
                    : new Dictionary<string, string[]>();
            }
            return _values;
        }

        static void Write()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(_values, _json));
            File.Move(tmp, path, true);
        }

        static void Set(string key, string type, string value)
        {
            lock (_lock) { Values()[key] = new[] { type, value }; Write(); }
        }
        static string Get(string key, string type)
        {
            lock (_lock) return Values().TryGetValue(key, out var v) && v.Length == 2 && v[0] == type ? v[1] : null;
        }

        public static void SetString(string key, string value) => Set(key, "s", value ?? "");
        public static void SetInt(string key, int value) => Set(key, "i", value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, "s") ?? defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            int.TryParse(Get(key, "i"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int v) ? v : defaultValue;

        public static bool HasKey(string key) { lock (_lock) return Values().ContainsKey(key); }
        public static void DeleteKey(string key) { lock (_lock) { if (Values().Remove(key)) Write(); } }
        public static void Save() { lock (_lock) { Values(); Write(); } }
    }
}
