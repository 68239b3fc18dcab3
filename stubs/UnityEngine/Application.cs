// Stand-in for the Unity engine (not the engine itself): Application, Debug, PlayerPrefs, Time and
// Screen as the launcher's scripts call them. The host's part sets dataPath and persistentDataPath.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback s_logCallback;
        static LogCallback s_logCallbackThreaded;
        static string s_dataPath = Environment.CurrentDirectory;
        static string s_persistentDataPath = Path.Combine(Environment.CurrentDirectory, "persistent");
        static NetworkReachability? s_reachability;

        public static string dataPath
        {
            get { return s_dataPath; }
            set { s_dataPath = Path.GetFullPath(value); }
        }

        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

        public static string persistentDataPath
        {
            get { return s_persistentDataPath; }
            set { s_persistentDataPath = Path.GetFullPath(value); }
        }

        /// <summary>
        /// Always LinuxPlayer in this stub, whatever the host machine is; Unity reports the
        /// platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// Fixed to false in this stub; Unity gives true when running inside its editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        /// <summary>From the machine's network interfaces, unless the host's part has set it.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                if (s_reachability.HasValue) return s_reachability.Value;
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    bool cellular = nic.NetworkInterfaceType == NetworkInterfaceType.Ppp || nic.NetworkInterfaceType == NetworkInterfaceType.Wwanpp || nic.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2;
                    return cellular ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;
                }
                return NetworkReachability.NotReachable;
            }
            // Unity offers no setter for this property; here a set value overrides the network
            // check from then on.
            set { s_reachability = value; }
        }

        /// <summary>One handler at a time; null removes it.</summary>
        public static void RegisterLogCallback(LogCallback handler)
        {
            s_logCallback = handler;
        }

        public static void RegisterLogCallbackThreaded(LogCallback handler)
        {
            s_logCallbackThreaded = handler;
        }

        public static void Quit()
        {
            PlayerLoop.Quit();
        }

        internal static void OnLog(string condition, string stackTrace, LogType type)
        {
            var handler = s_logCallback;
            if (handler != null) handler(condition, stackTrace, type);
            handler = s_logCallbackThreaded;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }

    /// <summary>Prints each message and passes it to the registered log callbacks.</summary>
    public static class Debug
    {
        public static void Log(object message) { Write(message, string.Empty, LogType.Log); }
        public static void LogWarning(object message) { Write(message, string.Empty, LogType.Warning); }
        public static void LogError(object message) { Write(message, string.Empty, LogType.Error); }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        static void Write(object message, string stackTrace, LogType type)
        {
            string condition = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Exception ? "{0}: {1}\n{2}" : "{0}: {1}", type, condition, stackTrace);
            Application.OnLog(condition, stackTrace, type);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStringFromException(object exception)
        {
            var e = exception as Exception;
            return e == null ? string.Empty : e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
        }
    }

    /// <summary>Kept in PlayerPrefs.json under the persistent data path.</summary>
    public static class PlayerPrefs
    {
        static string s_file;
        static Dictionary<string, string> s_prefs;

        static Dictionary<string, string> prefs
        {
            get
            {
                // Unity keeps PlayerPrefs in a platform-specific store. This stub reads a JSON
                // file under persistentDataPath instead, and reloads it whenever that path has
                // changed since the last access.
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (file != s_file)
                {
                    s_file = file;
                    s_prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                }
                return s_prefs;
            }
        }

        public static string GetString(string key)
        {
            string value;
            return prefs.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
        }

        public static void Save()
        {
            var values = prefs;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(s_file, JsonSerializer.Serialize(values));
        }
    }

    public static class Time
    {
        /// <summary>
        /// Counts from when this class is first initialised, not from player start as in Unity.
        /// </summary>
        static readonly Stopwatch s_clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Only stored: setting it changes nothing in this stub, while Unity passes it on to the
        /// device's screen dimming.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
