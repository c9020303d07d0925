/*
 * Once all scenes are loaded, moves this object vertically to the active level's DeathY, keeping
 * its X and Z. The static event handler is removed in OnDestroy.
 */
namespace Playful.SuperLucky.Startup
{
    using Playful.SuperLucky.Global;
    using UnityEngine;

    public class SetYToDeathY : MonoBehaviour
    {
        void OnAllScenesLoaded()
        {
            var original = transform.position;
            transform.position = new Vector3(original.x, GameConfiguration.Instance.ActiveLevelSettings.DeathY, original.z);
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
