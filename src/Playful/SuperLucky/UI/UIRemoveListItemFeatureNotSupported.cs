/*
 * Walks the serialized pairs, each linking a feature to the list object standing for it, and drops
 * the object of every unsupported feature from the list before laying the list out again.
 */
using Playful.SuperLucky.Startup;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UIRemoveListItemFeatureNotSupported : UIListItemRemover
    {
        public enum FeatureType
        {
            SelectProfile,
            ExitGame
        }
        [System.Serializable]
        private class FeatureItemPair
        {
            public FeatureType Feature;
            public GameObject ObjectToRemove;
        }
        [SerializeField] private FeatureItemPair[] _itemPairs;

        public override void RemoveFromList(UIList list)
        {
            for (int i = 0; i < _itemPairs.Length; i++)
            {
                if (IsFeatureSupported(_itemPairs[i].Feature))
                {
                    continue;
                }
                // Remove returns false when the object is not in the list, so only objects the
                // list actually held are destroyed.
                if (list.ListObjects.Remove(_itemPairs[i].ObjectToRemove))
                {
                    DestroyImmediate(_itemPairs[i].ObjectToRemove);
                }
            }
            // Layout runs even when nothing was removed.
            list.DoLayout();
        }

        /// <summary>
        /// Only SelectProfile is reported unsupported; ExitGame and any other value count as
        /// supported, so their items stay.
        /// </summary>
        private bool IsFeatureSupported(FeatureType feature)
        {
            if (feature == FeatureType.SelectProfile)
            {
                return false;
            }
            return true;
        }
    }
}
