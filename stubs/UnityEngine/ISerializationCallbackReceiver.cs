// Stand-in for UnityEngine.ISerializationCallbackReceiver: the stand-in engine serializes nothing, so it never calls these.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
