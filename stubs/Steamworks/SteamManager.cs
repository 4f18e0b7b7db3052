// Stand-in for Steamworks.NET's SteamManager script: Steam is never running here unless a test says so.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager instance;
    bool initialized;

    /// <summary>
    /// Asking creates the manager when there is none, whose Awake starts the Steam API.
    /// </summary>
    public static bool Initialized => (instance != null ? instance : new GameObject("SteamManager").AddComponent<SteamManager>()).initialized;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        initialized = Steamworks.SteamAPI.Init();
    }
}
