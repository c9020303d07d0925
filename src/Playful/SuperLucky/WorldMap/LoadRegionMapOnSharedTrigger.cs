/*
 * From Start, listens for the shared trigger named in _triggerToListenFor. Each time it fires, it
 * asks IWorldMapManager to load the map for _region, tagged as coming from an in-game trigger.
 */
using UnityEngine;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;
using Playful.Unity.Config;

namespace Playful.SuperLucky.WorldMap
{
    public class LoadRegionMapOnSharedTrigger : MonoBehaviour
    {
        [SerializeField]
        string _region;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)]
        string _triggerToListenFor;

        void Start()
        {
            Playful.Unity.Events.SharedTrigger.Listen(this, OnTrigger, _triggerToListenFor);
        }

        void OnTrigger()
        {
            // The manager is resolved through TypeRegistry on every trigger, not cached.
            IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            worldMapManager.LoadRegionMapLevel(_region, LoadMapRequestOrigin.InGameTrigger);
        }
    }
}
