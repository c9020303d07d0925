using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Playful.Unity.Config;
using Playful.Unity.Audio;
using Playful.Unity.Debug;

using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Gameplay.Triggerable
{
    /// <summary>
    /// Intended to act as a collectable that can be saved and tracked in the level settings.
    /// You can choose a prefab to spawn when the settings have loaded and the collectable has already been collected.
    /// Like a timetrial badge or something
    /// </summary>
    public class SpecialCollectable : TriggerOnPlayerTrigger {

        public string CollectableName;
        public GameObject ReplacementPrefabIfCollected = null;

        public bool MakesPlayerHappy = true;

        /// <summary>
        /// Backed by InstanceData rather than a static field, so the value belongs to whatever
        /// StaticVariables the current InstanceData store returns.
        /// </summary>
        public static string LastCollected {
            get { return InstanceData.Get<StaticVariables>().LastCollected; }
            private set { InstanceData.Get<StaticVariables>().LastCollected = value; }
        }

        /// <summary>
        /// Without a CollectableName, no coroutine is started and only an error is logged.
        /// </summary>
        void Start() {
            if (!string.IsNullOrEmpty(CollectableName)) {
                StartCoroutine(WaitForLevelSettingsThenDeactivateIfCollected());
            }
            else {
                DebugPlayful.LogError("Collectable on " + this.name + " does not have a CollectableName!");
            }
        }

        IEnumerator WaitForLevelSettingsThenDeactivateIfCollected()
        {
            throw new System.NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        protected override void OnPlayerEnter(PlayerController player)
        {
            throw new System.NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        /// <summary>
        /// Holder for LastCollected, reached only through InstanceData.Get so it lives in the
        /// instance data store.
        /// </summary>
        class StaticVariables
        {
            public string LastCollected = null;
        }
    }
}
