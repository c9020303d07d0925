// Stand-in for UnityEngine.ISerializationCallbackReceiver: the asset reader calls OnAfterDeserialize once it has set an asset's fields; nothing else serializes.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
