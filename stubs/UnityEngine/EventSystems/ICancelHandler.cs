// Stand-in for UnityEngine.EventSystems.ICancelHandler: receives OnCancel from the EventSystem.
namespace UnityEngine.EventSystems
{
    public interface ICancelHandler : IEventSystemHandler
    {
        void OnCancel(BaseEventData eventData);
    }
}
