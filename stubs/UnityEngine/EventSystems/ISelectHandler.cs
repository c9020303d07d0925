// Stand-in for UnityEngine.EventSystems.ISelectHandler: receives OnSelect from the EventSystem.
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
