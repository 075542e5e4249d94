// Stand-in for UnityEngine.Application: the player's folders, product name, Quit with wantsToQuit and quitting,
// the log event, OpenURL printing the address.
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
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
        public static string productName { get; set; } = "IVE_PLAYER";
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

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
    }
}
