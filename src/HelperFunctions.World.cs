using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.Unity.Physics;
using UnityEngine;

public static partial class HelperFunctions
{
    /// <summary>The coin trinkets in a prefab, its children included.</summary>
    public static int CountShimmersInPrefab(GameObject prefab)
    {
        return CountTrinketsInPrefab(prefab, TrinketType.Coin);
    }

    /// <summary>The luck-letter trinkets in a prefab, its children included.</summary>
    public static int CountSpecialsInPrefab(GameObject prefab)
    {
        return CountTrinketsInPrefab(prefab, TrinketType.LuckLetter);
    }

    private static int CountTrinketsInPrefab(GameObject prefab, TrinketType type)
    {
        if (prefab == null)
        {
            return 0;
        }
        int count = 0;
        foreach (var trinket in prefab.GetComponentsInChildren<Trinket>(true))
        {
            if (trinket.GetTrinketType() == type)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>True when the child is the parent itself or lies anywhere below it.</summary>
    public static bool EqualsOrIsDeepChildOf(Transform child, Transform parent)
    {
        return child == parent || child.IsDeepChildOf(parent);
    }

    /// <summary>
    /// The velocity that carries the player from where it stands to the target on a ballistic
    /// arc, under the player's own gravity when asked.
    /// </summary>
    public static Vector3 CalculateLaunchVelocity(PlayerController player, Vector3 target, bool usePlayerGravity)
    {
        float gravity = -Physics.gravity.y * (usePlayerGravity ? player.DefaultGravityModifier : 1f);
        return Ballistics.CalculateLaunchVelocity(player.transform.position, target, gravity, 0f, MaxLaunchSpeed);
    }

    /// <summary>
    /// The pad's launch velocity for something starting at the origin, under the player's gravity
    /// when asked, and no slower than minSpeed.
    /// </summary>
    public static Vector3 CalculateLaunchVelocity(PlatformBounce pad, Vector3 origin, bool usePlayerGravity, float minSpeed)
    {
        float modifier = usePlayerGravity && PlayerController.Instance != null ? PlayerController.Instance.DefaultGravityModifier : 1f;
        Vector3 velocity = pad.CalculateLaunchVelocity(origin, -Physics.gravity.y * modifier);
        return velocity.magnitude < minSpeed ? velocity.normalized * minSpeed : velocity;
    }

    /// <summary>Outlines a circle of the radius around the centre in the plane the rotation turns the horizontal to.</summary>
    public static void DrawGizmoWireCircle(Vector3 center, float radius, Quaternion rotation)
    {
        const int segments = 32;
        Vector3 previous = center + rotation * new Vector3(radius, 0f, 0f);
        for (int i = 1; i <= segments; i++)
        {
            float angle = i * Mathf.PI * 2f / segments;
            Vector3 next = center + rotation * new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
            Gizmos.DrawLine(previous, next);
            previous = next;
        }
    }
}
