/*
 * Switches on scene objects and components that match the current biome's darkness at Start. It
 * reads the flag from BiomeSettings, treating a missing instance as not dark. It then enables
 * every entry whose IsDarkEnvironment matches. Non-matching entries are left as they are. This
 * only enables and never disables.
 */
namespace Playful.SuperLucky.Startup
{
    using Playful.SuperLucky.Global;
    using System;
    using UnityEngine;
    public class EnvironmentEnabler : MonoBehaviour
    {
        [Serializable]
        private class EnvironmentSingleEnabler
        {
            public bool IsDarkEnvironment;

            public MonoBehaviour TargetComponent;
            public GameObject TargetObject;
        }

        [SerializeField]
        private EnvironmentSingleEnabler[] _environmentEnablers =
        {
            new EnvironmentSingleEnabler{IsDarkEnvironment = true},
            new EnvironmentSingleEnabler{IsDarkEnvironment = false},
        };

        private void Start()
        {
            bool isDarkEnvironment = false;
            if (BiomeSettings.Instance != null)
            {
                isDarkEnvironment = BiomeSettings.Instance.IsDarkEnvironment;
            }

            // Called before any target is switched on, so the targets are enabled only after Game
            // setup has run.
            Game.EnsureSetup();

            for (int i = 0; i < this._environmentEnablers.Length; ++i)
            {
                if (this._environmentEnablers[i].IsDarkEnvironment != isDarkEnvironment)
                {
                    continue;
                }

                MonoBehaviour component = this._environmentEnablers[i].TargetComponent;
                GameObject gameObject = this._environmentEnablers[i].TargetObject;

                if (component != null)
                {
                    component.enabled = true;
                }
                if (gameObject != null)
                {
                    gameObject.SetActive(true);
                }
            }
        }
    }
}
