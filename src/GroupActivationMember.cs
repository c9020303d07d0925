using UnityEngine;

/// <summary>
/// Membership of an object in its parent group: a member is around while it is active, and a
/// removed member is switched off so it no longer keeps its group alive.
/// </summary>
public static class GroupActivationMember
{
    public static bool IsAround(Transform member)
    {
        return member != null && member.gameObject.activeSelf;
    }

    public static void Remove(Component member)
    {
        if (member != null)
        {
            Remove(member.gameObject);
        }
    }

    public static void Remove(GameObject member)
    {
        if (member != null)
        {
            member.SetActive(false);
        }
    }
}
