// Stand-in for Wwise's AkGameObj: marks a game object as one the sound engine places sounds on.
using UnityEngine;

public class AkGameObj : MonoBehaviour
{
    public bool isEnvironmentAware = true;

    // Set by the game on objects that come from its audio-object pool.
    public bool Pooled;

    public bool IsInitialized { get; private set; }

    public void Initialize() { IsInitialized = true; }

    // Returns the object to its unused state before it goes back into a pool.
    public void Reset()
    {
        if (IsInitialized) AkSoundEngine.StopAll(gameObject);
        IsInitialized = false;
    }
}
