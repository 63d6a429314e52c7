// Stand-in for Unity's Application, Debug, SystemInfo and QualitySettings, written for this
// project: the log goes to the console and to Application.logMessageReceived(Threaded); paths
// and platform come from settable values.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>The platform the game runs on.</summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    /// <summary>How the network can be reached.</summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    /// <summary>Kind of a log message.</summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>The application: paths, platform, quitting and the log events.</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised on the main thread for each log message (messages of other threads come on the next frame).</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Raised for each log message on the thread that logged it.</summary>
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>Raised when the application quits.</summary>
        public static event Action quitting;

        static string s_PersistentDataPath;

        /// <summary>
        /// Folder for saved data; the host or a test sets it. Default: QuateVia/persistent under
        /// the system temp folder. Created on demand.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = s_PersistentDataPath ?? Path.Combine(Path.GetTempPath(), "QuateVia", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
            set { s_PersistentDataPath = value; }
        }

        /// <summary>The platform reported to the game (settable for tests); LinuxPlayer by default.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";

        /// <summary>The reachability reported to the game (settable for tests).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The last address given to <see cref="OpenURL"/>.</summary>
        public static string lastOpenedURL { get; private set; }

        /// <summary>Opens nothing: logs the address and keeps it in <see cref="lastOpenedURL"/>.</summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>Raises OnApplicationQuit and <see cref="quitting"/>, then stops the frame loop.</summary>
        public static void Quit() { EngineLoop.Quit(); }

        internal static void RaiseQuitting() { quitting?.Invoke(); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                if (EngineLoop.IsMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
                else EngineLoop.RunNextFrame(() => logMessageReceived?.Invoke(condition, stackTrace, type));
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in a log handler: " + e);
            }
        }
    }

    /// <summary>Logging to the console and to Application's log events.</summary>
    public static class Debug
    {
        /// <summary>Whether this counts as a development build (settable for tests; false by default).</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            string text = exception.GetType().Name + ": " + exception.Message;
            Console.WriteLine("[Exception] " + exception);
            Application.RaiseLog(text, exception.StackTrace ?? "", LogType.Exception);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            Console.WriteLine(prefix + text);
            string stack = type == LogType.Error || type == LogType.Assert ? Environment.StackTrace : "";
            Application.RaiseLog(text, stack, type);
        }
    }

    /// <summary>Kind of device.</summary>
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    /// <summary>Facts about the device (a desktop here).</summary>
    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static DeviceType deviceType { get { return Application.isMobilePlatform ? DeviceType.Handheld : DeviceType.Desktop; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    /// <summary>Quality settings: values kept for the game to read back.</summary>
    public static class QualitySettings
    {
        static int s_Level = 3;

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() { return s_Level; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = index; }
    }
}
