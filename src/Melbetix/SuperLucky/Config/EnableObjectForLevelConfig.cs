/*
 * Activates, from a list of objects, the one whose config name matches the persistent level's
 * scene suffix and deactivates the rest. OnEnable applies the choice at once when the scene is
 * already ready; otherwise it subscribes to GameConfiguration's all-scenes-loaded event. A
 * subscription made that way lasts until OnDisable, so each later raise of the event reapplies the
 * choice.
 */
using System;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.Config
{
    public class EnableObjectForLevelConfig : MonoBehaviour
    {
        [Serializable]
        private class ConfigItem
        {
            public string ConfigName;
            public GameObject ObjectToEnable;
        }

        [Tooltip("Only applies in editor.")]
        [SerializeField] private string _debugConfig;
        [SerializeField] private ConfigItem[] _config;

        private void OnEnable()
        {
            if (GameConfiguration.Instance.IsSceneActiveAndReady)
            {
                OnAllScenesLoaded();
            }
            else
            {
                GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
            }
        }

        private void OnDisable()
        {
            // Removing a handler that was never added does nothing for a C# event, so this can run
            // unconditionally.
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }

        private void OnAllScenesLoaded()
        {
            string currentConfigName = null;

            // get config name (mostly scene suffix)
            currentConfigName = GameScenesInterface.GetConfiguredSceneSuffix(GameScenesInterface.PersistentLevelName);
            UnityEngine.Debug.LogFormat("Suffix: {0}", currentConfigName);
            bool foundCorrespondingConfig = false;

            // enable objects corresponding
            for (int i = 0; i < _config.Length; i++)
            {
                ConfigItem configItem = _config[i];
                if (configItem.ObjectToEnable == null)
                    continue;

                // Only the first matching entry, compared case-insensitively, is enabled; a later
                // entry with the same name falls to the else branch and is disabled. For example,
                // with names A, b and B and the suffix b, entry 1 is turned on and entries 0 and 2
                // are turned off.
                if (!foundCorrespondingConfig && string.Equals(configItem.ConfigName, currentConfigName, StringComparison.OrdinalIgnoreCase))
                {
                    foundCorrespondingConfig = true;
                    configItem.ObjectToEnable.SetActive(true);
                }
                else
                {
                    configItem.ObjectToEnable.SetActive(false);
                }
            }
        }
    }
}
