/*
 * Extension helpers that play effects at a component and spawn prefabs outward in a ring. The Play
 * variants forward to Effect.Play with the component's transform as attach point, optionally after
 * StringReplacements rewrites the name. The geometry helpers derive a center, floor height or
 * combined bounds from renderers. ExplodePrefabFromArea instantiates every copy at once and
 * launches each rigidbody toward a ground-checked target, while the OverTime variants spawn one
 * copy per interval from a coroutine run by StaticCoroutine.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Trinkets;
using UnityEngine;

public static class EffectUtil
{
	/// <summary>
	/// A null component yields null; otherwise the effect is placed at the component's position.
	/// </summary>
	public static GameObject PlayEffect(this Component comp, string effectName, bool reallyAttached = false, bool ignoreEffectSound = false)
    {
        if(comp == null)
        {
            return null;
        }
        return Effect.Play(effectName, comp.transform, comp.transform.position, reallyAttached, ignoreEffectSound);
    }

    /// <summary>
    /// Like PlayEffect but at any position, while still passing the component as attach point,
    /// which also means playback is skipped when that object is inactive.
    /// </summary>
    public static GameObject PlayEffectAt(this Component comp, string effectName, Vector3 position, bool reallyAttached = false, bool ignoreEffectSound = false)
    {
        return Effect.Play(effectName, comp.transform, position, reallyAttached, ignoreEffectSound);
    }

    /// <summary>
    /// Without replacements the name is used as given.
    /// </summary>
    public static GameObject PlayEffectWithReplacement(this Component comp, string effectName, bool reallyAttached = false, bool ignoreEffectSound = false, StringReplacements replacements = null)
    {
        return PlayEffect(comp, replacements == null ? effectName : replacements.TryReplaceString(effectName), reallyAttached, ignoreEffectSound);
    }

    public static GameObject PlayEffectAtWithReplacement(this Component comp, string effectName, Vector3 position, bool reallyAttached = false, bool ignoreEffectSound = false, StringReplacements replacements = null)
    {
        return PlayEffectAt(comp, replacements == null ? effectName : replacements.TryReplaceString(effectName), position, reallyAttached, ignoreEffectSound);
    }

    /// <summary>
    /// Averages the world bounds centers of enabled renderers on active objects; for example
    /// centers at (0,0,0) and (2,0,4) give (1,0,2). With no such renderer it falls back to the
    /// transform position.
    /// </summary>
    public static Vector3 CalculateCenter(Component comp)
    {
        MeshRenderer[] renderers = comp.GetComponentsInChildren<MeshRenderer>();
        if(renderers.Length > 0)
        {
            Vector3 center = Vector3.zero;
            int count = 0;
            for(int i = 0; i < renderers.Length; i++)
            {
                MeshRenderer r = renderers[i];
                if(!r.enabled)
                {
                    continue;
                }
                if(!r.gameObject.activeInHierarchy)
                {
                    continue;
                }
                count++;
                center += renderers[i].bounds.center;
            }
            if(count == 0)
            {
                return comp.transform.position;
            }
            center /= count;
            return center;
        }

        return comp.transform.position;
    }

    /// <summary>
    /// Keeps the transform's x and z and lowers y to the lowest bounds bottom of any MeshRenderer,
    /// disabled ones included; a transform at y=1 with renderer bottoms at 0.5 and -0.2 gives
    /// y=-0.2. The result is never above the transform.
    /// </summary>
    public static Vector3 CalculateFloorPosition(Component comp)
    {
        MeshRenderer[] renderers = comp.GetComponentsInChildren<MeshRenderer>();
        Vector3 floorPosition = comp.transform.position;
        if (renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                Bounds bounds = renderers[i].bounds;
                floorPosition.y = Mathf.Min(floorPosition.y, bounds.min.y);
            }
        }

        return floorPosition;
    }

    /// <summary>
    /// Unions the world bounds of enabled renderers on active objects, seeding with the first such
    /// renderer so the origin is not pulled in. With none, it returns a default Bounds with zero
    /// center and size.
    /// </summary>
    public static Bounds CalculateBounds(Renderer[] renderers)
    {
        bool hasSetInitial = false;
        Bounds bounds = new Bounds();
        for (int i = 0; i < renderers.Length; i++)
        {
            var renderer = renderers[i];
            if (!renderer.enabled)
            {
                continue;
            }

            if (!renderer.gameObject.activeInHierarchy)
            {
                continue;
            }

            Bounds b = renderer.bounds;
            if (hasSetInitial)
            {
                bounds.SetMinMax(Vector3.Min(bounds.min, b.min), Vector3.Max(bounds.max, b.max));
            }
            else
            {
                hasSetInitial = true;
                bounds = b;
            }
        }
        return bounds;
    }

    /// <summary>
    /// Uses the local mesh bounds center of the first MeshFilter in the hierarchy, mapped to world
    /// space through the component's own transform; with no mesh it plays at the transform
    /// position.
    /// </summary>
    public static GameObject PlayCenteredEffect(this Component comp, string name, bool attach = false)
    {
        Vector3 pos = Vector3.zero;
        MeshFilter mf = comp.GetComponentInChildren<MeshFilter>();
        if(mf != null && mf.sharedMesh != null)
        {
            pos = mf.sharedMesh.bounds.center;
        }
        return Effect.Play(name, comp.transform, comp.transform.TransformPoint(pos));
    }

    /// <summary>
    /// Returns null for a null or invalid prefab, otherwise the spawned objects in spawn order.
    /// </summary>
    public static List<GameObject> ExplodePrefabFromArea(GameObject toSpawn, int count, Vector3 origin, float spawnRadius, float launchRadius, bool highArc = true, float minimumLaunchSpeed = 5, float maximumBelowDistance = 2, GameObject source = null, bool ignoreSourceCollision = false)
    {
        if(toSpawn == null)
        {
            return null;
        }

        if(!ValidateInMode.CheckObjectIsValid(toSpawn))
        {
            return null;
        }

        List<GameObject> toReturn = new List<GameObject>(count);
        for (int i = 0; i < count; i++)
        {
            // Copies are spaced evenly around the vertical axis: count 4 gives angles 0, 90, 180
            // and 270 degrees.
            float angle = (360f * i) / count;
            Quaternion direction = Quaternion.AngleAxis(angle, Vector3.up);
            Vector3 forward = direction * Vector3.forward;
            Vector3 spawnPosition = origin + forward * spawnRadius;
            Vector3 launchPosition = spawnPosition + forward * launchRadius;
            // When maximumBelowDistance is positive and no ground lies under the target, it tries
            // in turn the mirrored point inward past the spawn, half the outward distance, and
            // finally one unit above the spawn point, which is used without a check.
            if (maximumBelowDistance > 0 && !HelperFunctions.IsAnythingBelowPoint(launchPosition, maximumBelowDistance))
            {
                launchPosition = spawnPosition - forward * launchRadius;
                if(!HelperFunctions.IsAnythingBelowPoint(launchPosition, maximumBelowDistance))
                {
                    launchPosition = spawnPosition + forward * launchRadius * 0.5f;
                    if (!HelperFunctions.IsAnythingBelowPoint(launchPosition, maximumBelowDistance))
                    {
                        launchPosition = spawnPosition + Vector3.up;
                    }
                }
            }
            GameObject break_object = GameObject.Instantiate(toSpawn, spawnPosition, direction);
            // Each new copy ignores collisions with every copy spawned before it and with the
            // source, if given.
            if(ignoreSourceCollision)
            {
                for (int j = 0; j < toReturn.Count; j++)
                {
                    HelperFunctions.ToggleIgnoreCollision(break_object.transform, toReturn[j].transform, true, false);
                }
                if(source != null)
                {
                    HelperFunctions.ToggleIgnoreCollision(break_object.transform, source.transform, true, false);
                }
            }
            else
            {
                // Otherwise a FairyCollectable's colliders stay off for 0.15 seconds after
                // spawning.
                FairyCollectable fc = break_object.GetComponent<FairyCollectable>();
                if(fc != null)
                {
                    HelperFunctions.ToggleAllColliders(fc.transform, false);
                    HelperFunctions.DelayAction(fc, delegate ()
                    {
                        HelperFunctions.ToggleAllColliders(fc.transform, true);
                    }, 0.15f);
                }
            }

            Trinket t = break_object.GetComponent<Trinket>();
            if (t != null)
            {
                t.IgnorePermanence = true;
            }
            toReturn.Add(break_object);
            Rigidbody r = break_object.GetComponent<Rigidbody>();
            // Copies without a body, or with a kinematic one, stay where they spawned.
            if (r != null && !r.isKinematic)
            {
                HelperFunctions.LaunchAt(r, launchPosition, highArc, minimumLaunchSpeed);
                NPCElement npc = break_object.GetComponent<NPCElement>();
                if(npc != null)
                {
                    // The NPC waits for horizontal distance over horizontal speed, roughly the
                    // flight time: 6 units at 3 units per second gives 2 seconds.
                    Vector3 v = r.velocity;
                    v.y = 0;
                    Vector3 diff = launchPosition - r.position;
                    diff.y = 0;
                    if (diff.sqrMagnitude > 0)
                    {
                        float distance = diff.magnitude / v.magnitude;
                        npc.WaitAsIfThrown(distance);
                    }
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Looks the prefab up by name in GameDB; source and collision options keep their defaults, so
    /// no collisions are ignored.
    /// </summary>
    public static List<GameObject> ExplodePrefabFromArea(string prefabName, int count, Vector3 origin, float spawnRadius, float launchRadius, bool highArc = true, float minimumLaunchSpeed = 5, float maximumBelowDistance = 2)
    {
        if(!string.IsNullOrEmpty(prefabName))
        {
            GameObject prefab = GameDB.GetPrefab(prefabName);
            return ExplodePrefabFromArea(prefab, count, origin, spawnRadius, launchRadius, highArc, minimumLaunchSpeed, maximumBelowDistance);
        }
        return null;
    }

    private static IEnumerator ExplodePrefabFromAreaOverTimeRoutine(GameObject prefab, int count, Vector3 origin, float spawnRadius, float launchRadius, float duration, bool highArc = true, float minimumLaunchSpeed = 5, float maximumBelowDistance = 2, Transform bias = null)
    {
        // Spawns are spread evenly: duration 2 with count 4 waits 0.5 seconds after each spawn.
        float waitInterval = duration / count;
        if (prefab != null)
        {
            List<GameObject> created = new List<GameObject>(count);
            for (int i = 0; i < count; i++)
            {
                // Unlike the immediate version, each direction is random.
                Quaternion direction = Quaternion.AngleAxis(UnityEngine.Random.value * 360, Vector3.up);
                Vector3 forward = direction * Vector3.forward;
                Vector3 spawnPosition = origin + forward * spawnRadius;
                // With a bias transform, launch targets ring around its position, read anew at
                // each spawn, instead of around the spawn point.
                Vector3 baseLaunchPosition = bias != null ? bias.position : spawnPosition;
                Vector3 launchPosition = baseLaunchPosition + forward * launchRadius;
                // This fallback chain has no inward step: half distance, then one unit up.
                if (maximumBelowDistance > 0 && !HelperFunctions.IsAnythingBelowPoint(launchPosition, maximumBelowDistance))
                {
                    launchPosition = baseLaunchPosition + forward * launchRadius * 0.5f;
                    if (!HelperFunctions.IsAnythingBelowPoint(launchPosition, maximumBelowDistance))
                    {
                        launchPosition = baseLaunchPosition + Vector3.up;
                    }
                }
                GameObject break_object = GameObject.Instantiate(prefab, spawnPosition, direction);
                created.Add(break_object);
                FairyCollectable fc = break_object.GetComponent<FairyCollectable>();
                if (fc != null)
                {
                    HelperFunctions.ToggleAllColliders(fc.transform, false);
                    HelperFunctions.DelayAction(fc, delegate ()
                    {
                        HelperFunctions.ToggleAllColliders(fc.transform, true);
                    }, 0.15f);
                }
                if (break_object != null && break_object.GetComponent<Rigidbody>() != null && !break_object.GetComponent<Rigidbody>().isKinematic)
                {
                    HelperFunctions.LaunchAt(break_object.GetComponent<Rigidbody>(), launchPosition, highArc, minimumLaunchSpeed);
                }
                yield return new WaitForSeconds(waitInterval);
            }
        }
    }

    /// <summary>
    /// Spawns the named prefab a given number of times over a duration, launching each instance outward from the origin.
    /// </summary>
    /// <param name="prefabName">The name of the prefab to spawn</param>
    /// <param name="count">The count of the spawned objects</param>
    /// <param name="origin">Position around which the objects are spawned</param>
    /// <param name="spawnRadius">Radius to spawn in</param>
    /// <param name="launchRadius">Radius to launch in</param>
    /// <param name="duration">Time over which all objects are spawned</param>
    /// <param name="highArc">Whether the objects are launched in a high arc</param>
    /// <param name="minimumLaunchSpeed">Minimum launch speed</param>
    /// <param name="maximumBelowDistance">How far below a launch target ground is searched for; zero or less skips the check</param>
    public static void ExplodePrefabFromAreaOverTime(string prefabName, int count, Vector3 origin, float spawnRadius, float launchRadius, float duration, bool highArc = true, float minimumLaunchSpeed = 5, float maximumBelowDistance = 2)
    {
        // Runs the routine on StaticCoroutine, so the caller needs no MonoBehaviour; the prefab is
        // resolved once before spawning, and a null prefab spawns nothing.
        StaticCoroutine.Do(ExplodePrefabFromAreaOverTimeRoutine(GameDB.GetPrefab(prefabName), count, origin, spawnRadius, launchRadius, duration, highArc, minimumLaunchSpeed, maximumBelowDistance));
    }

    public static void ExplodePrefabFromAreaOverTime(GameObject prefab, int count, Vector3 origin, float spawnRadius, float launchRadius, float duration, bool highArc = true, float minimumLaunchSpeed = 5, float maximumBelowDistance = 2, Transform bias = null)
    {
        StaticCoroutine.Do(ExplodePrefabFromAreaOverTimeRoutine(prefab, count, origin, spawnRadius, launchRadius, duration, highArc, minimumLaunchSpeed, maximumBelowDistance, bias));
    }
}
