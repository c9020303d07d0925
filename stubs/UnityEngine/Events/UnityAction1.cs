// Stand-in for UnityEngine.Events.UnityAction<T0>: the delegate a UnityEvent<T0> calls.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}
