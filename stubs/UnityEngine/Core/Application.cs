// Stand-in for UnityEngine.Application (Unity engine): paths, version, platform, quit and URL opening.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        // Environment variables that point the stand-in's folders elsewhere.
        public const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";
        public const string DataPathVariable = "UNITY_DATA_PATH";

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "onbu");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Data") : path;
            }
        }

        /// <summary>
        /// Fixed here; Unity's version comes from the project's player settings.
        /// </summary>
        public static string version => "0.1.0";

        public static bool isPlaying => true;

        public static bool isEditor => false;

        /// <summary>
        /// Always true here; Unity's follows whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;

        public static int targetFrameRate { get; set; } = -1;

        // Set by Quit(); the host stops when it sees it (stand-in's own).
        public static bool QuitRequested { get; private set; }

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }

        /// <summary>
        /// Unlike Unity's, this does not end the process: it sets QuitRequested, logs, and
        /// broadcasts OnApplicationQuit only once.
        /// </summary>
        public static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            QuitRequested = true;
            Console.Out.WriteLine("Application.Quit");
            EngineLoop.Broadcast("OnApplicationQuit");
        }

        internal static void Reset()
        {
            QuitRequested = false;
        }
    }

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
        PS4 = 25,
        XboxOne = 27,
        Switch = 32,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38
    }
}
