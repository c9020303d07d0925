/*
 * Records named trigger and signal links between scene objects and draws them as gizmo lines.
 * Links are grouped by name, ignoring case, into one collection of inputs and one of outputs per
 * name. The DrawInput and DrawOutput families record a link and draw a line to each
 * already-recorded opposite end with the same link type and matching local rules. TryRefresh, at
 * most once per ten seconds of unscaled time, clears every collection and rebuilds them without
 * drawing. It reads string fields marked with SharedTriggerAttribute on components in all loaded
 * scenes. FindLinks walks this shared state for callers.
 */
using System.Collections.Generic;
using System.Reflection;
using Playful.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Triggerable;
using Playful.Unity.Events;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class VisualLinkManager
{
    public class IOLinkCollection
    {
        public List<IOLink> Inputs = new List<IOLink>();
        public List<IOLink> Outputs = new List<IOLink>();
    }

    public class IOLink
    {
        public string LinkName;
        public GameObject Object;
        public GameObject TargetObject;
        public bool IsLocal;
        public VisualLinkType LinkType;

        public IOLink(string linkName, GameObject go, VisualLinkType linkType)
        {
            this.LinkName = linkName;
            this.Object = go;
            this.TargetObject = go;
            // A link is local when its name starts with "local_" in any letter case, so
            // "Local_Door" is local and "door" is not.
            this.IsLocal = !string.IsNullOrEmpty(linkName) && linkName.StartsWith("local_", System.StringComparison.OrdinalIgnoreCase);
            this.LinkType = linkType;

            // Only local links redirect their target. With a RelaySharedTrigger, the target
            // becomes relay.Target, which may be null. A non-null target is then replaced by the
            // object holding its local events, if FindLocalEvents finds one. Without a relay,
            // TargetObject stays the link's own object.
            if (IsLocal)
            {
                var relay = TargetObject.GetComponent<RelaySharedTrigger>();
                if (relay != null)
                {
                    TargetObject = relay.Target;
                    if (TargetObject != null)
                    {
                        var localEvents = TargetObject.transform.FindLocalEvents(false);
                        if (localEvents != null)
                        {
                            TargetObject = localEvents.gameObject;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Minimum unscaled seconds between two rebuilds in TryRefresh.
    /// </summary>
    const float _refreshCooldown = 10.0f;
    /// <summary>
    /// Keys ignore case, so "Door" and "door" share one collection.
    /// </summary>
    private static Dictionary<string, IOLinkCollection> _collectionsByName = new Dictionary<string, IOLinkCollection>(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Starting at -1 means the first rebuild waits until unscaled time reaches 9, because 9 - (-1)
    /// = 10 meets the cooldown.
    /// </summary>
    private static float _lastRefresh = -1;

    /// <summary>
    /// Reused buffers, cleared before each fill so a rebuild does not allocate a list per scene or
    /// root.
    /// </summary>
    private static List<GameObject> _allRootGameObjectsInScene = new List<GameObject>();
    private static List<Component> _allComponentsInRootHierarchy = new List<Component>();

    /// <summary>
    /// Yields the live dictionary entries. Recording a link under a new name or refreshing during
    /// enumeration changes the dictionary, which makes its enumerator throw.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, IOLinkCollection>> AllTheLinks
    {
        get
        {
            foreach (var kvp in _collectionsByName)
            {
                yield return kvp;
            }
        }
    }

    /// <summary>
    /// A missing name gets an empty collection stored on first lookup, so even FindLinks leaves an
    /// entry behind.
    /// </summary>
    static IOLinkCollection GetOrCreateCollection(string name)
    {
        if (!_collectionsByName.TryGetValue(name, out var collection))
        {
            collection = new IOLinkCollection();
            _collectionsByName[name] = collection;
        }
        return collection;
    }

    public static void TryRefresh()
    {
        if (Time.unscaledTime - _lastRefresh < _refreshCooldown)
        {
            return;
        }

        // Clearing also drops every link recorded by Draw calls since the last rebuild.
        _collectionsByName.Clear();
        _lastRefresh = Time.unscaledTime;

        var allComponents = new List<Component>();
        //Find all the components we want

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);
            if (!scene.isLoaded)
                continue;
            _allRootGameObjectsInScene.Clear();
            scene.GetRootGameObjects(_allRootGameObjectsInScene);
            for (int j = 0; j < _allRootGameObjectsInScene.Count; j++)
            {
                var root = _allRootGameObjectsInScene[j];
                if (root == null)
                    continue;
                _allComponentsInRootHierarchy.Clear();
                // Passing true includes components on inactive objects.
                root.GetComponentsInChildren(true, _allComponentsInRootHierarchy);
                for (int k = 0; k < _allComponentsInRootHierarchy.Count; k++)
                {
                    var comp = _allComponentsInRootHierarchy[k];
                    if (comp == null)
                        continue;
                    // Keeps only components whose type namespace does not start with
                    // "UnityEngine". Types with no namespace are skipped as well.
                    if (comp.GetType() != null && comp.GetType().Namespace != null && !comp.GetType().Namespace.StartsWith("UnityEngine"))
                    {
                        allComponents.Add(comp);
                    }
                }
            }
        }

        //Find all the links we care about
        var flags = BindingFlags.Public |
            BindingFlags.NonPublic |
            BindingFlags.Instance;

        foreach (var com in allComponents)
        {
            if (com == null)
                continue;
            var comType = com.GetType();
            // For LuckySharedTriggerable components, fields are looked up on SharedTriggerable
            // instead of the component's own type.
            if (comType == typeof(LuckySharedTriggerable))
            {
                comType = typeof(SharedTriggerable);
            }

            if (comType != null)
            {
                // With these flags, GetFields returns public and non-public instance fields of the
                // type, but not private fields declared in its base types.
                FieldInfo[] fields = comType.GetFields(flags);
                for (int i = 0; i < fields.Length; i++)
                {
                    var fieldInfo = fields[i];

                    // Is the field marked as a shared trigger
                    var enabler = System.Attribute.GetCustomAttribute(fieldInfo, typeof(SharedTriggerAttribute))
                        as SharedTriggerAttribute;

                    if (enabler == null)
                        continue; // Not a shared trigger.

                    // A marked field that does not hold a string yields null, which EnsureInstance
                    // then ignores.
                    string triggerName = fieldInfo.GetValue(com) as string;
                    EnsureInstance(triggerName, com, enabler.LinkType, enabler.IsOutput);
                }
            }
        }
    }

    /// <summary>
    /// Records an input and draws lines to the outputs it matches. Duplicates are found by IsLocal,
    /// Object and TargetObject only, so the same object with another link type counts as already
    /// present. An input already recorded, by an earlier call or by TryRefresh, returns before any
    /// drawing.
    /// </summary>
    static void OnNewInput(IOLink input)
    {
        if (string.IsNullOrEmpty(input.LinkName))
        {
            return;
        }
        if (input.Object == null)
        {
            return;
        }

        var collection = GetOrCreateCollection(input.LinkName);

        // If we already have this input, don't add it.
        var alreadyHasThisInput = collection.Inputs.Find(o =>
        {
            return o.IsLocal == input.IsLocal && o.Object == input.Object && o.TargetObject == input.TargetObject;
        });

        if (alreadyHasThisInput != null)
        {
            return;
        }

        for (int i = 0; i < collection.Outputs.Count; i++)
        {
            var output = collection.Outputs[i];
            if (output.Object == null)
            {
                continue;
            }
            if (output.LinkType != input.LinkType)
                continue;

            // A local input pairs only with local outputs that target this input's object. A
            // non-local input pairs only with non-local outputs.
            if (input.IsLocal)
            {
                if (!output.IsLocal)
                {
                    continue;
                }

                if (output.TargetObject != input.Object)
                {
                    continue;
                }
            }
            else
            {
                if (output.IsLocal)
                {
                    continue;
                }
            }

            // Every input-side match is drawn green, whatever its link type.
            Gizmos.color = Color.green;
            Gizmos.DrawLine(output.Object.transform.position, input.Object.transform.position);
        }
        // The yellow upward ray marks the newly recorded link itself.
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(input.Object.transform.position, Vector3.up);

        // Added after the matching loop, so the new input is never compared with itself.
        collection.Inputs.Add(input);
    }

    /// <summary>
    /// Calls callback for each matching link until the callback returns true
    /// </summary>
    /// <param name="link"></param>
    /// <param name="lookForInputs"></param>
    /// <param name="callback"></param>
    public static void FindLinks(IOLink link, bool lookForInputs, System.Func<IOLink, bool> callback)
    {
        // Links with an empty name or no object produce no callbacks.
        if (string.IsNullOrEmpty(link.LinkName))
        {
            return;
        }
        if (link.Object == null)
        {
            return;
        }

        var collection = GetOrCreateCollection(link.LinkName);

        var potentialMatches = lookForInputs ? collection.Inputs : collection.Outputs;

        for (int i = 0; i < potentialMatches.Count; i++)
        {
            var output = potentialMatches[i];
            if (output.Object == null)
            {
                continue;
            }
            if (output.LinkType != link.LinkType)
                continue;

            // Only local-ness is compared here. A local link matches every local link of the same
            // type, whatever its target.
            if (link.IsLocal)
            {
                if (!output.IsLocal)
                {
                    continue;
                }
            }
            else
            {
                if (output.IsLocal)
                {
                    continue;
                }
            }

            // Returning true from the callback stops the scan. Returning false moves on to the
            // next candidate.
            if(callback(output))
                break;
        }
    }

    /// <summary>
    /// Mirrors OnNewInput from the output side, with the same duplicate rule and early return
    /// before drawing.
    /// </summary>
    static void OnNewOutput(IOLink output)
    {
        if (string.IsNullOrEmpty(output.LinkName))
        {
            return;
        }
        if (output.Object == null)
        {
            return;
        }

        var collection = GetOrCreateCollection(output.LinkName);

        // If already have this output, don't add it.
        var alreadyHasThisOutput = collection.Outputs.Find(o =>
        {
            return o.IsLocal == output.IsLocal && o.Object == output.Object && o.TargetObject == output.TargetObject;
        });

        if (alreadyHasThisOutput != null)
        {
            return;
        }

        for (int i = 0; i < collection.Inputs.Count; i++)
        {
            var input = collection.Inputs[i];
            if (input.Object == null)
            {
                continue;
            }
            if (input.LinkType != output.LinkType)
                continue;

            // A local output pairs only with local inputs whose object is this output's target. A
            // non-local output pairs only with non-local inputs.
            if (output.IsLocal)
            {
                if (!input.IsLocal)
                {
                    continue;
                }

                if (input.Object != output.TargetObject)
                {
                    continue;
                }
            }
            else
            {
                if (input.IsLocal)
                {
                    continue;
                }
            }
            // Trigger links draw green and every other link type draws purple.
            Gizmos.color = input.LinkType == VisualLinkType.Trigger ? Color.green : new Color(0.625f, 0.0f, 1.0f);
            Gizmos.DrawLine(input.Object.transform.position, output.Object.transform.position);
        }
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(output.Object.transform.position, Vector3.up);

        collection.Outputs.Add(output);
    }

    /// <summary>
    /// Empty names are skipped before an IOLink is built. The link's local target is resolved in
    /// its constructor before OnNewInput checks for a duplicate.
    /// </summary>
    public static void DrawInput(string name, GameObject go, VisualLinkType linkType)
    {
        if (string.IsNullOrEmpty(name))
            return;
        var outputTrigger = new IOLink(name, go, linkType);
        OnNewInput(outputTrigger);
    }
    public static void DrawOutput(string name, GameObject go, VisualLinkType linkType)
    {
        if (string.IsNullOrEmpty(name))
            return;
        var outputTrigger = new IOLink(name, go, linkType);
        OnNewOutput(outputTrigger);
    }
    /// <summary>
    /// The Component overloads forward the component's game object. The Trigger and Signal variants
    /// below only fix the link type.
    /// </summary>
    public static void DrawInput(string name, Component comp, VisualLinkType linkType)
    {
        DrawInput(name, comp.gameObject, linkType);
    }
    public static void DrawOutput(string name, Component comp, VisualLinkType linkType)
    {
        DrawOutput(name, comp.gameObject, linkType);
    }

    public static void DrawInputTrigger(string name, GameObject go)
    {
        DrawInput(name, go, VisualLinkType.Trigger);
    }
    public static void DrawOutputTrigger(string name, GameObject go)
    {
        DrawOutput(name, go, VisualLinkType.Trigger);
    }

    public static void DrawInputTrigger(string name, Component comp)
    {
        DrawInputTrigger(name, comp.gameObject);
    }
    public static void DrawOutputTrigger(string name, Component comp)
    {
        DrawOutputTrigger(name, comp.gameObject);
    }

    public static void DrawInputSignal(string name, GameObject go)
    {
        DrawInput(name, go, VisualLinkType.Signal);
    }
    public static void DrawOutputSignal(string name, GameObject go)
    {
        DrawOutput(name, go, VisualLinkType.Signal);
    }

    public static void DrawInputSignal(string name, Component comp)
    {
        DrawInputSignal(name, comp.gameObject);
    }
    public static void DrawOutputSignal(string name, Component comp)
    {
        DrawOutputSignal(name, comp.gameObject);
    }

    /// <summary>
    /// Records a link without drawing anything; TryRefresh uses it for each marked field. isOutput
    /// chooses the outputs list or the inputs list. The duplicate rule matches OnNewInput and
    /// OnNewOutput, comparing IsLocal, Object and TargetObject but not link type.
    /// </summary>
    public static void EnsureInstance(string stringValue, Component componentOwner, VisualLinkType linkType, bool isOutput)
    {
        if (string.IsNullOrEmpty(stringValue))
        {
            return;
        }

        // Building the IOLink first resolves any local relay target, so the duplicate check
        // compares resolved targets.
        var newLink = new IOLink(stringValue, componentOwner.gameObject, linkType);
        var col = GetOrCreateCollection(newLink.LinkName);

        List<IOLink> links = isOutput ? col.Outputs : col.Inputs;

        // If we already have this link, don't add it.
        var alreadyHasThisLink = links.Find(o =>
        {
            return o.IsLocal == newLink.IsLocal && o.Object == newLink.Object && o.TargetObject == newLink.TargetObject;
        });

        if (alreadyHasThisLink == null)
        {
            if(isOutput)
            {
                col.Outputs.Add(newLink);
            }
            else
            {
                col.Inputs.Add(newLink);
            }
        }
    }
}
