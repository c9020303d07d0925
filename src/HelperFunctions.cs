using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Playful.Unity.Physics;
using UnityEngine;

/// <summary>
/// Small scene helpers the game's components share: finding and adding components, toggling
/// colliders, launching bodies, radius damage and delayed actions.
/// </summary>
public static partial class HelperFunctions
{
    /// <summary>Fastest launch LaunchAt will try before giving up on a ballistic arc.</summary>
    public const float MaxLaunchSpeed = 100f;

    /// <summary>Squared distance from the main camera within which objects simulate their visuals.</summary>
    public const float VisualSimulationSqrDistance = DelayedWork.Step4SquareDistance;

    public static T EnsureComponent<T>(this Component component) where T : Component
    {
        return EnsureComponent<T>(component.gameObject);
    }

    public static T EnsureComponent<T>(this GameObject gameObject) where T : Component
    {
        T existing = gameObject.GetComponent<T>();
        return existing != null ? existing : gameObject.AddComponent<T>();
    }

    /// <summary>The component on the object itself, or else the first one below it.</summary>
    public static T FindComponent<T>(this Component component)
    {
        return FindComponent<T>(component.gameObject);
    }

    public static T FindComponent<T>(this GameObject gameObject)
    {
        T found = gameObject.GetComponent<T>();
        return found != null ? found : gameObject.GetComponentInChildren<T>(true);
    }

    /// <summary>The nearest component on the object or up its parents; inactive objects are searched when includeInactive.</summary>
    public static T FindComponentUpwards<T>(this Component component, bool includeInactive = true)
    {
        return component == null ? default(T) : FindComponentUpwards<T>(component.gameObject, includeInactive);
    }

    public static T FindComponentUpwards<T>(this GameObject gameObject, bool includeInactive = true)
    {
        return gameObject == null ? default(T) : gameObject.transform.GetComponentInParent<T>(includeInactive);
    }

    public static bool IsDeepChildOf(this Transform child, Transform parent)
    {
        if (child == null || parent == null)
            return false;
        for (Transform t = child.parent; t != null; t = t.parent)
            if (t == parent)
                return true;
        return false;
    }

    /// <summary>Whether a renderer of the collider's object (or below it) is visible.</summary>
    public static bool IsVisible(this Collider collider)
    {
        foreach (Renderer renderer in collider.GetComponentsInChildren<Renderer>())
            if (renderer.isVisible)
                return true;
        return false;
    }

    /// <summary>Within range of the main camera; with no camera everything simulates.</summary>
    public static bool ShouldVisuallySimulate(this Component component)
    {
        UnityEngine.Camera camera = UnityEngine.Camera.main;
        return camera == null || (component.transform.position - camera.transform.position).sqrMagnitude < VisualSimulationSqrDistance;
    }

    public static T RandomSample<T>(this IList<T> list)
    {
        if (list == null || list.Count == 0)
            return default(T);
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>Adds a component of the original's type to the destination and copies its fields over.</summary>
    public static T CopyComponent<T>(T original, GameObject destination) where T : Component
    {
        Type type = original.GetType();
        Component copy = destination.AddComponent(type);
        // As the engine copies a component: its saved fields only, not the engine's own state (started, enabled)
        // nor what the copy's Awake has just set up.
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsDefined(typeof(NonSerializedAttribute), false))
                    field.SetValue(copy, field.GetValue(original));
        return (T)copy;
    }

    /// <summary>The same copy as CopyComponent: fields alone are copied, no properties are run.</summary>
    public static Component CopyComponentFieldsOnly(Component original, GameObject destination)
    {
        return CopyComponent(original, destination);
    }

    public static Transform TopLevelParent(Transform transform)
    {
        return transform.root;
    }

