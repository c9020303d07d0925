/*
 * Maps scene paths to build indices whether the scenes come from Unity's build settings or from a
 * JSON manifest in streaming assets. Initialize clears and refills a static path list, whose
 * positions serve as build indices. It then builds a lowercase lookup table keyed by full path,
 * bare scene name and display path, so every index lookup depends on Initialize having run first.
 * The static persistent level name is emptied by Initialize and set by SetPersistentLevelName.
 * Separate string helpers map minigame variant names onto shared container scenes and read chapter
 * numbers out of scene paths.
 */
using Playful.Unity.Debug;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Playful.SuperLucky.Global
{
    public static class GameScenesInterface
    {
        /// <summary>
        /// Are we streaming gameplay scenes via addressables or leaving them baked in the build?
        /// </summary>
        public static bool IsUsingAssetBundles { get; private set; }

        /// <summary>
        /// When nothing has been set, this falls back to the active scene's name, logs an error and
        /// stores that name. Because of this, after Initialize empties the field only the first
        /// read made without SetPersistentLevelName logs.
        /// </summary>
        public static string PersistentLevelName
        {
            get
            {
                if (string.IsNullOrEmpty(_persistentLevelName))
                {
                    _persistentLevelName = InternalLevelName;
                    DebugPlayful.LogErrorFormat("Trying to get persistent level name when it's empty! (Internal level name: {0})", _persistentLevelName);
                }

                return _persistentLevelName;
            }
        }

        /// <summary>
        /// Returns null rather than an empty name when the active scene is not valid.
        /// </summary>
        public static string InternalLevelName
        {
            get
            {
                Scene scene = SceneManager.GetActiveScene();
                if (!scene.IsValid())
                {
                    return null;
                }
                else
                {
                    return scene.name;
                }
            }
        }

        /// <summary>
        /// Returns the file path that current levels are accessible through.
        /// In editor builds this is needed to read StreamingAssets, and is our normal streaming assets path in asset bundle / title update / hotfix builds
        /// </summary>
        public static string GetGameSceneFilesPath()
        {
            return UnityEngine.Application.streamingAssetsPath;
        }

        /// <summary>
        /// Yields only the base manifest path with no DLC suffix, so asset-bundle initialization
        /// reads that one manifest.
        /// </summary>
        public static IEnumerable<string> GetGameSceneFilesEnumeration()
        {
            yield return GetGameSceneFilePath();
        }

        /// <summary>
        /// Returns the file path that the game scene manifest can be found in with the given dlc name
        /// </summary>
        public static string GetGameSceneFilePath(string dlcName = null)
        {
            // Builds the file name from the scenes-list key: with no dlcName the result is
            // "<streamingAssetsPath>/gameScenes.json", and with dlcName "extra" it is
            // "<streamingAssetsPath>/gameScenes.extra.json".
            string suffix = jsonKeyForScenesList;
            if (!string.IsNullOrEmpty(dlcName))
            {
                suffix = suffix + "." + dlcName;
            }
            suffix = suffix + ".json";

            // Backslashes are replaced so the returned path uses only forward slashes, whatever
            // separator Path.Combine inserted.
            string path = Path.Combine(GetGameSceneFilesPath(), suffix).Replace('\\', '/');
            return path;
        }


        /// <summary>
        /// Must run before any lookup, and calling it again discards all previous scenes and keys.
        /// The flag chooses the scene source and is kept in IsUsingAssetBundles.
        /// </summary>
        public static void Initialize(bool isAssetBundleBuild)
        {
            _persistentLevelName = string.Empty;
            _scenePathsList.Clear();

            if (isAssetBundleBuild)
            {
                IsUsingAssetBundles = true;
                AddScenesFromGameSceneFiles();
            }
            else
            {
                IsUsingAssetBundles = false;
                AddScenesFromBuildSettings();
            }

            _buildIndexByNames.Clear();

            // Each scene registers three lowercase keys. For "Assets/SuperLucky/Scenes/Hub.unity"
            // at position 4 the keys are "assets/superlucky/scenes/hub.unity", "hub" and
            // "superlucky/scenes/hub", all mapping to 4. Keys are set through the indexer, so when
            // two scenes share a key, such as the same file name in different folders, the later
            // scene's index wins.
            for (int i = 0; i < _scenePathsList.Count; ++i)
            {
                string scenePath = _scenePathsList[i].ToLowerInvariant();
                _buildIndexByNames[scenePath] = i;
                _buildIndexByNames[DeletePathNameExtension(GetLastPathNameComponent(scenePath))] = i;

                string displayName = ConvertScenePathToDisplayScenePath(scenePath);

                _buildIndexByNames[displayName] = i;
            }
        }

        /// <summary>
        /// Treats an empty scene list as uninitialized, logging an error and returning false in
        /// that case.
        /// </summary>
        private static bool ValidateInterfaceIsInitialized()
        {
            if (_scenePathsList.Count == 0)
            {
                DebugPlayful.LogError("GameScenesInterface doesn't appear to have been initialized");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes scenes in build-settings order, so list positions equal Unity's own build indices.
        /// </summary>
        private static void AddScenesFromBuildSettings()
        {
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; ++i)
            {
                string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
                _scenePathsList.Add(scenePath);
            }
        }

        private static void AddScenesFromGameSceneFiles()
        {
            foreach(string jsonPath in GetGameSceneFilesEnumeration())
            {
                AddScenesFromJson(jsonPath);
            }
        }

        /// <summary>
        /// Appends the manifest's scenes in array order, so their positions become build indices. A
        /// missing file, a read or parse exception, a root that is not an object, or a missing
        /// "gameScenes" key each logs and returns with the list unchanged.
        /// </summary>
        private static void AddScenesFromJson(string jsonPath)
        {
            if (!File.Exists(jsonPath))
            {
                DebugPlayful.LogErrorFormat("JSON file does not exist: {0}", jsonPath);
                return;
            }

            SimpleJSON.JSONNode mainNode = null;
            try
            {
                string jsonString = GameDB.LoadStringFromPath(jsonPath);
                mainNode = SimpleJSON.JSON.Parse(jsonString);
            }
            catch (Exception e)
            {
                DebugPlayful.LogException(e);
                return;
            }

            SimpleJSON.JSONClass mainObject = mainNode.AsObject;
            if (mainObject == null)
            {
                DebugPlayful.LogErrorFormat("Failed to parse JSON for adding scenes: {0}", jsonPath);
                return;
            }

            SimpleJSON.JSONArray sceneArray = null;
            // Keys are compared exactly and case-sensitively, and the scan stops at the first
            // match.
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> node in mainObject)
            {
                if (node.Key == jsonKeyForScenesList)
                {
                    sceneArray = node.Value.AsArray;

                    break;
                }
            }

            if (sceneArray == null)
            {
                DebugPlayful.LogErrorFormat("Failed to find {0} node: {1}", jsonKeyForScenesList, jsonPath);
                return;
            }

            foreach (SimpleJSON.JSONNode node in sceneArray)
            {
                // Each element's string value is appended as is, and duplicates stay as separate
                // entries with separate indices.
                _scenePathsList.Add(node.Value);
            }
        }

        /// <summary>
        /// The lookup is case-insensitive because both the stored keys and the query are
        /// lowercased. "Assets/SuperLucky/Scenes/Hub.unity", "hub" and "SuperLucky/Scenes/Hub" all
        /// resolve to the same index. Returns -1 when nothing matches; a null argument throws
        /// NullReferenceException from ToLowerInvariant.
        /// </summary>
        public static int GetBuildIndexByScenePath(string searchScenePath)
        {
            ValidateInterfaceIsInitialized();

            int buildIndex;
            if (_buildIndexByNames.TryGetValue(searchScenePath.ToLowerInvariant(), out buildIndex))
            {
                return buildIndex;
            }

            return INVALID_INDEX;
        }

        /// <summary>
        /// Full asset paths lose both their extension and their leading "Assets" folder, so
        /// "assets/levels/a.unity" becomes "levels/a". The prefix test ignores case because
        /// Initialize passes lowercased paths. Any other path loses only its extension.
        /// </summary>
        private static string ConvertScenePathToDisplayScenePath(string scenePath)
        {
            const string kFullAssetPathStart = "Assets/";
            if (scenePath.StartsWith(kFullAssetPathStart, StringComparison.OrdinalIgnoreCase))
            { // The full path.
                return DeleteFirstPathNameComponent(DeletePathNameExtension(scenePath));
            }

            // This is just the display name (and may have an extension we don't care about).
            return DeletePathNameExtension(scenePath);
        }

        /// <summary>
        /// Returns everything after the first slash, so "a/b/c" gives "b/c". A path with no slash
        /// gives an empty string, not the input.
        /// </summary>
        private static string DeleteFirstPathNameComponent(string pathName)
        {
            int indexOfFirstSlash = pathName.IndexOf(kPathNameSeparator);
            if (indexOfFirstSlash < 0)
            {
                return string.Empty;
            }

            return pathName.Substring(startIndex: 1 + indexOfFirstSlash, length: pathName.Length - 1 - indexOfFirstSlash);
        }

        /// <summary>
        /// Removes a dot only when it lies in the last path component: "levels/a.unity" gives
        /// "levels/a", while "v1.2/scene" comes back unchanged because its last dot precedes the
        /// last slash.
        /// </summary>
        private static string DeletePathNameExtension(string pathName)
        {
            int indexOfLastSlash = pathName.LastIndexOf(kPathNameSeparator);
            int indexOfLastDot = pathName.LastIndexOf('.');

            if (indexOfLastDot >= 0)
            {
                if (indexOfLastSlash == -1 || indexOfLastDot > indexOfLastSlash)
                {
                    return pathName.Substring(0, indexOfLastDot);
                }
            }

            return pathName;
        }

        /// <summary>
        /// Scans backwards for the last slash and returns what follows it, so "a/b/c.unity" gives
        /// "c.unity". A trailing slash yields an empty string, and a path with no slash is returned
        /// whole.
        /// </summary>
        private static string GetLastPathNameComponent(string pathName)
        {
            int length = pathName.Length;
            for (int index = 0; index < length; ++index)
            {
                if (pathName[length - index - 1] == kPathNameSeparator)
                {
                    return pathName.Substring(startIndex: length - index);
                }
            }
            return pathName;
        }

        /// <summary>
        /// Returns null for any index outside the list, including the -1 returned by a failed
        /// lookup.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            ValidateInterfaceIsInitialized();

            if (buildIndex < 0 || buildIndex >= _scenePathsList.Count)
            {
                return null;
            }

            return _scenePathsList[buildIndex];
        }

        /// <summary>
        /// Counts the scenes from whichever source Initialize used, manifest or build settings.
        /// </summary>
        public static int SceneCountInBuildSettings
        {
            get
            {
                ValidateInterfaceIsInitialized();
                return _scenePathsList.Count;
            }
        }

        /// <summary>
        /// Resolves the active scene through its path. In manifest builds it is found only if that
        /// path, its file name or its display path was registered as a key.
        /// </summary>
        public static int LoadedLevelIndex
        {
            get
            {
                Scene scene = SceneManager.GetActiveScene();
                if (!scene.IsValid())
                {
                    return INVALID_INDEX; // No scene is loaded.
                }

                
                return GetBuildIndexByScenePath(scene.path);
            }
        }

        /// <summary>
        /// Each pattern is unanchored and captures 1 to 30 characters as the variant part. Entries
        /// are tried in array order, and the first equality or match wins.
        /// </summary>
        private static KeyValuePair<Regex, string>[] _containersByScenePrefix = new[] {
                new KeyValuePair<Regex, string> (new Regex(@"MG_SlidingBlock_(.{1,30})"), "MG_SlidingBlock_Container"),
                new KeyValuePair<Regex, string> (new Regex(@"MG_Marble_(.{1,30})_Intro"), "MG_Marble_Intro_Container"),
                new KeyValuePair<Regex, string> (new Regex(@"MG_Marble_(.{1,30})_Outro"), "MG_Marble_Outro_Container")
        };

        /// <summary>
        /// "MG_SlidingBlock_Ice" yields "MG_SlidingBlock_Container", and "MG_Marble_Ice_Intro"
        /// yields "MG_Marble_Intro_Container". A container name, or a name matching no pattern, is
        /// returned unchanged.
        /// </summary>
        public static string GetSceneName(string desiredLevel)
        {
            for (int i = 0; i < _containersByScenePrefix.Length; ++i)
            {
                var entry = _containersByScenePrefix[i];

                if (desiredLevel.Equals(entry.Value))
                {
                    return desiredLevel;
                }

                Match match = entry.Key.Match(desiredLevel);
                if (match.Success)
                {
                    return entry.Value;
                }
            }

            return desiredLevel;
        }

        /// <summary>
        /// Returns the captured variant, so "MG_Marble_Ice_Outro" gives "Ice" because only the
        /// third pattern matches it. A container name or a non-matching name comes back whole.
        /// </summary>
        public static string GetConfiguredSceneSuffix(string desiredLevel)
        {
            for (int i = 0; i < _containersByScenePrefix.Length; ++i)
            {
                var entry = _containersByScenePrefix[i];

                if (desiredLevel.Equals(entry.Value))
                {
                    return desiredLevel;
                }

                Match match = entry.Key.Match(desiredLevel);
                if (match.Success && match.Groups.Count > 1)
                {
                    return match.Groups[1].Value;
                }
            }

            return desiredLevel;
        }

        /// <summary>
        /// "Assets/Scenes/Hub.unity" gives "Hub".
        /// </summary>
        public static string GetSceneNameFromScenePath(string scenePath)
        {
            return DeletePathNameExtension(GetLastPathNameComponent(scenePath));
        }

        /// <summary>
        /// The value stays in effect until the next Initialize empties it.
        /// </summary>
        public static void SetPersistentLevelName(string persistentLevelName)
        {
            _persistentLevelName = persistentLevelName;
        }

        public enum SceneType
        {
            Hub,
            Level,
            Invalid
        }

        /// <summary>
        /// Strips the base scenes folder with a case-sensitive replace, then tries the hub pattern
        /// before the level pattern. "Assets/SuperLucky/Scenes/Chapter2_Hub_Main.unity" becomes
        /// "Chapter2_Hub_Main.unity" and returns Hub with chapterIndex 1.
        /// "Assets/SuperLucky/Scenes/worlds/Chapter 3/L1.unity" returns Level with chapterIndex 2.
        /// Invalid leaves chapterIndex at -1.
        /// </summary>
        public static SceneType GetSceneTypeAndChapterIndex(string scenePath, out int chapterIndex)
        {
            string displayName = scenePath.Replace(ScenesBasePath, "");
            if (TryGetChapterHub(displayName, out chapterIndex))
            {
                return SceneType.Hub;
            }

            if (TryGetLevelChapterIndex(displayName, out chapterIndex))
            {
                return SceneType.Level;
            }

            return SceneType.Invalid;
        }

        public static readonly Regex ChapterHubRegex = new Regex(@"^Chapter(\d+)_Hub_", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public static readonly Regex LevelIndexRegex = new Regex(@"^worlds/Chapter\s(\d+)/", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// The chapter number in the name is 1-based and is converted to a 0-based index. When
        /// there is no match, chapterIndex is -1.
        /// </summary>
        public static bool TryGetChapterHub(string displayName, out int chapterIndex)
        {
            Match match = ChapterHubRegex.Match(displayName);
            if (match != Match.Empty)
            {
                chapterIndex = int.Parse(match.Groups[1].Value) - 1;
                return true;
            }

            chapterIndex = -1;
            return false;
        }

        /// <summary>
        /// Expects the display path to begin with "worlds/Chapter &lt;n&gt;/", ignoring case, and
        /// converts n to a 0-based index.
        /// </summary>
        public static bool TryGetLevelChapterIndex(string displayName, out int chapterIndex)
        {
            Match match = LevelIndexRegex.Match(displayName);
            if (match != Match.Empty)
            {
                chapterIndex = int.Parse(match.Groups[1].Value) - 1;
                return true;
            }

            chapterIndex = -1;
            return false;
        }


        /// <summary>
        /// Positions in this list are the build indices that every lookup returns.
        /// </summary>
        private static List<string> _scenePathsList = new List<string>();
        /// <summary>
        /// Holds the lowercase full-path, file-name and display-path keys added by Initialize.
        /// </summary>
        private static Dictionary<string, int> _buildIndexByNames = new Dictionary<string, int>();
        /// <summary>
        /// Serves both as the JSON key of the scenes array and as the manifest file-name prefix.
        /// </summary>
        public const string jsonKeyForScenesList = "gameScenes";

        private const string ScenesBasePath = "Assets/SuperLucky/Scenes/";
        private static string _persistentLevelName;
        private const int INVALID_INDEX = -1;
        private const char kPathNameSeparator = '/';
    }
}
