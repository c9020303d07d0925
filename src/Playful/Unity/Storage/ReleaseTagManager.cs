/*
 * Reads the release list from releaseTags.json in StreamingAssets and tracks which release is
 * current and which one it inherits from. The file must be an object whose "tags" array holds one
 * object per release. ReleaseTagData.Parse turns each object into a ReleaseTagData. The Instance
 * getter initializes the shared manager lazily. Initialize loads the file, then picks the last
 * listed release as current. On any failure it logs and leaves the manager uninitialized, so the
 * next Instance access tries again.
 */
namespace Playful.Unity.Storage
{
    using Playful.Unity.Debug;
    using SimpleJSON;
    using System.Collections.Generic;
    using UnityEngine;
    using System.IO;
    using System.Collections;

    /// <summary>
    /// Represents a Release in the releaseTags.json file:
    /// </summary>
    public class ReleaseTagData
    {
        public string ReleaseName;
        public string InheritedReleaseName;
        public string SourceBundlesPath;
        public List<string> ScenesToRebuild = new List<string>();
        public bool DoNotCreatePatchBundles;

        public bool InheritsFromPreviousRelease
        {
            get { return !string.IsNullOrEmpty(this.InheritedReleaseName); }
        }

        /// <summary>
        /// Unknown keys are ignored; success requires only a non-empty Release value, so missing
        /// Inherits or BundlesPath fields still parse.
        /// </summary>
        public bool Parse(JSONClass json)
        {
            foreach (var jsonObject in json)
            {
                switch (jsonObject.Key)
                {
                    case "Release":              this.ReleaseName = jsonObject.Value.Value;                 break;
                    case "Inherits":             this.InheritedReleaseName = jsonObject.Value.Value;        break;
                    case "BundlesPath":          this.SourceBundlesPath = jsonObject.Value.Value;           break;
                    case "DoNotCreatePatchBundles": this.DoNotCreatePatchBundles = jsonObject.Value.AsBool; break;
                    case "ScenesToRebuild":
                        var rebuildNames = jsonObject.Value.AsArray;
                        foreach (var sceneName in rebuildNames)
                        {
                            // Scene names are lowercased with the invariant culture, so callers
                            // should compare against lowercase names.
                            this.ScenesToRebuild.Add(sceneName.Value.ToLowerInvariant());
                        }
                        break;
                    default: break;
                }
            }

            return !string.IsNullOrEmpty(ReleaseName);
        }

        public bool IsSourceBundlesPathValid()
        {
            if (string.IsNullOrEmpty(SourceBundlesPath))
                return false;

            // Any exception from the existence check is logged and reported as an invalid path.
            try
            {
                return Directory.Exists(SourceBundlesPath);
            }
            catch (System.Exception e)
            {
                DebugPlayful.LogException(e);
                return false;
            }
        }
    }

    public class ReleaseTagManager
    {
        public static string ReleaseTagOverride;

        private static ReleaseTagManager _instance = new ReleaseTagManager();
        public static ReleaseTagManager Instance
        {
            get
            {
                if(!_instance._initialized)
                    _instance.Initialize();

                return _instance;
            }
        }

        public List<ReleaseTagData> ReleaseTags = new List<ReleaseTagData>();

        /// <summary>
        /// This list will match the contents of all releaseTags from the release tags JSON
        /// </summary>
        public List<string> ReleaseTagNames = new List<string>() { string.Empty };

        public ReleaseTagData CurrentRelease { get; private set; }
        public ReleaseTagData InheritedRelease { get; private set; }
        
        bool _initialized = false;
        public const string jsonKeyForReleaseTags = "releaseTags";
        
        public void Initialize()
        {
            // If this static flag is already set, we don't need to do any more initialization
            if (_instance._initialized)
                return;
            
            if(!LoadReleaseTagsJson())
            {
                DebugPlayful.LogError("Failed LoadReleaseTagsJson, cannot init ReleaseTagManager");
                return;
            }

            string releaseName = string.Empty;

            if( ReleaseTagNames.Count > 0 )
            {
                // The last entry in file order becomes the current release.
                releaseName = ReleaseTagNames[ReleaseTagNames.Count - 1];
            }

            if (!SetCurrentReleaseTag(releaseName))
            {
                DebugPlayful.LogError("Failed SetCurrentReleaseTag, cannot init ReleaseTagManager");
                return;
            }

            _initialized = true;
        }

