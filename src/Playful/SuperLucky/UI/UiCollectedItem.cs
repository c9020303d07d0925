/*
 * Shows either a collected or a not-collected visual for one item ID, based on the loaded
 * profile's level stats. Each instance registers itself by ID in a static table in Start, so the
 * static Show can reach whichever instance holds that ID. On a duplicate ID the first registered
 * instance stays, unless the newcomer has _overrideExistingInstances set. Visual updates run in a
 * coroutine that waits for the profile to load. Hiding uses the animator's ScaleOut flag when an
 * animator exists, and otherwise deactivates both visuals.
 */
using Playful.Unity.Debug;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Ui {
    public class UiCollectedItem : MonoBehaviour {

        [SerializeField]
        bool _overrideExistingInstances;

        [SerializeField]
        bool _disableVisualOnStart;

        [SerializeField]
        string _itemID;

        [SerializeField]
        Animator _animator;

        [SerializeField]
        GameObject _notCollectedVisual;

        [SerializeField]
        GameObject _collectedVisual;

        [SerializeField]
        TMPro.TextMeshPro _collectedText;

        [SerializeField]
        TMPro.TextMeshPro _totalText;

        [SerializeField]
        bool _automaticShow = true;

        bool _collected = false;
        public string ItemID {
            get {
                return _itemID;
            }
        }
        static Dictionary<string,UiCollectedItem> uiCollectedItems = new Dictionary<string, UiCollectedItem>();

        /// <summary>
        /// IDs with no registered instance are ignored without logging; an instance is only
        /// reachable here after its Start has run.
        /// </summary>
        public static void Show(string ItemID, bool show) {
            if(uiCollectedItems.ContainsKey(ItemID)) {
                uiCollectedItems[ItemID].ShowInternal(show);
            }
        }

        private void ShowInternal(bool show) {
            if(show) {
                UpdateVisual();
            } else {
                DisableVisual();
            }
        }


        public void Start() {
            
            if(uiCollectedItems.ContainsKey(_itemID)) {
                if (_overrideExistingInstances) {
                    uiCollectedItems[_itemID] = this;
                }
            }else {
                uiCollectedItems.Add(_itemID, this);
            }
        }
        /// <summary>
        /// Skipped while the object is inactive or disabled, because a coroutine cannot be started
        /// then; OnEnable calls it again when _automaticShow is set.
        /// </summary>
        public void UpdateVisual() {
            if(isActiveAndEnabled) {
                StartCoroutine(UpdateVisualCoroutine());
            }
        }

        IEnumerator UpdateVisualCoroutine() {

            while (!SuperLuckyRecordManager.IsProfileLoaded) {
                yield return null;
            }

            // If the profile is loaded but has no level stats, the visuals are left unchanged.
            if (SuperLuckyRecordManager.Instance.LevelStats == null) {
                yield break;
            }

            _collected = SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem(_itemID);

            if(_animator != null) {
                // Clearing ScaleOut undoes an earlier DisableVisual before the Action trigger
                // plays.
                _animator.SetBool("ScaleOut", false);
                _animator.SetTrigger("Action");
            }
            if(_notCollectedVisual !=null ) {
                _notCollectedVisual.SetActive(!_collected);
            }
            if(_collectedVisual !=null) {
                _collectedVisual.SetActive(_collected);
            }
        }
        void DisableVisual() {
            if (_animator != null) {
                _animator.SetBool("ScaleOut", true);
            } else {
                if(_notCollectedVisual!=null ) {
                    _notCollectedVisual.SetActive(false);
                }
                if(_collectedVisual!=null ) {
                    _collectedVisual.SetActive(false);
                }
            }
        }

        private void OnEnable() {
            if(_automaticShow) {
                UpdateVisual();
            }

            // If the profile is already loaded, UpdateVisual has finished by now and this hides
            // its result. If not, the coroutine resumes on a later frame, and its visual changes
            // land after this call.
            if(_disableVisualOnStart) {
                DisableVisual();
            }
        }
    }

}
