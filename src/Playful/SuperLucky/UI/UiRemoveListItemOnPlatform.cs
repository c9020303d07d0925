/*
 * Drops each configured object from the list when the running hardware platform matches its pair's
 * platform, then lays the list out again.
 */
using Playful.SuperLucky.Startup;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UiRemoveListItemOnPlatform : UIListItemRemover
    {
        [System.Serializable]
        private class PlatformItemPair
        {
            public RuntimePlatform PlatformToRemoveFrom;
            public GameObject ObjectToRemove;
        }

        [SerializeField] private PlatformItemPair[] _itemPairs;

        public override void RemoveFromList(UIList list)
        {
            for (int i = 0; i < _itemPairs.Length; i++)
            {
                // Matching uses DestroyOnHardwarePlatform.IsPlatformEqual rather than ==, so that
                // method's matching rules decide.
                if (!DestroyOnHardwarePlatform.IsPlatformEqual(Application.platform, _itemPairs[i].PlatformToRemoveFrom))
                {
                    continue;
                }
                // Only objects the list actually held are destroyed; layout runs even when nothing
                // was removed.
                if (list.ListObjects.Remove(_itemPairs[i].ObjectToRemove))
                {
                    DestroyImmediate(_itemPairs[i].ObjectToRemove);
                }
            }
            list.DoLayout();
        }
    }
}
