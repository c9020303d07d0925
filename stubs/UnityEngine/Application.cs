// Stand-in for UnityEngine.Application: the player's paths, platform and quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string _persistentDataPath;

        public static bool isPlaying { get { return true; } }

        public static bool isEditor { get { return false; } }

        public static string version { get; } = "1.0";

        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        // The player's data folder: the first folder upward from the program that holds a Data folder with BuildSettings.txt.
        public static string dataPath
        {
            get
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "Data");
                    if (File.Exists(Path.Combine(candidate, "BuildSettings.txt"))) return candidate;
                }
                return Path.Combine(AppContext.BaseDirectory, "Data");
            }
        }

        // The "name value" lines of a settings file under dataPath (Layers.txt, Physics.txt); none where the file is missing.
        internal static System.Collections.Generic.IEnumerable<string[]> SettingLines(string fileName)
        {
            string file = Path.Combine(dataPath, fileName);
            if (!File.Exists(file)) yield break;
            foreach (var line in File.ReadAllLines(file))
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                if (parts.Length == 2) yield return new[] { parts[0], parts[1].Trim() };
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    _persistentDataPath = Path.Combine(Path.GetTempPath(), "standin-player-" + Environment.ProcessId);
                    Directory.CreateDirectory(_persistentDataPath);
                }
                return _persistentDataPath;
            }
        }

        public static event Action quitting;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string text, string level)
        {
            LogType type = level == "Error" ? LogType.Error : level == "Warning" ? LogType.Warning : level == "Exception" ? LogType.Exception : LogType.Log;
            logMessageReceived?.Invoke(text, "", type);
        }

        public static void Quit()
        {
            if (EngineLoop.QuitRequested) return;
            quitting?.Invoke();
            EngineLoop.SendQuit();
        }
    }
}
