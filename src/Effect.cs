/*
 * Resolves effect names into setups and plays them. Play looks a name up through GetEffectSetup,
 * which lazily creates one persistent Effect instance and caches lookups in its case-insensitive
 * map, loading an EffectSetup resource or an Effects prefab on a miss. Every resolved setup is
 * passed through a shared EffectReplacementEvent so global listeners can swap it. Play then spawns
 * the prefab, pooled when possible, parents or binds it to the attach transform, and posts the
 * setup's sound. A name with no setup is tried as a sound event and is registered as a sound-only
 * setup if posting succeeds.
 */
using System;
using System.Collections.Generic;
using Playful.Unity;
using Playful.Unity.Audio;
using Playful.Unity.Events;
using Playful.Unity.Storage;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Timeline;
using UnityEngine;

public class Effect : Element
{
    [Serializable]
    public class EffectSetup
    {
        public string Name;
        public string Sound;
        public GameObject Prefab;
    }

    /// <summary>
    /// Tracks names ignoring case; Add returns true only the first time a given name is added.
    /// </summary>
    private class WarnedEffects
    {
        private HashSet<string> _warnedEffects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public bool Add(string effectName)
        {
            return _warnedEffects.Add(effectName);
        }
    }

    /// <summary>
    /// One event instance is reused for every lookup; Initialize resets it before each send, so its
    /// fields only mean something during that send.
    /// </summary>
    private static EffectReplacementEvent _replacementEvent = new EffectReplacementEvent(null, null);

    /// <summary>
    /// Keys ignore case, so "Spark" and "spark" share one entry. A null value records a name that
    /// had neither resource, so later lookups skip loading it again.
    /// </summary>
    private Dictionary<string, EffectSetup> _effectMap = new Dictionary<string, EffectSetup>(StringComparer.OrdinalIgnoreCase);
    private static Effect _instance = null;

    private static WarnedEffects _warnedEffects;

    public Effect()
    {

    }

    /// <summary>
    /// Creates the holder object on first use and keeps it across scene loads, so the cache
    /// survives scene changes.
    /// </summary>
    public static void EnsureInstance()
    {
        if(_instance == null)
        {
            _instance = new GameObject("_EffectSetup").AddComponent<Effect>();
            DontDestroyOnLoad(_instance.gameObject);
        }
    }

    /// <summary>
    /// Warms the cache: each prefab under path is looked up by its name, which searches the usual
    /// EffectSetup/ and Effects/ folders rather than path itself.
    /// </summary>
    private void PreLoad(string path)
    {
        var all = ResourceLoader.LoadAll<GameObject>(path);
        foreach (var prefab in all)
        {
            if(prefab == null)
            {
                continue;
            }
            GetEffectSetupInternal(prefab.name);
        }
    }

    private void PreLoadPrefabs(string path)
    {
        var all = ResourceLoader.LoadAll<GameObject>(path);
    }

    /// <summary>
    /// On a cache miss, a LinkedEffectSetup on EffectSetup/&lt;name&gt; wins, then a bare prefab at
    /// Effects/&lt;name&gt;, else null is cached. Empty names return null at once. Any non-null
    /// result, cached or new, is run through the replacement event, so the returned setup can
    /// differ from the cached one.
    /// </summary>
    EffectSetup GetEffectSetupInternal(string effectName)
    {
        if(String.IsNullOrEmpty(effectName))
        {
            return null;
        }
        EffectSetup setup;
        if (!_effectMap.TryGetValue(effectName, out setup))
        {
            GameObject setupObject = ResourceLoader.Load<GameObject>("EffectSetup/" + effectName);
            if (setupObject != null)
            {
                //We have a persitent setup object. We need to fill it with name before registering!
                var linked = setupObject.GetComponent<LinkedEffectSetup>();
                if (linked != null)
                {
                    setup = linked.Setup;
                    // The name must be set before RegisterEffect, which keys the map by
                    // setup.Name.
                    setup.Name = effectName;
                    RegisterEffect(setup);
                }
            }
            if(setup == null)
            {
                GameObject prefab = ResourceLoader.Load<GameObject>("Effects/" + effectName);
                if(prefab != null)
                {
                    //We are dealing with a prefab based effect, which we don't know;
                    setup = new EffectSetup();
                    setup.Name = effectName;
                    setup.Prefab = prefab;
                    RegisterEffect(setup);
                }
                else
                {
                    _effectMap[effectName] = null;
                }
            }
        }
        if (setup != null)
        {
            _replacementEvent.Initialize(setup, effectName);
            GlobalEvents.Node.SendEvent(_replacementEvent);
            // If a listener sets this to null, Play falls back to treating the name as a sound
            // event.
            setup = _replacementEvent.ReplacementEffectSetup;
        }

        return setup;
    }

    private static EffectSetup GetEffectSetup(string effectName)
    {
        EnsureInstance();
        return _instance.GetEffectSetupInternal(effectName);
    }

