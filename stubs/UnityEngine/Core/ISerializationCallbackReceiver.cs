// Stand-in for UnityEngine.ISerializationCallbackReceiver: hooks around serialization (JsonUtility, Instantiate).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
