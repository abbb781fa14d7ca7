// Part of the Unity engine stand-in: the emulated phone (Phone, Screen, Application, SystemInfo), Time, Debug, PlayerPrefs, Resources, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    // The folder that holds the emulated phone: set by the Player's --phone before anything else.
    public static class Phone
    {
        public static string Root = Path.GetFullPath("phone");
    }

    public static class Time
    {
        internal static float now, delta;
        public static float time { get { return now; } }
        public static float deltaTime { get { return delta; } }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // A phone of 720x1280 in portrait. `rotate` on the console turns the phone; the screen follows under AutoRotation only.
    public static class Screen
    {
        static ScreenOrientation mOrientation = ScreenOrientation.Portrait;
        static bool screenLandscape;
        internal static bool phoneLandscape;

        public static int width { get { return screenLandscape ? 1280 : 720; } }
        public static int height { get { return screenLandscape ? 720 : 1280; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static ScreenOrientation orientation
        {
            get { return mOrientation; }
            set
            {
                mOrientation = value;
                if (value == ScreenOrientation.AutoRotation) screenLandscape = phoneLandscape;
                else screenLandscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
            }
        }

        internal static void Rotate()
        {
            phoneLandscape = !phoneLandscape;
            if (mOrientation == ScreenOrientation.AutoRotation) screenLandscape = phoneLandscape;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>
        /// Fixed answers: every call reports Android, a mobile platform and English, whatever the
        /// host, where Unity reports the device it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isMobilePlatform { get { return true; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string bundleIdentifier { get { return "com.pi.xdv360"; } }
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Phone.Root, "sdcard/Android/data/com.pi.xdv360/files");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // Ends the frame loop after this frame (OnApplicationQuit messages first).
        public static void Quit() { Player.Loop.quitting = true; }

        /// <summary>
        /// Only logs the URL; nothing opens, unlike Unity, which passes the URL to the system.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // An MD5 of the phone folder's path in lowercase hex, so each --phone folder keeps
                // its own steady id, where Unity reads an identifier from the device.
                byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(Phone.Root));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Fixed values in this stub, not read from any hardware as Unity does.
        /// </summary>
        public static int maxTextureSize { get { return 4096; } }
        public static string deviceModel { get { return "X1Player Phone"; } }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Only stored: nothing here reads it, unlike Unity, where it lowers the texture
        /// resolution.
        /// </summary>
        public static int masterTextureLimit { get; set; }
    }

    // Each call writes one entry to standard output (warnings and errors marked), from any thread.
    public static class Debug
    {
        static readonly object gate = new object();

        internal static void Write(string line)
        {
            lock (gate)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(Text(message)); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: " + Text(message)); }
        public static void LogWarning(object message) { Write("Warning: " + Text(message)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: " + exception); }
    }

    // Typed values kept in ROOT/prefs.txt, one `key<TAB>type<TAB>value` a line; read at first use, written on Save and on quit.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string File { get { return Path.Combine(Phone.Root, "prefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!System.IO.File.Exists(File)) return values;
                foreach (string line in System.IO.File.ReadAllLines(File))
                {
                    string[] p = line.Split('\t', 3);
                    if (p.Length < 3) continue;
                    string v = p[2].Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
                    if (p[1] == "int") values[p[0]] = int.Parse(v);
                    else values[p[0]] = v;
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }

        public static void Save()
        {
            if (values == null) return;
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in values)
            {
                string type = kv.Value is int ? "int" : "string";
                string v = Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture);
                sb.Append(kv.Key).Append('\t').Append(type).Append('\t')
                  .Append(v.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t")).Append('\n');
            }
            Directory.CreateDirectory(Phone.Root);
            System.IO.File.WriteAllText(File, sb.ToString());
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    // Resources.Load<TextAsset>("en/strings") reads Resources/en/strings.* beside the game (AppContext.BaseDirectory).
    public static class Resources
    {
        public static T Load<T>(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            // Only TextAsset loads; any other type gives its default (null), whereas Unity loads
            // other asset types as well.
            if (typeof(T) != typeof(TextAsset) || !Directory.Exists(dir)) return default(T);
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                return (T)(object)new TextAsset(System.IO.File.ReadAllText(f));
            return default(T);
        }

        /// <summary>
        /// An empty body: nothing is freed, unlike Unity, which unloads the assets nothing
        /// references.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            try { return JsonSerializer.Deserialize<T>(json, options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
