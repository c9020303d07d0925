// Stand-in for Wwise's AkInitializer: the scene component that starts the sound engine, renders audio once a
// frame and stops the engine when it goes away.
using UnityEngine;

public class AkInitializer : MonoBehaviour
{
    static AkInitializer _instance;

    public static string GetCurrentLanguage() { return AkSoundEngine.GetCurrentLanguage(); }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }
        _instance = this;
        AkSoundEngine.Init();
        if (!string.IsNullOrEmpty(AkSoundEngineController.s_Language)) AkSoundEngine.SetCurrentLanguage(AkSoundEngineController.s_Language);
    }

    void LateUpdate() { AkSoundEngine.RenderAudio(); }

    void OnDestroy()
    {
        if (_instance != this) return;
        _instance = null;
        AkSoundEngine.Term();
    }
}
