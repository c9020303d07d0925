// Stand-in for UnityEngine.Events.UnityAction: the delegate a UnityEvent calls.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
