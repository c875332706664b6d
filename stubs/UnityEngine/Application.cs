// Stand-ins for Unity's Application, Screen, SystemInfo and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "game-data");

        /// <summary>Where the game keeps its files, made when asked for; the start points it at its data folder.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            // Settable here; in Unity this property is read-only.
            set { dataPath = value; }
        }
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static bool genuine { get { return true; } }
        public static bool genuineCheckAvailable { get { return false; } }
        /// <summary>
        /// Always reachable by LAN here, whatever the machine's real connection.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        /// <summary>Builds the level registered under <paramref name="levelName"/> in the next frame.</summary>
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            var op = new AsyncOperation();
            Engine.RunNextFrame(() =>
            {
                if (Engine.levels.TryGetValue(levelName, out Action build)) build();
                else Debug.LogError("Level '" + levelName + "' couldn't be loaded because it has not been added to the build settings.");
                op.isDone = true;
            });
            return op;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 960 by 640 here; Unity reports the real window size.
        /// </summary>
        public static int width = 960;
        public static int height = 640;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "none"; } }
        public static int graphicsPixelFillrate { get { return 0; } }
        public static int supportedRenderTargetCount { get { return 1; } }
        /// <summary>
        /// The machine name here, unlike Unity's per-device identifier.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
    }

    /// <summary>Kept in a file of Application.persistentDataPath, written by Save.</summary>
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Prefs
        {
            get
            {
                if (store == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return store;
            }
        }

        public static bool HasKey(string key) { return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Remove(key); Prefs.ints[key] = value; }
        public static void SetFloat(string key, float value) { Remove(key); Prefs.floats[key] = value; }
        public static void SetString(string key, string value) { Remove(key); Prefs.strings[key] = value; }

        static void Remove(string key) { Prefs.ints.Remove(key); Prefs.floats.Remove(key); Prefs.strings.Remove(key); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }
}
