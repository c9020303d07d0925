/*
 * A map node that passes the fixed scene in _sceneName to the use callback on confirm.
 * UpdateUnlockStatus replaces the requirement result with false, so it always reports as locked.
 */
using System;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Ui.MapScreen
{
    public class MapJinxChest : MapNode
    {
        [SerializeField]
        private string _sceneName;

        public override void UpdateUnlockStatus()
        {
            base.UpdateUnlockStatus();
            IsUnlocked = false;
        }

        protected override void OnUseConfirm()
        {

            if (GameHook.Instance == null)
            {
                DebugPlayful.LogError("ChapterNode.UseNode: No GameHook.Instance! Can't load hub!");
                return;
            }

            // An unset scene name logs an error and the callback is not called.
            if (String.IsNullOrEmpty(_sceneName))
            {
                DebugPlayful.LogError("MapJinxChest.UseNode: sceneName is null or empty");
                return;
            }

            _usedNodeCallback(_sceneName);
        }
    }
}
