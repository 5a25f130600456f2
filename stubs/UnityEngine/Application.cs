// Unity engine stand-in: Application, Screen, SystemInfo, GUIUtility, PlayerPrefs (saved to a file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps paths, display, device and preference values in static fields for code written against
    /// Unity's Application, Screen, SystemInfo, GUIUtility and PlayerPrefs; PlayerPrefs reads its
    /// dictionary lazily and writes it back to a JSON file in persistentDataPath after each Set or
    /// Delete.
    /// </summary>
    public static class Application
    {
        private static string s_DataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        private static string s_PersistentDataPath = Environment.GetEnvironmentVariable("DORDATRA_PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DordaTra");

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        /// <summary>The folder holding the copied Assets.</summary>
        public static string dataPath => s_DataPath;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }

        public static string streamingAssetsPath => Path.Combine(s_DataPath, "StreamingAssets");

        public static string temporaryCachePath => Path.GetTempPath();

        public static string version { get; set; } = "1.0.0";

        public static string productName { get; set; } = "DordaTra";

        public static string companyName { get; set; } = "DordaTra";

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static bool isFocused => true;

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                // Only Chinese, Japanese and English are told apart here, and every other culture
                // gives English, whereas Unity reports the system's own language.
                switch (c.TwoLetterISOLanguageName)
                {
                    case "zh": return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "ja": return SystemLanguage.Japanese;
                    default: return SystemLanguage.English;
                }
            }
        }

        /// <summary>Host: where Assets and the saved data live.</summary>
        public static void SetPaths(string dataPath, string persistentDataPath)
        {
            if (dataPath != null) s_DataPath = dataPath;
            if (persistentDataPath != null) s_PersistentDataPath = persistentDataPath;
        }

        public static void Quit()
        {
            if (!Engine.Running) return;
            Engine.Running = false;
            quitting?.Invoke();
        }

        /// <summary>
        /// The exit code is ignored here, unlike Unity, which passes it to the process.
        /// </summary>
        public static void Quit(int exitCode) => Quit();

        /// <summary>
        /// This only logs the URL, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            if (Engine.IsMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = 18
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi => 96f;

        public static bool fullScreen { get; set; }

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static Resolution[] resolutions => new[] { currentResolution };

        /// <summary>
        /// This only stores the values, whereas Unity also resizes the window.
        /// </summary>
        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }

        public static void SetResolution(int w, int h, FullScreenMode mode) => SetResolution(w, h, mode != FullScreenMode.Windowed);
    }

    public static class SystemInfo
    {
        public static int graphicsMemorySize { get; set; } = 8192;

        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        public static string deviceUniqueIdentifier => Environment.MachineName;

        public static string operatingSystem => Environment.OSVersion.ToString();

        public static string graphicsDeviceName => "stand-in";
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_Values;
            }
        }

        /// <summary>Host: forgets the values read so far (the file is read again on next use).</summary>
        public static void Reload() => s_Values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) { Values.Remove(key); Save(); }

        public static void DeleteAll() { Values.Clear(); Save(); }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) ? Convert.ToSingle(v) : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;

        /// <summary>
        /// Each Set writes the file at once, whereas Unity writes preferences on Save or at quit.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }

        public static void SetFloat(string key, float value) { Values[key] = value; Save(); }

        public static void SetString(string key, string value) { Values[key] = value; Save(); }

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }
}
