/*
 * Loads the game's Unity asset bundles and answers asset lookups from them, falling back to
 * Resources.Load when a bundle does not hold the asset. A startup coroutine first loads the font
 * bundle. Then, for each release tag, it loads the texture, playable, animation-clip and shader
 * mega bundles and the always-loaded bundle, and indexes that bundle's assets into two static
 * dictionaries: one keyed by trimmed asset path and one keyed by every ancestor directory. The
 * Load and LoadAll overloads read those dictionaries only after that coroutine has finished. Scene
 * bundles are loaded on demand per level and cached until they are unloaded in bulk, while effect
 * prefabs found during indexing are registered with PrefabPooler and wired to return to the pool
 * instead of being destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.UI;
using Playful.Superlucky.Effects;
using Playful.Unity.Debug;
using Playful.Unity.Utility;
using UnityEngine;
using UnityEngine.AssetBundles;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Playful.SuperLucky;
using Playful.SuperLucky.Global;

namespace Playful.Unity.Storage
{
   /// <summary>
   /// Everything here is static, so the bundles, dictionaries and flags are shared by every caller
   /// for the whole session.
   /// </summary>
   public static class ResourceLoader
   {
      /// <summary>
      /// Scene bundle files are named with this prefix plus the lowercased level base name, and
      /// names that start with it never receive a release tag.
      /// </summary>
      public const string SceneBundlePrefix = "scenes-";
      /// <summary>
      /// Joins a base bundle name to its lowercased release tag, e.g. "mega_textures" with tag
      /// "Summer" gives "mega_textures_summer".
      /// </summary>
      private const string _releaseTagSeparator = "_";
      public const string _alwaysLoadedBundleName = "alwaysloaded";
      private const string alwaysLoadedFolderName = "AlwaysLoaded";
      private const string hackForNsp2FolderName = "HackBundle";
      public const string _megaFontsBundleName = "mega_fonts";
      public const string _megaTexturesBundleName = "mega_textures";
      public const string _megaAnimationClipsBundleName = "mega_animation_clips";
      public const string _megaShadersBundleName = "mega_shaders";
       public const string _megaPlayablesBundleName = "mega_playables";
      public const string _hackBundleForNsp2Name = "hackbundle";

      /// <summary>
      /// SetBackgroundLoadingPriority applies one of these priorities for each
      /// BackgroundLoadingPriorityMode; because they are public static fields, they can be changed
      /// before a mode is set.
      /// </summary>
      public static ThreadPriority backgroundLoadingPriorityDefault = ThreadPriority.Normal;
      public static ThreadPriority backgroundLoadingPriorityForInitialBundlesLoad = ThreadPriority.Low;
      public static ThreadPriority backgroundLoadingPriorityForLoadNextLevel = ThreadPriority.Low;
      
      /// <summary>
      /// Set by LoadMegaFontBundle. LoadFont reads from it first and falls back to Resources when
      /// it is null or holds no loaded bundle.
      /// </summary>
      private static MegaAssetBundle _megaBundleForFonts;
      /// <summary>
      /// Holds effect prefabs gathered from LinkedEffectSetup components while the always-loaded
      /// bundle is indexed; ResetEffectPooling registers each of them with PrefabPooler.
      /// </summary>
      private static List<GameObject> _pooledEffectPrefabs = new List<GameObject>();
       
      /// <summary>
      /// Set when the always-loaded bundle fails to open. Nothing in this class clears it, so
      /// NeedsToLoadAllAssets and LoadAssetBundlesAsync stay off for the rest of the session.
      /// </summary>
      private static bool _failedToLoadBundle = false;
      /// <summary>
      /// True while LoadAssetBundlesAsync runs. UsingBundle returns false during that time, so
      /// lookups go straight to Resources.
      /// </summary>
      private static bool _bundleIsLoading = false;
      /// <summary>
      /// A per-call flag: ReportLoadAttempt clears it, a bundle miss sets it, and
      /// ReportFailedToLoadInBundle reads it to decide whether to log.
      /// </summary>
      private static bool _failedToLoadFromBundle = false;

      /// <summary>
      /// The most recent always-loaded bundle that opened; a non-null value means the initial load
      /// has run.
      /// </summary>
      private static AssetBundle _alwaysLoadedBundle = null;
      /// <summary>
      /// Scene bundles keyed by the exact level name passed to LoadSceneBundle, using the default
      /// case-sensitive comparer.
      /// </summary>
      private static Dictionary<string, SceneAssetBundle> _loadedSceneBundles = new Dictionary<string, SceneAssetBundle>(2);
      /// <summary>
      /// Unique assets collected by LoadAndCacheAllAssetsSequence from a loaded mega bundle.
      /// </summary>
      private static readonly HashSet<Object> _cachedAssets = new HashSet<Object>();

      /// <summary>
      /// Maps a trimmed, extension-less asset path to its asset. LoadAssetBundlesAsync creates it
      /// with a case-insensitive comparer, and it is null until then.
      /// </summary>
      private static Dictionary<string, Object> _assetDictionary;
      /// <summary>
      /// Maps a lowercased directory path to every asset beneath it at any depth. It uses the
      /// default comparer, so FindAssetsInBundle lowercases its key before looking it up.
      /// </summary>
      private static Dictionary<string, List<Object>> _assetsInPathDictionary;

      /// <summary>
      /// While true, every Load and LoadAll overload tries Resources after a bundle miss, or
      /// whenever bundles are not in use.
      /// </summary>
      private static bool _useResourcesLoadAsBackup = true;
      /// <summary>
      /// Gate for CacheLoadedAssets; while this is false, that method returns at once.
      /// </summary>
      private static bool _cacheLoadedAssetsEnabled = false;

      /// <summary>
      /// Lowercase substrings that ResetEffectPooling matches against prefab names to pick a pool
      /// size; a match in DoNotPoolEffects skips registration entirely.
      /// </summary>
      private static readonly string[] PreWarmEffectsLarge = new string[] { "smokepuff3d", "bomb_explosion", "projectiledie" };
      private static readonly string[] PreWarmEffectsMedium = new string[] { "fx_luck", "burrow_", "muddecal", "diveeffect" };
      private static readonly string[] DoNotPoolEffects = new string[] { "timelinequestcomplete" };

      /// <summary>
      /// Checks the file system on every call through CheckBundleFileExists, and needs the file to
      /// be present as well as the bundle to be loaded.
      /// </summary>
      public static bool FontBundleExistsAndLoaded()
      {
         return _megaBundleForFonts != null && _megaBundleForFonts.CheckBundleFileExists() && _megaBundleForFonts.Bundle != null;
      }

      /// <summary>
      /// A no-op once the font bundle is loaded. Otherwise a new bundle object is built and loaded,
      /// and FontManager.Initialize runs even if the load set LoadFailed, because LoadFont can
      /// still fall back to Resources.
      /// </summary>
      public static void LoadMegaFontBundle()
      {
         if (FontBundleExistsAndLoaded())
         {
            return;
         }

         _megaBundleForFonts = new MegaAssetBundle(_megaFontsBundleName, releaseTag: null);
         _megaBundleForFonts.Load();
         FontManager.Initialize();
      }

      /// <summary>
      /// Shared state for one loaded bundle: subclasses set BundleName and Bundle, and Dispose
      /// releases the Unity bundle.
      /// </summary>
      public abstract class AssetBundleDefinitionBase : IDisposable
      {
         protected AssetBundleDefinitionBase()
         {
         }

         public string BundleName { get; protected set; }
         public DownloadableContentStateManager.DlcPackageId DlcId { get; protected set; }
         public bool UnloadAllOnDispose { get; set; }

         public AssetBundle Bundle { get; protected set; }

         public bool LoadFailed { get; protected set; }

         /// <summary>
         /// A second call does nothing because Bundle is set to null. When UnloadAllOnDispose is
         /// true, Unity's Unload(true) also destroys objects already loaded from the bundle; when
         /// false, those objects stay alive.
         /// </summary>
         public void Dispose()
         {
            if (Bundle != null)
            {
               EventLog.Info("{0}.Unload({1})", BundleName, UnloadAllOnDispose);
               Bundle.Unload(UnloadAllOnDispose);
               Bundle = null;
            }
         }
      }

      public class MegaAssetBundle : AssetBundleDefinitionBase
      {
         /// <summary>
         /// The stored BundleName already includes the release tag, so BundlePath points straight
         /// at the tagged file.
         /// </summary>
         public MegaAssetBundle(string bundleName, string releaseTag, bool unloadAllOnDispose = false)
         {
            BundleName = BuildBundleNameForRelease(bundleName, releaseTag);
            UnloadAllOnDispose = unloadAllOnDispose;
         }

         public string BundlePath
         {
            get
            {
               return Path.Combine(UnityEngine.AssetBundles.Utility.GetAssetBundlesPath(), BundleName);
            }
         }

         public bool CheckBundleFileExists()
         { 
             var bundlePath = BundlePath;
             return File.Exists(bundlePath);
         }
         
         /// <summary>
         /// Returns early when already loaded, so Load can be called repeatedly. A missing file, or
         /// a null result from AssetBundle.LoadFromFile, leaves Bundle null and sets LoadFailed;
         /// only the second case is logged.
         /// </summary>
         private void LoadBundle()
         {
            if (Bundle != null)
            {
               return;
            }

            LoadFailed = false;

            var stopwatch = new Stopwatch();
            var bundlePath = BundlePath;
            if (!File.Exists(bundlePath))
            {
               LoadFailed = true;
               return;
            }

            stopwatch.Start();
            var loaded = AssetBundle.LoadFromFile(bundlePath);
            stopwatch.Stop();
            if (loaded == null)
            {
               DebugPlayful.LogErrorFormat("Failed to load bundle: {0}", bundlePath);
               LoadFailed = true;
               return;
            }

            Bundle = loaded;
         }

         public void Load()
         {
            LoadBundle();
         }
      }

      /// <summary>
      /// Holds the bundle for one level's scene. Disposing it unloads every object loaded from it,
      /// since the constructor sets UnloadAllOnDispose.
      /// </summary>
      private class SceneAssetBundle : AssetBundleDefinitionBase
      {
         public SceneAssetBundle()
         {
            SetLevelName(null);
            UnloadAllOnDispose = true;
         }

         public string LevelName { get; private set; }

         public string SceneToLoadFromBundle { get; private set; }

         /// <summary>
         /// Derives BundleName from the level name, e.g. "Levels/Forest.unity" gives base "forest"
         /// and bundle "scenes-forest". A null or empty level name sets BundleName to null.
         /// </summary>
         public void SetLevelName(string levelName)
         {
            LevelName = levelName;
            string bundleName = null;
            if (!string.IsNullOrEmpty(LevelName))
            {
               var levelBaseName = GetLevelBaseName(levelName);
               bundleName = GetLevelBundleName(levelBaseName);
            }
            BundleName = bundleName;
         }

         /// <summary>
         /// Matches only when a level is set, its bundle is loaded, and the two names agree
         /// ignoring case.
         /// </summary>
         public bool IsAlreadyLoaded(string desiredLevelName)
         {
            return !string.IsNullOrEmpty(LevelName) && Bundle != null && string.Compare(LevelName, desiredLevelName, StringComparison.OrdinalIgnoreCase) == 0;
         }

         /// <summary>
         /// Opens the file synchronously as the mega bundle does, then records the bundle's first
         /// scene path as SceneToLoadFromBundle. When the bundle reports no scene paths, that
         /// property stays null but the bundle is still kept.
         /// </summary>
         private void LoadBundle()
         {
            if (Bundle != null)
            {
               return;
            }

            LoadFailed = false;
            SceneToLoadFromBundle = null;

            var stopwatch = new Stopwatch();
            var bundlePath = Path.Combine(UnityEngine.AssetBundles.Utility.GetAssetBundlesPath(), BundleName);
            if (!File.Exists(bundlePath))
            {
               LoadFailed = true;
               return;
            }

            stopwatch.Start();
            var loaded = AssetBundle.LoadFromFile(bundlePath);
            stopwatch.Stop();
            if (loaded == null)
            {
               DebugPlayful.LogErrorFormat("Failed to load {0} bundle: {1}", BundleName, bundlePath);
               LoadFailed = true;
               return;
            }

            var scenePaths = loaded.GetAllScenePaths();
            if (scenePaths != null && scenePaths.Length >= 1)
            {
               SceneToLoadFromBundle = scenePaths[0];
            }
            else
            {
               DebugPlayful.LogErrorFormat("GetAllScenePaths return an unexpected value for '{0}'", bundlePath);
            }

            if (Bundle != null)
            {
               Bundle.Unload(false);
            }

            Bundle = loaded;
         }

         public void Load()
         {
            LoadBundle();
         }
      }

      /// <summary>
      /// Scene bundle names come back unchanged. Other names get the separator and the lowercased
      /// tag only when a tag is given, so "mega_shaders" with a null tag stays "mega_shaders".
      /// </summary>
      public static string BuildBundleNameForRelease(string baseBundleName, string releaseTag)
      {
         var output = baseBundleName;
         if (output.StartsWith(SceneBundlePrefix))
         {
            return output; // don't add release tags to scene bundles
         }
         
         if (!string.IsNullOrEmpty(releaseTag))
         {
            output = output + _releaseTagSeparator + releaseTag.ToLowerInvariant();
         }

         return output;
      }

      /// <summary>
      /// The returned object owns the loaded Unity bundle; its LoadFailed tells whether the file
      /// was missing or failed to open.
      /// </summary>
      public static MegaAssetBundle LoadMegaBundleForRelease(string releaseTag, string baseBundleName)
      {
         var toLoad = new MegaAssetBundle(baseBundleName, releaseTag); 
         toLoad.Load();
         return toLoad;
      }

      /// <summary>
      /// Removes the directory and extension and lowercases the rest, so the scene bundle name does
      /// not depend on the level name's case.
      /// </summary>
      public static string GetLevelBaseName(string levelName)
      {
         return Path.GetFileNameWithoutExtension(levelName).ToLowerInvariant();
      }

      public static string GetLevelBundleName(string levelBaseName)
      {
         return SceneBundlePrefix + levelBaseName;
      }

      ///<summary>
      ///      helper function to parse the name of a filename for a bundle aka the base name + the release tag.
      ///      This just parses the string, it does not actually touch the file system.
      /// </summary>
      /// <param name="bundlePath">path to the bundle.  only the filename is used by this function.</param>
      /// <returns>returns true if bundleBase and bundleReleaseTag were able to be parsed from bundlePath</returns>
      public static bool InitializeBundleAndReleaseNames(string bundlePath, out string bundleBase, out string bundleReleaseTag)
      {
         // Only the file name is used; it is matched case-insensitively against the known base
         // names in the order below.
         var bundleFileName = Path.GetFileName(bundlePath);

         bundleBase = null;
         bundleReleaseTag = null;
         if (bundleFileName.StartsWith(SceneBundlePrefix, StringComparison.OrdinalIgnoreCase))
         {
            bundleBase = bundleFileName;
         }
         else if (bundleFileName.StartsWith(_alwaysLoadedBundleName, StringComparison.OrdinalIgnoreCase))
         {
            bundleBase = _alwaysLoadedBundleName;
         }
         else if (bundleFileName.StartsWith(_megaTexturesBundleName, StringComparison.OrdinalIgnoreCase))
         {
            bundleBase = _megaTexturesBundleName;
         }
         else if (bundleFileName.StartsWith(_megaPlayablesBundleName, StringComparison.OrdinalIgnoreCase))
         {
            bundleBase = _megaPlayablesBundleName;
         }
         else if (bundleFileName.StartsWith(_megaAnimationClipsBundleName, StringComparison.OrdinalIgnoreCase))
         {
            bundleBase = _megaAnimationClipsBundleName;
         }
         else if (bundleFileName.StartsWith(_megaShadersBundleName, StringComparison.OrdinalIgnoreCase))
         {
            bundleBase = _megaShadersBundleName;
         }
         
         // The tag starts one separator past the base name, e.g. for "mega_textures_summer" the
         // base length is 13, the start is 14 and the length is 20-14=6, giving "summer". For
         // "alwaysloaded" with no tag the length is 12-13=-1, so the tag stays null.
         if (bundleBase != null)
         {
            // try to strip off the release tag if there is one.  ie: "Environment" vs "Environment_EternalHunt"
            var releaseTagStart = bundleBase.Length;
            releaseTagStart += _releaseTagSeparator.Length;
            var releaseTagLength = bundleFileName.Length;
            releaseTagLength -= releaseTagStart;
            if (releaseTagLength > 0)
            {
               bundleReleaseTag = bundleFileName.Substring(releaseTagStart, releaseTagLength);
            }
         }

         // A scene bundle's base is the whole file name, which leaves no room for a tag, so this
         // returns false for scene bundles. It also returns false for a name that matched no known
         // base or has no tag text.
         return bundleBase != null && bundleReleaseTag != null;
      }

      /// <summary>
      /// When GameConfiguration.DisableBackgroundLoadingThreadPriorityTweaks is set,
      /// Application.backgroundLoadingPriority is left as it is; a mode outside the three cases
      /// below also leaves it unchanged.
      /// </summary>
      public static void SetBackgroundLoadingPriority(BackgroundLoadingPriorityMode mode)
      {
          if (GameConfiguration.DisableBackgroundLoadingThreadPriorityTweaks)
          {
              return;
          }
          
         var lastBackgroundLoadingPriority = Application.backgroundLoadingPriority;
         switch (mode)
         {
            case BackgroundLoadingPriorityMode.Default:
               Application.backgroundLoadingPriority = backgroundLoadingPriorityDefault;
               break;
            case BackgroundLoadingPriorityMode.InitialBundlesLoad:
               Application.backgroundLoadingPriority = backgroundLoadingPriorityForInitialBundlesLoad;
               break;
            case BackgroundLoadingPriorityMode.LoadNextLevel:
               Application.backgroundLoadingPriority = backgroundLoadingPriorityForLoadNextLevel;
               break;
         }
      }
     
      private static void LoadAndCacheAllAssets(MegaAssetBundle toLoad)
      {
         StaticCoroutine.Do(LoadAndCacheAllAssetsSequence(toLoad));
      } 

      /// <summary>
      /// Adds every asset of an already loaded mega bundle to _cachedAssets, skipping any already
      /// present; a null bundle object or an unloaded bundle logs an error and stops. Completion is
      /// checked only every three seconds, so caching can finish up to three seconds after Unity's
      /// load does.
      /// </summary>
      private static IEnumerator LoadAndCacheAllAssetsSequence(MegaAssetBundle toLoad)
      {
         if (toLoad == null || toLoad.Bundle == null)
         {
            DebugPlayful.LogError("LoadAndCacheAllAssets called with null mega bundle, early out");
            yield break;
         }
         var stopwatch = new Stopwatch();
         stopwatch.Start();
         var loadAllOp = toLoad.Bundle.LoadAllAssetsAsync();
         while (!loadAllOp.isDone)
         {
            yield return new WaitForSeconds(3f);
         }

         var numCached = 0;
         foreach (var asset in loadAllOp.allAssets)
         {
            if (_cachedAssets.Contains(asset))
            {
               continue;
            }

            _cachedAssets.Add(asset);
            numCached++;
         }
         stopwatch.Stop();
      }
     
      /// <summary>
      /// Lowers the background loading priority for the initial load and restores the default only
      /// after the nested LoadAssetBundlesAsync has run to its end, because Unity waits on a
      /// yielded IEnumerator.
      /// </summary>
      public static IEnumerator LoadAssetsAsync(string bundlesFolder)
      {
         SetBackgroundLoadingPriority(BackgroundLoadingPriorityMode.InitialBundlesLoad);

         yield return LoadAssetBundlesAsync(); //only returns when Bundle is fully Loaded

         SetBackgroundLoadingPriority(BackgroundLoadingPriorityMode.Default);

         yield break;
      }

      /// <summary>
      /// True only before the first load attempt: it is false while loading, after a success, and
      /// permanently after the always-loaded bundle fails.
      /// </summary>
      public static bool NeedsToLoadAllAssets
      {
         get { return _alwaysLoadedBundle == null && !_bundleIsLoading && !_failedToLoadBundle; }
      }

      public static bool IsStillLoadingAllAssets
      {
         get { return _bundleIsLoading; }
      }
      
      /// <summary>
      /// Outside asset-bundle builds, the level name comes back unchanged so it can be loaded by
      /// name. In bundle builds the result is the scene path inside the level's bundle, or null if
      /// that bundle was missing, failed to open, or held no scene.
      /// </summary>
      public static string LoadSceneBundle(string levelName)
      {
          if (!GameConfiguration.IsAssetBundleBuild)
         {
            var loadLevelInResources = levelName;
            return loadLevelInResources;
         }

         SceneAssetBundle bundle = null;
         bool alreadyLoaded = _loadedSceneBundles.TryGetValue(levelName, out bundle);

         // A failed bundle is cached as well, so later calls with the same name return null
         // without retrying until UnloadAllLoadedSceneAssetBundles removes it. Keys are
         // case-sensitive, so names that differ only in case get separate entries.
         if (!alreadyLoaded)
         {
            bundle = new SceneAssetBundle();
            bundle.SetLevelName(levelName);
            bundle.Load();
            
            _loadedSceneBundles.Add(levelName, bundle);
         }

         var loadLevelInBundle = bundle.SceneToLoadFromBundle;
         return loadLevelInBundle;
      }

      /// <summary>
      /// Exceptions are matched against each bundle's LevelName with case-sensitive List.Contains;
      /// a null list unloads every scene bundle.
      /// </summary>
      public static void UnloadAllLoadedSceneAssetBundles(List<string> sceneNameExceptions = null)
      {
         var stopwatch = new Stopwatch();

         stopwatch.Start();

         var bundlesUnloaded = 0;
         var bundleNamesMarkedForRemoval = new List<string>();
         // Each bundle is disposed inside the loop, but its key is removed only after the loop,
         // because removing from a Dictionary during its foreach would throw.
         foreach (var bundlePair in _loadedSceneBundles)
         {
            // Only unload the scene if the scene is not in the exceptions list
            if (sceneNameExceptions == null || !sceneNameExceptions.Contains(bundlePair.Value.LevelName))
            {
               bundleNamesMarkedForRemoval.Add(bundlePair.Key);
               bundlePair.Value.Dispose();
            }
         }

         bundlesUnloaded = bundleNamesMarkedForRemoval.Count;
         for (var i = bundleNamesMarkedForRemoval.Count - 1; i >= 0; --i)
         {
            _loadedSceneBundles.Remove(bundleNamesMarkedForRemoval[i]);
         }

         stopwatch.Stop();
      }
   
      private static bool IsPoolableEffect(string path)
      {
          return false;
      }
      
      /// <summary>
      /// Opens the always-loaded bundle for one release tag asynchronously and indexes all its
      /// assets into _assetDictionary and _assetsInPathDictionary. It relies on
      /// LoadAssetBundlesAsync having created both dictionaries first.
      /// </summary>
      private static IEnumerator LoadAlwaysLoadedBundle(string releaseTag)
      {
         AssetBundle loaded = null;
         var stopwatch = new Stopwatch();

         var rootPath = UnityEngine.AssetBundles.Utility.GetAssetBundlesPath();
         var fullBundleName = _alwaysLoadedBundleName;
         if (!string.IsNullOrEmpty(releaseTag))
         {
            fullBundleName = fullBundleName + _releaseTagSeparator + releaseTag.ToLowerInvariant();
         }

         // The folder prefix removed from asset paths follows the same tag rule as the bundle
         // name, e.g. tag "Summer" trims up to "alwaysloaded_summer/".
         var alwaysLoadedFolderName = _alwaysLoadedBundleName;
         if (!string.IsNullOrEmpty(releaseTag))
         {
            alwaysLoadedFolderName = alwaysLoadedFolderName + _releaseTagSeparator + releaseTag.ToLowerInvariant();
         }

         var bundlePath = Path.Combine(rootPath, fullBundleName);
         stopwatch.Start();
         var loadBundleOp = AssetBundle.LoadFromFileAsync(bundlePath);
         while (!loadBundleOp.isDone)
         {
            yield return null;
         }

         loaded = loadBundleOp.assetBundle;
         stopwatch.Stop();
         // A failed open sets _failedToLoadBundle and clears _bundleIsLoading here, yet the
         // caller's loop still goes on to any later release tags.
         if (loaded == null)
         {
            DebugPlayful.LogErrorFormat("Failed to load bundle: : {0}", bundlePath);
            _failedToLoadBundle = true;
            _bundleIsLoading = false;
            yield break;
         }
         // Set before indexing starts, so NeedsToLoadAllAssets turns false as soon as the bundle
         // opens.
         _alwaysLoadedBundle = loaded;
         stopwatch.Reset();
         var assetPaths = loaded.GetAllAssetNames();
         if (assetPaths.Length > 0)
         {
            var elapsed0 = new TimeSpan(); // get trimmed paths
            var elapsed1 = new TimeSpan(); // load assets
            var elapsed2 = new TimeSpan(); // add assets
            var elapsed3 = new TimeSpan(); // load assets in path dictionary (slow)
            stopwatch.Start();
            // Each asset name is lowercased, cut to the part after the last folder prefix, and
            // stripped of its extension, e.g. ".../alwaysloaded/prefabs/hero.prefab" becomes
            // "prefabs/hero". A name without the prefix becomes null.
            var assetNames = new string[assetPaths.Length];
            for (var i = 0; i < assetPaths.Length; ++i)
            {
               assetNames[i] = GetTrimmedAssetPath(assetPaths[i].ToLowerInvariant(), alwaysLoadedFolderName + "/");
            }
            
            stopwatch.Stop();
            elapsed0 = stopwatch.Elapsed;

            stopwatch.Reset();

            stopwatch.Start();
            // Loads every object in the bundle in one operation, yielding one frame at a time
            // until it is done.
            var loadAllOp = loaded.LoadAllAssetsAsync();
            while (!loadAllOp.isDone)
            {
               yield return null;
            }
            var bundleAssets = loadAllOp.allAssets;
            stopwatch.Stop();
            elapsed1 = stopwatch.Elapsed;

            stopwatch.Reset();
            bool logAllAssets = false;
            if (logAllAssets)
            {
               for (var i = 0; i < bundleAssets.Length; ++i)
               {
                  if (i < assetNames.Length)
                  {
                     continue;
                  }
                  DebugPlayful.LogError("Found NO PATH for asset: " + bundleAssets[i].name);
               }
            }
            
            stopwatch.Start();
            var errantAssets = 0;
            var foundAssets = 0;
            bool logErrantAssets = true;
            // Names and objects are paired by array index. When an object's name differs from the
            // file name in its path, the mismatch is counted and logged, but the object is still
            // stored under that path; an index past the end of the names gets an empty path.
            for (var i = 0; i < bundleAssets.Length; ++i)
            {
               var assetPath = i < assetNames.Length ? assetNames[i] ?? string.Empty : string.Empty;
               var assetName=Path.GetFileName(assetPath);
               if (string.Compare(assetName, bundleAssets[i].name, StringComparison.OrdinalIgnoreCase) != 0)
               {
                  if(logErrantAssets)
                     DebugPlayful.LogErrorFormat("AssetBundle found errant asset who's object name doesn't match his file name: '{0}' vs '{1}'  (i: {2}  assetPath: '{3}')", bundleAssets[i].name, assetName, i, assetPath);
                  errantAssets++;
               }

               // Assets under gamefonts/resources are left out of both dictionaries and out of
               // foundAssets; fonts are read through LoadFont instead.
               if (assetPath.ToLower().Contains("gamefonts/resources"))
               {
                  continue;
               }

               if (string.IsNullOrEmpty(assetPath))
                  DebugPlayful.LogError("ResourceLoader: assetPath is null or empty");
               
               // The first time a path is seen, its object is stored and effect prefabs are
               // collected from its LinkedEffectSetup components. A repeated path replaces the
               // stored object when a release tag is set, so later tags in ReleaseTagNames
               // override earlier ones; with no tag, the repeat is logged and the first object is
               // kept.
               if (!_assetDictionary.TryGetValue(assetPath, out var dupAsset))
               {
                  _assetDictionary.Add(assetPath, bundleAssets[i]);

                  var go = bundleAssets[i] as GameObject;
                  if (go != null)
                  {
                     var customEffects = go.GetComponentsInChildren<LinkedEffectSetup>();
                     for (var j = 0; j < customEffects.Length; ++j)
                     {
                        var effect = customEffects[j];
                        if (effect.Setup == null || effect.Setup.Prefab == null)
                        {
                           continue;
                        }

                        _pooledEffectPrefabs.Add(effect.Setup.Prefab);
                     }

                     if (IsPoolableEffect(assetPath))
                     {
                        _pooledEffectPrefabs.Add(go);
                     }
                  }
               }
               else if (!string.IsNullOrEmpty(releaseTag))
               {
                  // if a release tag is set, then that asset need to replace the existing as it will override it
                  _assetDictionary[assetPath] = bundleAssets[i];
               }
               else
               {
                  DebugPlayful.LogError("ResourceLoader: Duplicate asset: " + assetPath);
               }

               // Adds the object to the list of every ancestor directory as Path.GetDirectoryName
               // returns them, e.g. "prefabs/fx/boom" goes under the directory for "prefabs/fx"
               // and the one for "prefabs". This also runs for repeated and overriding paths, so
               // one directory list can hold both objects for the same path.
               var currentPath = assetPath;
               if (!string.IsNullOrEmpty(currentPath))
               {
                  while (!string.IsNullOrEmpty(currentPath))
                  {
                     currentPath = Path.GetDirectoryName(currentPath);
                     if (string.IsNullOrEmpty(currentPath))
                     {
                        break;
                     }
                     List<Object> objectList;
                     var hashFound = _assetsInPathDictionary.TryGetValue(currentPath, out objectList);
                     if (hashFound)
                     {
                        objectList.Add(bundleAssets[i]);
                     }
                     else
                     {
                        objectList = new List<Object>();
                        objectList.Add(bundleAssets[i]);
                        _assetsInPathDictionary.Add(currentPath, objectList);
                     }
                  }

                  foundAssets++;
               }
            }
            // Remove duplicates from this list
            _pooledEffectPrefabs = _pooledEffectPrefabs.Distinct().ToList();
            
            stopwatch.Stop();
            elapsed3 = stopwatch.Elapsed;

            stopwatch.Reset();

            if (errantAssets > 0)
            {
               DebugPlayful.LogErrorFormat("ResourceLoader: found a total of {0} errant assets.  Look above for specifics", errantAssets);
            }

            // Only stored, non-empty paths count as found, so paths skipped as fonts or left empty
            // make this count differ from the number of names.
            if (assetPaths.Length != foundAssets)
            {
               DebugPlayful.LogError("ResourceLoader: Mismatch between asset names and found asset objects! Paths: " + assetPaths.Length + " Found assets: " + foundAssets);
            }

            TimeSpan elapsedTotal = elapsed0 + elapsed1 + elapsed2 + elapsed3;
         }
      }

      /// <summary>
      /// A null or empty path returns null without logging. Otherwise the font bundle is tried
      /// first, then Resources, and a miss in both is logged.
      /// </summary>
      public static T LoadFont<T>(string path) where T : Object
      {
         if (string.IsNullOrEmpty(path))
         {
            return null;
         }

         T output = null;
         if (_megaBundleForFonts != null && _megaBundleForFonts.Bundle != null)
         {
            output = _megaBundleForFonts.Bundle.LoadAsset<T>(path);
         }

         if (output == null)
         {
            output = Resources.Load<T>(path);
         }

         if (output == null)
         {
            DebugPlayful.LogErrorFormat("Font not found, returning null: {0}", path);
         }

         return output;
      }

      /// <summary>
      /// The guard lets only one load run, and none after a success or a failure. Both dictionaries
      /// are created fresh before any bundle opens, so indexing has somewhere to add entries. For
      /// each release tag, the four mega bundles open synchronously and the always-loaded bundle is
      /// awaited before the next tag, which fixes the override order.
      /// </summary>
      private static IEnumerator LoadAssetBundlesAsync()
      {
         if (_alwaysLoadedBundle != null || _failedToLoadBundle || _bundleIsLoading)
         {
            yield break;
         }
         _bundleIsLoading = true;
         
         _assetDictionary = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
         _assetsInPathDictionary = new Dictionary<string, List<Object>>();
         LoadMegaFontBundle();
         foreach (var releaseTag in ReleaseTagManager.Instance.ReleaseTagNames)
         {
            LoadMegaBundleForRelease(releaseTag, _megaTexturesBundleName);
            LoadMegaBundleForRelease(releaseTag, _megaPlayablesBundleName);

            LoadMegaBundleForRelease(releaseTag, _megaAnimationClipsBundleName);
            LoadMegaBundleForRelease(releaseTag, _megaShadersBundleName);
            
            yield return LoadAlwaysLoadedBundle(releaseTag);
         }
         _bundleIsLoading = false;
      }

      /// <summary>
      /// Needs _assetDictionary to exist, so LoadAssetBundlesAsync must have started. Only
      /// GameObject assets reach CacheTexturesAndEffects; other assets arrive there as null.
      /// </summary>
      public static void CacheLoadedAssets()
      {
         if (!_cacheLoadedAssetsEnabled)
         {
            return;
         }

         foreach (var asset in _assetDictionary.Values)
         {
            CacheTexturesAndEffects(asset as GameObject);
         }
      }

      /// <summary>
      /// Uses the last occurrence of the folder, so the innermost folder with that name wins, e.g.
      /// "assets/alwaysloaded/ui/icon.png" with "alwaysloaded/" gives "ui/icon". A path without the
      /// folder is logged and returns null.
      /// </summary>
      private static string GetTrimmedAssetPath(string assetPath, string parentFolder)
      {
         var slashLength = 0;
         var index = assetPath.LastIndexOf(parentFolder);
         if (index >= 0)
         {
            slashLength = parentFolder.Length;
         }
         if (index >= 0)
         {
            index += slashLength;
            var outWithExt = assetPath.Substring(index);
            var output = Path.ChangeExtension(outWithExt, null);
            return output.ToLowerInvariant();
         }

         DebugPlayful.LogError("ResourceLoader: GetTrimmedAssetPath failed for find base path for: " + assetPath);
         return null;
      }

      /// <summary>
      /// True only once the dictionary exists and loading has finished; the path argument is not
      /// consulted.
      /// </summary>
      private static bool UsingBundle(string path = "")
      {
        
          if (_assetDictionary == null || _bundleIsLoading)
         {
            return false;
         }
         var usingBundle = true;
         return usingBundle && _assetDictionary != null && !_bundleIsLoading;
      }

      /// <summary>
      /// Because the dictionary compares case-insensitively, "Prefabs/Hero" finds "prefabs/hero";
      /// the path is expected without an extension.
      /// </summary>
      private static Object FindAssetInBundle(string path)
      {
         Object output;
         var found = _assetDictionary.TryGetValue(path, out output);
         if (!found)
         {
            return null;
         }
         return output;
      }

      /// <summary>
      /// Returns the stored list itself when found, so callers copy it before handing it out, as
      /// LoadAll does with ToArray. A miss returns a new empty list.
      /// </summary>
      private static List<Object> FindAssetsInBundle(string path)
      {
         List<Object> output;
         if (!_assetsInPathDictionary.TryGetValue(path.ToLowerInvariant(), out output))
         {
            output = new List<Object>();
         }
         return output;
      }

      /// <summary>
      /// A null or empty path returns null without reporting anything. The bundle is checked first,
      /// and a miss sets the failure flag; Resources is then tried if enabled, and
      /// ReportFailedToLoadInBundle logs only when the bundle was consulted and missed.
      /// </summary>
      public static Object Load(string path)
      {
         if (string.IsNullOrEmpty(path))
         {
            return null;
         }
         ReportLoadAttempt(path);
         if (UsingBundle(path))
         {
            var result = FindAssetInBundle(path);
            if (result != null)
            {
                 return result;
            }
            _failedToLoadFromBundle = true;
         }
         
         Object output = null;
         if (_useResourcesLoadAsBackup)
         {
            output = Resources.Load(path);
         }
         ReportFailedToLoadInBundle(path, output != null);
         return output;
      }

      /// <summary>
      /// A bundle hit counts only if the object is an instance of the requested type; any other
      /// object is treated as a miss and falls back to Resources.
      /// </summary>
      public static Object Load(string path, Type systemTypeInstance)
      {
         if (string.IsNullOrEmpty(path))
         {
            return null;
         }
         ReportLoadAttempt(path);
         if (UsingBundle(path))
         {
            var result = FindAssetInBundle(path);
            if (result != null && systemTypeInstance.IsInstanceOfType(result))
            {
               return result;
            }
            _failedToLoadFromBundle = true;
         }

         Object output = null;
         if (_useResourcesLoadAsBackup)
         {
            output = Resources.Load(path, systemTypeInstance);
         }
         ReportFailedToLoadInBundle(path, output != null);
         return output;
      }

      /// <summary>
      /// The as T cast turns an object of the wrong type into null, so it counts as a miss and
      /// leads to the Resources fallback.
      /// </summary>
      public static T Load<T>(string path) where T : Object
      {
         if (string.IsNullOrEmpty(path))
         {
            return null;
         }
         ReportLoadAttempt(path);
         if (UsingBundle(path))
         {
            var result = FindAssetInBundle(path) as T;
            if (result != null)
            {
               return result;
            }
            _failedToLoadFromBundle = true;
         }
         
         T output = null;
         if (_useResourcesLoadAsBackup)
         {
            output = Resources.Load<T>(path);
         }
         ReportFailedToLoadInBundle(path, output != null);
         return output;
      }

      /// <summary>
      /// Bundle results are every asset anywhere under the directory. An empty result falls back to
      /// Resources, and the report counts success only for a non-empty array.
      /// </summary>
      public static Object[] LoadAll(string path)
      {
         if (string.IsNullOrEmpty(path))
         {
            return null;
         }

         ReportLoadAttempt(path);
         if (UsingBundle(path))
         {
            var results = FindAssetsInBundle(path);
            if (results.Count > 0)
            {
               return results.ToArray();
            }
            _failedToLoadFromBundle = true;
         }
         Object[] output = null;
         if (_useResourcesLoadAsBackup)
         {
            output = Resources.LoadAll(path);
         }
         ReportFailedToLoadInBundle(path, output != null && output.Length > 0);
         return output;
      }

      /// <summary>
      /// Keeps only assets of type T. A directory whose assets are all of other types counts as a
      /// miss and falls back to Resources.
      /// </summary>
      public static T[] LoadAll<T>(string path) where T : Object
      {
         if (string.IsNullOrEmpty(path))
         {
            return null;
         }
         ReportLoadAttempt(path);
         if (UsingBundle(path))
         {
            var results = FindAssetsInBundle(path);
            if (results.Count > 0)
            {
               var resultOut = new List<T>();
               for (var i = 0; i < results.Count; ++i)
               {
                  var tResult = results[i] as T;
                  if (tResult != null)
                  {
                     resultOut.Add(tResult);
                  }
               }

               if (resultOut.Count > 0)
               {
                  return resultOut.ToArray();
               }
            }
            _failedToLoadFromBundle = true;
         }
         T[] output = null;
         if (_useResourcesLoadAsBackup)
         {
            output = Resources.LoadAll<T>(path);
         }
         ReportFailedToLoadInBundle(path, output != null && output.Length > 0);
         return output;
      }

      /// <summary>
      /// Registers every collected prefab with PrefabPooler, using CreateVfx to build instances and
      /// ResetVfx on reset. Names are matched by lowercase substring: "Bomb_Explosion_Big" contains
      /// "bomb_explosion" and gets 30, medium matches get 7, other prefabs get 0, and
      /// DoNotPoolEffects matches are skipped.
      /// </summary>
      public static void ResetEffectPooling()
      {
         foreach (var prefab in _pooledEffectPrefabs)
         {
            var maxPrefabTotal = 0;
            var lowerName = prefab.name.ToLower();

            if (DoNotPoolEffects.Any(x => lowerName.Contains(x)))
            {
               continue;
            }

            if (PreWarmEffectsLarge.Any(x => lowerName.Contains(x)))
            {
               maxPrefabTotal = 30;
            }
            else if (PreWarmEffectsMedium.Any(x => lowerName.Contains(x)))
            {
               maxPrefabTotal = 7;
            }

            PrefabPooler.Instance.RegisterPrefab(prefab, CreateVfx, x => { ResetVfx(x, false); }, maxPrefabTotal, 5);
         }
      }

      /// <summary>
      /// Instantiates the prefab and wires its destroy components to return it to the pool instead
      /// of being destroyed. Index -1 handles the root, and index 0 onward handles each
      /// ParticleSystem from GetComponentsInChildren, which includes one on the root. A root
      /// without an enabled CFX_AutoDestructShuriken or DestroyAfterSeconds, and without any
      /// SelfDestruct, gets a DestroyAfterSeconds with lifetime 0.
      /// </summary>
      private static GameObject CreateVfx(GameObject prefab)
      {
         var result = Object.Instantiate(prefab);
         DestroyAfterSeconds store = null;
         var resultLifetime = 0f;

         var particleSystems = result.GetComponentsInChildren<ParticleSystem>();
         var childIndex = -1;
         do
         {
            var onMe = childIndex == -1;
            var go = onMe ? result : particleSystems[childIndex].gameObject;

            var autoDestructShuriken = go.GetComponent<CFX_AutoDestructShuriken>();
            if (autoDestructShuriken != null && !autoDestructShuriken.enabled)
            {
               autoDestructShuriken = null;
            }

            // the custom destroy is only used when there is no other type
            var destroyAfterSeconds = go.GetComponent<DestroyAfterSeconds>();
            if (destroyAfterSeconds != null && !destroyAfterSeconds.enabled)
            {
               destroyAfterSeconds = null;
            }

            var selfDestruct = go.GetComponent<SelfDestruct>();
            if (onMe)
            {
               if (autoDestructShuriken == null && destroyAfterSeconds == null && selfDestruct == null)
               {
                  destroyAfterSeconds = HelperFunctions.EnsureComponent<DestroyAfterSeconds>(go);
                  destroyAfterSeconds.SetLifetime(0f);
                  destroyAfterSeconds.enabled = true;
               }

               store = destroyAfterSeconds;
            }

            // go equals result when the root itself carries a ParticleSystem; this check keeps the
            // root's components from being wired a second time with the child callback.
            if (onMe || go != result)
            {
               // Root components send the whole instance back to the pool through ReturnVfx. Child
               // components only reset their timer and deactivate the child, which GetPooledEffect
               // later reactivates.
               Action<GameObject> onDestroyed = null;
               if (onMe)
               {
                  onDestroyed = x => ReturnVfx(prefab, x);
               }
               else
               {
                  onDestroyed = x => ResetVfx(x, true);
               }

               if (autoDestructShuriken != null)
               {
                  autoDestructShuriken.SetupPooling(onDestroyed);
               }

               if (destroyAfterSeconds != null)
               {
                  destroyAfterSeconds.SetupPooling(onDestroyed);
               }

               if (selfDestruct != null)
               {
                  selfDestruct.SetupPooling(onDestroyed);
               }
            }

            // The longest ParticleSystem duration becomes the fallback lifetime. Setting
            // stopAction to None keeps Unity from disabling or destroying the object when a system
            // stops, leaving that to the pooled callbacks.
            if (!onMe)
            {
               var main = particleSystems[childIndex].main;
               resultLifetime = Mathf.Max(resultLifetime, main.duration);
               main.stopAction = ParticleSystemStopAction.None;
            }

            childIndex++;
         }
         while (childIndex < particleSystems.Length);

         // Only a root DestroyAfterSeconds with zero lifetime takes the computed value, e.g. child
         // durations of 1.5 and 2.0 give 2.0; a non-zero lifetime that was already set is kept.
         if (store != null && store.GetLifetime().IsZero())
         {
            store.SetLifetime(resultLifetime);
         }

         return result;
      }

      private static void ReturnVfx(GameObject prefab, GameObject instance)
      {
          PrefabPooler.Instance.ReturnPooledPrefab(prefab, instance);
      }

      /// <summary>
      /// Resets the lifetime of a DestroyAfterSeconds if one is present. Children are also
      /// deactivated, while a root is left as the pool leaves it.
      /// </summary>
      private static void ResetVfx(GameObject go, bool isChild)
      {
         var ds = go.GetComponent<DestroyAfterSeconds>();
         if (ds != null)
         {
            ds.ResetLifetime();
         }

         if (isChild)
         {
            go.SetActive(false);
         }
      }

      /// <summary>
      /// A null from the pool is passed straight back. Each search includes inactive objects
      /// because ResetVfx deactivated pooled children, and trails are cleared so a reused instance
      /// does not draw a streak from its previous position.
      /// </summary>
      public static GameObject GetPooledEffect(GameObject prefab, Vector3 pos, Quaternion rot)
      {
         var result = PrefabPooler.Instance.GetPooledPrefab(prefab, pos, rot);
         if (result == null)
         {
            return result;
         }

         var trails = result.GetComponentsInChildren<TrailRenderer>(true);
         for (var i = 0; i < trails.Length; ++i)
         {
            trails[i].Clear();
         }

         var particleSystems = result.GetComponentsInChildren<CFX_AutoDestructShuriken>(true);
         for (var i = 0; i < particleSystems.Length; ++i)
         {
            var part = particleSystems[i];
            if (part.IsPooled)
            {
               part.gameObject.SetActive(true);
            }
         }

         var customDS = result.GetComponentsInChildren<DestroyAfterSeconds>(true);
         for (var i = 0; i < customDS.Length; ++i)
         {
            var ds = customDS[i];
            if (ds.IsPooled)
            {
               ds.gameObject.SetActive(true);
            }
         }

         var selfDestructs = result.GetComponentsInChildren<SelfDestruct>(true);
         for (var i = 0; i < selfDestructs.Length; ++i)
         {
            var selfDestruct = selfDestructs[i];
            if (selfDestruct.IsPooled)
            {
               selfDestruct.gameObject.SetActive(true);
            }
         }

         return result;
      }

      /// <summary>
      /// Assets that are not GameObjects arrive here as null from the cast in CacheLoadedAssets and
      /// return at once.
      /// </summary>
      private static void CacheTexturesAndEffects(GameObject go)
      {
         if (go == null)
         {
            return;
         }

         var renderers = go.GetComponentsInChildren<Renderer>();
         foreach (var renderer in renderers)
         {
            if (renderer != null && renderer.sharedMaterial != null && renderer.sharedMaterial.mainTexture != null)
            {
               var textureWidth = renderer.sharedMaterial.mainTexture.width;
            }
         }

         var effect = go.GetComponent<LinkedEffectSetup>();
         if (effect != null && effect.Setup.Prefab != null)
         {
            renderers = effect.Setup.Prefab.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
               if (renderer != null && renderer.sharedMaterial != null && renderer.sharedMaterial.mainTexture != null)
               {
                  var textureWidth = renderer.sharedMaterial.mainTexture.width;
               }
            }
         }
      }

      /// <summary>
      /// Clears the flag at the start of every lookup, so a miss from an earlier call is not
      /// reported against this one.
      /// </summary>
      private static void ReportLoadAttempt(string path)
      {
         _failedToLoadFromBundle = false;
      }

      /// <summary>
      /// Logs only when the bundle was consulted and missed. A Resources hit is logged as the
      /// slower fallback, and a miss everywhere is logged unless the path contains "Effect",
      /// matched case-sensitively.
      /// </summary>
      private static void ReportFailedToLoadInBundle(string path, bool loadedFromResources)
      {
         if (_failedToLoadFromBundle)
         {
            if (loadedFromResources)
            {
               DebugPlayful.LogError("Failed to find resources: " + path + " in asset bundles.  Loaded from Resources instead which is slower to load.  Should this asset be marked to be in the bundle?");
            }
            else if (!path.Contains("Effect"))
            {
               DebugPlayful.LogError("Failed to find resources: " + path + " in asset bundles or Resources!  This may cause issues.  If asset is not needed, please stop attepting to load it.");
            }
         }
      }
   }
}
