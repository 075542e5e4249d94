// Stand-in for UnityEngine.Application: the player's folders, product name, Quit with wantsToQuit and quitting,
// the log event, OpenURL printing the address.
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    public enum SystemLanguage { Italian = 21, English = 10, Unknown = 43 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string root;

        /// <summary>The repository's root: the folder holding 001_GaldaNex, found upward from Stubs.dll
        /// (or the current directory); the IVE_ROOT variable overrides.</summary>
        public static string RepoRoot
        {
            get
            {
                if (root != null) return root;
                var env = System.Environment.GetEnvironmentVariable("IVE_ROOT");
                if (!string.IsNullOrEmpty(env)) return root = Path.GetFullPath(env);
                // The assembly's folder, the application's base folder (a test runner's shadow copy lies
                // elsewhere), then the working folder; none of them found is not kept, so a later call looks again.
                foreach (var start in new[] { Path.GetDirectoryName(typeof(Application).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory, System.Environment.CurrentDirectory })
                    for (var d = start; !string.IsNullOrEmpty(d); d = Path.GetDirectoryName(d))
                        if (Directory.Exists(Path.Combine(d, "001_GaldaNex"))) return root = d;
                return System.Environment.CurrentDirectory;
            }
            set => root = value;
        }

        /// <summary>The player's data folder; the editor host points it at the project's Assets folder.</summary>
        public static string dataPath
        {
            get => dataPathOverride ?? Path.Combine(System.Environment.CurrentDirectory, "IVE_Data");
            internal set => dataPathOverride = value;
        }

        static string dataPathOverride;

        public static string persistentDataPath
        {
            get
            {
                var p = Path.Combine(System.Environment.CurrentDirectory, "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string streamingAssetsPath => Path.Combine(RepoRoot, "stubs", "StreamingAssets");
        public static string temporaryCachePath => Path.GetTempPath();
        public static string consoleLogPath => "";
        public static string productName { get; set; } = "IVE_PLAYER";
        public static string companyName { get; set; } = "";
        public static string identifier { get; set; } = "";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2022.3.0f1";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool isBatchMode => false;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.Italian;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action<bool> focusChanged;

        internal static void ResetEvents()
        {
            wantsToQuit = null;
            quitting = null;
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            focusChanged = null;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static bool AskWantsToQuit()
        {
            if (wantsToQuit == null) return true;
            foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
            {
                try
                {
                    if (!handler()) return false;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return true;
        }

        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Quit() => Player.RequestQuit();
        public static void Quit(int exitCode) => Player.RequestQuit();

        public static void OpenURL(string url) => Host.Print("OpenURL: " + url);

        public static bool CanStreamedLevelBeLoaded(string levelName) => false;
    }
}
