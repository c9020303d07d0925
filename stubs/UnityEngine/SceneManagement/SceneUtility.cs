// Stand-in for UnityEngine.SceneManagement.SceneUtility: the scene list of the build settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        static List<string> _buildScenes;

        // The build settings' scene list: one scene path a line in BuildSettings.txt under Application.dataPath.
        internal static List<string> BuildScenes
        {
            get
            {
                // The scene list is read once from BuildSettings.txt under Application.dataPath,
                // with blank lines and lines starting with # skipped. A missing file gives an
                // empty list; Unity takes the list from the build settings instead.
                if (_buildScenes == null)
                {
                    _buildScenes = new List<string>();
                    string file = Path.Combine(Application.dataPath, "BuildSettings.txt");
                    if (File.Exists(file))
                        foreach (var line in File.ReadAllLines(file))
                            if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#")) _buildScenes.Add(line.Trim());
                }
                return _buildScenes;
            }
        }

        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < BuildScenes.Count ? BuildScenes[buildIndex] : string.Empty;
        }

        public static int GetBuildIndexByScenePath(string scenePath)
        {
            for (int i = 0; i < BuildScenes.Count; i++)
            {
                string path = BuildScenes[i];
                if (string.Equals(path, scenePath, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(path), scenePath, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
