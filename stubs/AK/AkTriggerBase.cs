// Stand-in for Wwise's AkTriggerBase: a component that raises its delegate when its trigger condition happens.
using UnityEngine;

public abstract class AkTriggerBase : MonoBehaviour
{
    public delegate void Trigger(GameObject in_gameObject);

    public Trigger triggerDelegate = null;
}
