/*
 * Raises an UnlockUnseenEvent when any watched button reports unseen unlocks, or when any listed
 * element id belongs to an unlocked DLC package and has not yet been marked as seen. The check
 * runs each time the component is enabled and whenever DLC entitlements change, and the event is
 * sent at the end of the frame through a coroutine. Buttons are checked before the hard-coded ids,
 * and the first hit stops the search.
 */
using Playful.Events;
using Playful.SuperLucky.DownloadableContent;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.UnlockTracking
{
    public class UnlockUnseenNotifier : Element
    {
        /// <summary>
        /// An element id to check, together with the DLC package that must be unlocked before that
        /// id counts.
        /// </summary>
        [System.Serializable]
        struct WatchDlcElement
        {
            public string ElementId;
            public DownloadableContentStateManager.DlcPackageId DlcPackage;
        }

        [SerializeField]
        [Tooltip("UI elements to check if they have unseen unlocks (currently restricted to buttons)")]
        List<UIButton> _buttonsToCheck = new List<UIButton>();

        [SerializeField]
        [Tooltip("Prefer using _buttonsToCheck but if you're not able, you can hard-code element Ids in this list")]
        List<WatchDlcElement> _watchForDlcElementsUnseen = new List<WatchDlcElement>();

        /// <summary>
        /// Each check that finds something starts its own coroutine, so two successful checks in
        /// one frame send two events.
        /// </summary>
        IEnumerator SendUnlockUnseenEvent()
        {
            yield return new WaitForEndOfFrame();
            this.SendEvent(new UnlockUnseenEvent());
        }

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so entitlement changes trigger a check
            // even while the component is disabled.
            DownloadableContentStateManager.OnEntitlementsChanged += TrySendUnseenEvent;
        }

        private void OnDestroy()
        {
            DownloadableContentStateManager.OnEntitlementsChanged -= TrySendUnseenEvent;
        }

        private void OnEnable()
        {
            TrySendUnseenEvent();
        }

        void TrySendUnseenEvent()
        {            
            // Check button list
            bool hasUnseenUnlocks = false;
            foreach(var button in _buttonsToCheck)
            {
                if (button.HasUnseenUnlocks())
                {
                    hasUnseenUnlocks = true;
                    break;
                }
            }

            // Check IDs in DLC package
            if (!hasUnseenUnlocks)
            {
                foreach (var dlcElement in _watchForDlcElementsUnseen)
                {
                    // Both conditions must hold: an element of a package that is still locked
                    // never counts, however long it has gone unseen.
                    if (!UnlockableContentManager.Instance.IsDlcLocked(dlcElement.DlcPackage) && !UnlockableContentManager.Instance.HasElementSeenUnlock(dlcElement.ElementId))
                    {                        
                        hasUnseenUnlocks = true;
                        break;
                    }
                }
            }

            if (hasUnseenUnlocks)
            {
                StartCoroutine(SendUnlockUnseenEvent());
            }
        }

        public class UnlockUnseenEvent
        {
        }
    }
}