        public bool LoadReleaseTagsJson()
        {
            // Only ReleaseTags is cleared; ReleaseTagNames keeps what it already holds.
            this.ReleaseTags.Clear();

            var releaseTagsPath = GetReleaseTagsPath();
            if(!File.Exists(releaseTagsPath) )
            {
                DebugPlayful.LogErrorFormat("JSON file does not exist: {0}", releaseTagsPath);
                return false;
            }

            JSONNode json = null;
            try
            {
                var jsonText = GameDB.LoadStringFromPath(releaseTagsPath);
                // Read or parse errors are caught, logged and reported as false.
                json = JSON.Parse(jsonText);
            }
            catch (System.Exception e)
            {
                DebugPlayful.LogException(e);
                return false;
            }

            var tagListNode = json.AsObject;
            if (tagListNode == null)
	        {
                DebugPlayful.LogErrorFormat("Failed to parse JSON for adding release tags: {0}", releaseTagsPath );
                return false;
            }

            JSONArray dataTagArray = null;
            string nodeTagName = "tags";

            // Only the first "tags" key is used; other top-level keys are ignored.
            foreach(var jsonNode in tagListNode)
            {
                if(jsonNode.Key == nodeTagName)
                {
                    dataTagArray = jsonNode.Value.AsArray;
                    break;
                }
            }

            if (dataTagArray == null)
	        {
                DebugPlayful.LogErrorFormat("Failed to find {0} node: {1}", nodeTagName, releaseTagsPath );
                return false;
	        }

            int n = -1;
            foreach (var jsonTagNode in dataTagArray)
            {
                var jsonReleaseData = jsonTagNode.AsObject;
                var releaseData = new ReleaseTagData();

                // Incremented before parsing, so the logged index is zero-based; releases parsed
                // before a failure stay in both lists.
                n++;
                if( !releaseData.Parse(jsonReleaseData) )
                {
                    DebugPlayful.LogErrorFormat("Failed to parse {0}-nth node: {1}", n, releaseTagsPath);
                    return false;
                }

                ReleaseTagNames.Add(releaseData.ReleaseName);
                this.ReleaseTags.Add(releaseData);
            }

            return true;
        }

        public string GetReleaseTagsPath()
        {
            var fileName = jsonKeyForReleaseTags;
            fileName += ".json";

            var releaseTagsPath = Path.Combine(Application.streamingAssetsPath, fileName);
            // Backslashes are turned into forward slashes so the path has one separator style.
            releaseTagsPath = releaseTagsPath.Replace('\\', '/');

            return releaseTagsPath;
        }

        /// <summary>
        /// False when the current release inherits nothing, or when the inherited release's bundle
        /// folder is missing.
        /// </summary>
        public bool HasValidInheritedBundles()
        {
            if (InheritedRelease == null)
                return false;

            if( !InheritedRelease.IsSourceBundlesPathValid() )
            {
                DebugPlayful.LogErrorFormat("{0}: {1}", InheritedRelease.ReleaseName, InheritedRelease.SourceBundlesPath);
                return false;
            }

            return true;
        }

        public bool SetCurrentReleaseTag(string releaseName)
        {
            // If there is nothing set, just return a successful initialization
            if (string.IsNullOrEmpty(releaseName))
                return true;

            this.CurrentRelease = FindReleaseTag(releaseName);
            if (this.CurrentRelease == null)
            {
                DebugPlayful.LogErrorFormat("Failed to find release: {0}", releaseName);
                return false;
            }

            if (this.CurrentRelease.InheritsFromPreviousRelease)
            {
                // InheritedRelease is set only when the current release names a parent, and a
                // missing parent fails the whole call.
                this.InheritedRelease = FindReleaseTag(this.CurrentRelease.InheritedReleaseName);
                if (this.InheritedRelease == null)
                {
                    DebugPlayful.LogErrorFormat("Failed to find {0}'s inherited release: {1}", CurrentRelease.ReleaseName, CurrentRelease.InheritedReleaseName);
                    return false;
                }
            }

            return true;
        }

        public ReleaseTagData FindReleaseTag(string releaseName)
        {
            // Matching ignores case, and the first match in file order wins; no match returns
            // null.
            return this.ReleaseTags.Find(
                delegate (ReleaseTagData x) {
                    return string.Compare(x.ReleaseName, releaseName, true) == 0;
                }
            );
        }

        /// <summary>
        /// Lazy: each release is looked up only as the caller advances. The start release comes
        /// first, then each parent via Inherits. The walk ends when InheritedReleaseName is null,
        /// which happens when the Inherits key was absent.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ReleaseTagData> EnumerateReleaseChain(string startReleaseName)
        {
            string nextReleaseName = startReleaseName;
            while (nextReleaseName != null) {
                var release = FindReleaseTag(nextReleaseName);
                // An Inherits value that names no release, including an empty one, logs and throws
                // mid-enumeration, after earlier releases were already yielded.
                if (release == null)
                {
                    DebugPlayful.LogErrorFormat("Failed to enumerate release chain starting at {0}: couldn't find {1}", startReleaseName, nextReleaseName);
                    throw new System.Collections.Generic.KeyNotFoundException(nextReleaseName);
                }

                nextReleaseName = release.InheritedReleaseName;
                yield return release;
            }
        }
    }
}
