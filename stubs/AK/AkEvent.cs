// Stand-in for Wwise's AkEvent: posts its event on this object (or on the object that set it off) whenever
// one of the object's trigger components fires.
using UnityEngine;

public class AkEvent : MonoBehaviour
{
    public AK.Wwise.Event data = new AK.Wwise.Event();
    public bool useOtherObject;

    public uint playingId { get; private set; }

    void Awake()
    {
        foreach (var trigger in GetComponents<AkTriggerBase>()) trigger.triggerDelegate += HandleEvent;
    }

    void OnDestroy()
    {
        foreach (var trigger in GetComponents<AkTriggerBase>()) trigger.triggerDelegate -= HandleEvent;
    }

    public void HandleEvent(GameObject in_gameObject)
    {
        playingId = data.Post(useOtherObject && in_gameObject != null ? in_gameObject : gameObject);
    }
}
