/*
 * Polls its children every ten DelayedWork steps and calls GroupActivationMember.Remove on itself
 * when the group should no longer stay. By default it stays while any child is around according to
 * GroupActivationMember.IsAround. With DisableWhenAnyChildrenAreGone set, it stays only while the
 * child count still equals the count seen at Start and every child is around.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableGroupWhenChildrenAreGone : MonoBehaviour
{
    public bool DisableWhenAnyChildrenAreGone = false;

    private int _previousObjectCount;
	// Use this for initialization
	void Start()
	{
        DelayedWork.AddRepeated(new DelayedWorkAction(this, Check, null), 10);
        _previousObjectCount = transform.childCount;
	}
	
    void Check()
    {
        var shouldRemain = false;

        if (transform.childCount > 0)
        {
            // Strict-mode example: three children at Start and one destroyed gives a count of 2,
            // which differs from 3, so the loop is skipped and the group is removed. With no
            // children at all, the group is removed in either mode.
            if (!DisableWhenAnyChildrenAreGone ||
			    transform.childCount == _previousObjectCount)
            {
                for (var childCount = 0; childCount < transform.childCount; childCount ++)
                {
                    var child = transform.GetChild(childCount);

                    var aroundChild = GroupActivationMember.IsAround(child);
                    if (aroundChild)
                    {
                        shouldRemain = true;
                        if (!DisableWhenAnyChildrenAreGone)
                            break;
                    }
                    else if(DisableWhenAnyChildrenAreGone)
                    {
                        shouldRemain = false;
                        break;
                    }
                }
            }
        }

        if(!shouldRemain)
        {
            GroupActivationMember.Remove(this);
        }
    }
}