    /// <summary>The first transform of the name below the root, depth first, the root itself first when includeSelf.</summary>
    public static Transform FindChildObjectRecursive(this Transform root, string name, bool includeSelf = true)
    {
        if (includeSelf && root.name == name)
            return root;
        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindChildObjectRecursive(root.GetChild(i), name, true);
            if (found != null)
                return found;
        }
        return null;
    }

    public static void ToggleAllColliders(this Transform root, bool state = false, bool includeChildren = true, bool includeTriggers = true)
    {
        Collider[] colliders = includeChildren ? root.GetComponentsInChildren<Collider>(true) : root.GetComponents<Collider>();
        foreach (Collider collider in colliders)
            if (includeTriggers || !collider.isTrigger)
                collider.enabled = state;
    }

    public static void ToggleIgnoreCollision(Transform a, Transform b, bool ignore, bool includeChildren = true)
    {
        Collider[] first = includeChildren ? a.GetComponentsInChildren<Collider>(true) : a.GetComponents<Collider>();
        Collider[] second = includeChildren ? b.GetComponentsInChildren<Collider>(true) : b.GetComponents<Collider>();
        foreach (Collider c1 in first)
            foreach (Collider c2 in second)
                UnityEngine.Physics.IgnoreCollision(c1, c2, ignore);
    }

    /// <summary>Runs the action after the delay, as long as the owner still lives and is active.</summary>
    public static Coroutine DelayAction(this MonoBehaviour owner, Action action, float delay)
    {
        return owner.StartCoroutine(DelayRoutine(action, delay));
    }

    private static IEnumerator DelayRoutine(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>Like DelayAction, on unscaled time, so it also runs out while the game is paused.</summary>
    public static Coroutine DelayActionUnscaled(this MonoBehaviour owner, Action action, float delay)
    {
        return owner.StartCoroutine(DelayUnscaledRoutine(action, delay));
    }

    private static IEnumerator DelayUnscaledRoutine(Action action, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        action();
    }

    /// <summary>Sets the value now and the restore value after the duration.</summary>
    public static void ToggleValue<T>(Action<T> setter, T value, T restore, float duration)
    {
        setter(value);
        StaticCoroutine.Do(() => setter(restore), duration);
    }

    /// <summary>Enables or disables the behaviour for the duration, then flips it back.</summary>
    public static void TemporaryStateToggle(Behaviour behaviour, bool state, float duration)
    {
        if (behaviour == null)
            return;
        behaviour.enabled = state;
        StaticCoroutine.Do(() => { if (behaviour != null) behaviour.enabled = !state; }, duration);
    }

    /// <summary>
    /// Gives the body the velocity that carries it to the target: a ballistic arc under gravity at
    /// no less than minSpeed, or a straight line at minSpeed without gravity.
    /// </summary>
    public static void LaunchAt(Rigidbody body, Vector3 target, bool useGravity = true, float minSpeed = 0f)
    {
        if (body == null)
            return;
        Vector3 origin = body.position;
        if (useGravity)
        {
            Vector3 velocity = Ballistics.CalculateLaunchVelocity(origin, target, -UnityEngine.Physics.gravity.y, Mathf.Min(minSpeed, MaxLaunchSpeed), MaxLaunchSpeed);
            if (!float.IsNaN(velocity.x))
                body.velocity = velocity;
        }
        else
        {
            body.velocity = (target - origin).normalized * minSpeed;
        }
    }

    public static void LaunchAt(Component launched, Vector3 target, bool useGravity = true, float minSpeed = 0f)
    {
        if (launched != null)
            LaunchAt(launched.GetComponent<Rigidbody>(), target, useGravity, minSpeed);
    }

    /// <summary>Launches the object's body on the arc that reaches the target after exactly the given time.</summary>
    public static void LaunchAndHitExactTime(Transform launched, Vector3 target, float timeToTarget)
    {
        Rigidbody body = launched.GetComponent<Rigidbody>();
        if (body != null && timeToTarget > 0f)
            body.velocity = Ballistics.CalculateLaunchVelocity(launched.position, target, -UnityEngine.Physics.gravity.y, timeToTarget);
    }

    /// <summary>Pushes every loose body within the radius away from the position, except the source's own.</summary>
    public static void ForceInRadius(Vector3 position, float radius, float force, GameObject source, float upwardsModifier = 0f)
    {
        var pushed = new HashSet<Rigidbody>();
        foreach (Collider collider in UnityEngine.Physics.OverlapSphere(position, radius))
        {
            Rigidbody body = collider.attachedRigidbody;
            if (body == null || body.isKinematic || (source != null && body.gameObject == source) || !pushed.Add(body))
                continue;
            body.AddExplosionForce(force, position, radius, upwardsModifier, ForceMode.Impulse);
        }
    }

    /// <summary>Outlines a circle of the radius around the centre on the horizontal plane.</summary>
    public static void DrawGizmoWireCircle(Vector3 center, float radius)
    {
        const int segments = 32;
        Vector3 previous = center + new Vector3(radius, 0f, 0f);
        for (int i = 1; i <= segments; i++)
        {
            float angle = i * Mathf.PI * 2f / segments;
            Vector3 next = center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
            Gizmos.DrawLine(previous, next);
            previous = next;
        }
    }
}
