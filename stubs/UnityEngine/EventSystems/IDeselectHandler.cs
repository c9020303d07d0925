// Stand-in for UnityEngine.EventSystems.IDeselectHandler: receives OnDeselect from the EventSystem.
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