    /// <summary>
    /// Plays with no attach transform, so the clone starts with the prefab rotation and is then
    /// given rotation here; a sound-only effect returns null and gets no rotation.
    /// </summary>
    public static GameObject PlayUnattached(string effectName, Vector3 position, Quaternion rotation)
    {
        var go = Play(effectName, null, position);
        if (go != null)
        {
            go.transform.rotation = rotation;
        }
        return go;
    }

    /// <summary>
    /// Returns the spawned object, or null when nothing is spawned, including sound-only effects.
    /// An attach that is inactive in the hierarchy suppresses the effect entirely, sound included.
    /// </summary>
    public static GameObject Play(string effectName, Transform attach = null, Vector3 pos = new Vector3(), bool reallyAttached = false, bool ignoreEffectSound = false, bool playDuringLoad = false)
    {
        // Keeps the caller's transform, because attach is cleared below for effects that are not
        // attached, yet the layer copy still needs the source.
        Transform movedAttach = attach;
        if(attach != null)
        {
            if(!attach.gameObject.activeInHierarchy)
            {
                return null;
            }
        }
        if (String.IsNullOrEmpty(effectName))
        {
            return null;
        }
        // IsGameReallyRunningIgnoreLoading must hold in every case; IsGameReallyRunning is also
        // required unless playDuringLoad is set.
        if ((!playDuringLoad && !GameConfiguration.IsGameReallyRunning) || !GameConfiguration.IsGameReallyRunningIgnoreLoading)
        {
            return null;
        }
        EffectSetup setup = GetEffectSetup(effectName);

        string soundToCall = null;
        GameObject toReturn = null;
        if (setup != null)
        {
            if (!ignoreEffectSound)
            {
                soundToCall = setup.Sound;
            }
            if (setup.Prefab != null)
            {
                EffectSettings settings = EffectSettings.Get(setup.Prefab);
                //we have a prefab based effect, so instantiate it
                Quaternion rotation;
                if(settings.UseSpawnerRotation && attach != null)
                {
                    rotation = attach.rotation;
                }
                else
                {
                    rotation = setup.Prefab.transform.rotation;
                }
                int effectiveLayer = -1;
                // Either the prefab's settings or the caller can request attachment; otherwise
                // attach is dropped, so the clone stays at pos in world space and the sound is
                // posted at pos rather than on the transform.
                if (settings.Attached || reallyAttached)
                {
                    reallyAttached = true;
                }
                else
                {
                    attach = null;
                }
                // A fresh instance is created when the pool yields none.
                GameObject prefabClone = ResourceLoader.GetPooledEffect(setup.Prefab, pos, rotation);
                if (prefabClone == null)
                {
                    prefabClone = GameObject.Instantiate(setup.Prefab, pos, rotation);
                }
                if (attach != null)
                {
                    // A FollowPositionAsIfChild component is pointed at attach instead of
                    // reparenting; otherwise the clone becomes a child and its local rotation is
                    // set to the prefab's rotation, replacing the rotation chosen above.
                    FollowPositionAsIfChild follow = prefabClone.GetComponent<FollowPositionAsIfChild>();
                    if (follow != null)
                    {
                        follow.ToFollow = attach;
                    }
                    else
                    {
                        prefabClone.transform.parent = attach;
                        prefabClone.transform.localRotation = setup.Prefab.transform.rotation;
                    }
                }
                if (effectiveLayer < 0 && settings.CopySourceLayer && movedAttach != null)
                {
                    effectiveLayer = movedAttach.gameObject.layer;
                }
                if (effectiveLayer >= 0)
                {
                    prefabClone.SetChildObjectLayers(effectiveLayer);
                }

                toReturn = prefabClone;
            }
        }
        else
        {
            // No setup: the effect name itself is tried as an audio event name.
            soundToCall = effectName;
        }
        uint postedEventId = 0;
        if (!String.IsNullOrEmpty(soundToCall) && PlayfulAudio.IsAudioEvent(soundToCall))
        {
            if (reallyAttached && attach != null)
            {
                postedEventId = PlayfulAudio.PostEventAttached(soundToCall, attach);
            }
            else
            {
                postedEventId = PlayfulAudio.PostEventAt(soundToCall, pos);
            }
            //Magic! Enables recording of the sound even when not in setup as prefab!
            if(postedEventId != AkSoundEngine.AK_INVALID_PLAYING_ID && setup == null)
            {
                // Caching a sound-only setup once posting succeeds means later lookups of this
                // name hit the map instead of the cached null miss.
                RegisterEffect(new EffectSetup() { Name = effectName, Sound = effectName });
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Overwrites any existing entry whose name matches ignoring case, including a cached miss.
    /// </summary>
    public static void RegisterEffect(EffectSetup effectSetup)
    {
        EnsureInstance();
        _instance._effectMap[effectSetup.Name] = effectSetup;
    }

    public static void RegisterEffect(string name, string sound, GameObject prefab)
    {
        RegisterEffect(new EffectSetup() { Name = name, Sound = sound, Prefab = prefab });
    }
}
