/*
 * Once all scenes are loaded, writes this object's world Y position into the active level's
 * DeathY. The handler is removed in OnDestroy so the static event no longer calls it.
 */
namespace Playful.SuperLucky.Startup
{
    using Playful.SuperLucky.Global;
    using UnityEngine;

    public class SetDeathYToY : MonoBehaviour
    {
        void OnAllScenesLoaded()
        {
            GameConfiguration.Instance.ActiveLevelSettings.DeathY = transform.position.y;
        }

        void Awake()
        {
            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
        }

        void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }
    }
}
