// Stand-in for Steamworks.NET's SteamManager script: starts the Steam stand-in on first use and pumps its callbacks each frame.
using Steamworks;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;
    private bool m_bInitialized;

    private static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("SteamManager");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<SteamManager>();
            }
            return s_instance;
        }
    }

    public static bool Initialized { get { return Instance.m_bInitialized; } }

    private void Awake()
    {
        s_instance = this;
        m_bInitialized = SteamAPI.Init();
    }

    private void Update()
    {
        if (m_bInitialized)
        {
            SteamAPI.RunCallbacks();
        }
    }
}
