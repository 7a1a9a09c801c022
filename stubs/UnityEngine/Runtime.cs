// Stand-in for the engine's Time, Debug, Application, PlayerPrefs, Resources and TextAsset.
// Time is advanced by EngineHost.Frame; logs go to the console; PlayerPrefs are kept in a file
// under Application.persistentDataPath; Resources reads the game's Resources folder, giving blank
// placeholders for the art and prefabs that are not there, or the prefabs the host builds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        /// <summary>
        /// Real seconds since the start, read off the clock.
        /// </summary>
        public static float realtimeSinceStartup => EngineHost.RealTime;
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;

        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    /// <summary>
    /// The machine the game runs on: this machine's processors and an id made from its name.
    /// </summary>
    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;

        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                    return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }
    }

    public static class Application
    {
        static string dataFolder = Path.Combine(Path.GetTempPath(), "game-data");

        /// <summary>
        /// The folder for saved data; the host and tests set it.
        /// </summary>
        public static string persistentDataPath
        {
            get => dataFolder;
            set
            {
                dataFolder = value;
                PlayerPrefs.Unload();
            }
        }

        /// <summary>
        /// The build's version, set by the host from the build settings it runs with.
        /// </summary>
        public static string version { get; set; } = "1.0";

        /// <summary>
        /// The platform the game runs on: this machine unless the host or a test sets another.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// The device's network state: reachable unless the host or a test sets it otherwise.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void Quit() => EngineHost.Quit();
    }

    /// <summary>
    /// Named int, float and string values kept across runs in a file in persistentDataPath.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Unload() => values = null;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
    }

    /// <summary>
    /// A text or binary data file of the game.
    /// </summary>
    public class TextAsset : Object
    {
        public byte[] bytes { get; }

        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public string text => Encoding.UTF8.GetString(bytes);

        public override string ToString() => text;
    }

    public static class Resources
    {
        /// <summary>
        /// Loads the data file at this path under the Resources folder, the extension left off. The
        /// game's art and prefabs are not here: any other path gives a blank GameObject in their
        /// place (or the prefab the host builds for the path, EngineHost.Prefabs), an asset outside
        /// the scenes, which a caller asking for a TextAsset sees as null.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object found = Load(path);
            return systemTypeInstance.IsInstanceOfType(found) ? found : null;
        }

        public static Object Load(string path)
        {
            string folder = Path.Combine(EngineHost.ResourcesPath, Path.GetDirectoryName(path) ?? string.Empty);
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
            if (file != null)
            {
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            Func<GameObject> build;
            GameObject asset = EngineHost.Prefabs.TryGetValue(path, out build) ? build() : new GameObject(Path.GetFileName(path));
            foreach (Transform t in asset.GetComponentsInChildren<Transform>(true))
            {
                EngineHost.objects.Remove(t.gameObject);
            }
            return asset;
        }
    }
}
