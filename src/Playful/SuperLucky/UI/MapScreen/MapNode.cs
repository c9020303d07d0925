/*
 * Base for map-screen nodes. On Start a coroutine waits for the profile to load, initializes each
 * revelation, computes IsUnlocked from the requirement list, and then sets IsInitialized. UseNode
 * stores a scene callback and runs the subclass's OnUseConfirm either directly or through a yes/no
 * dialog. The revelation coroutines wait for IsInitialized and handle revelations in list order,
 * skipping null entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.Unity.Debug;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Records;
using UnityEngine;

namespace Playful.SuperLucky.Ui.MapScreen
{
    public abstract class MapNode : TableNode
    {
        [SerializeField]
        private List<GameProgressRequirement> _unlockRequirements;

        [SerializeField]
        [Tooltip("The order of Revelations in this list specifies the order in which they will reveal if their requriements are met")]
        protected List<MapRevelation> _revelations;

        [SerializeField]
        protected string _visitationBlackboardKey;
        public string VisitationBlackboardKey { get { return _visitationBlackboardKey; } }

        public bool IsInitialized { get; protected set; }
        public bool IsUnlocked { get; protected set; }

        protected const string _destructiveActionDescLocTerm = "Menu_Warning";
        protected const string _cancelLocTerm = "dialog_no";
        protected const string _confirmLocTerm = "dialog_yes";

        /// <summary>
        /// Stored by UseNode. Subclasses call it from OnUseConfirm with the scene to load.
        /// </summary>
        protected Action<string> _usedNodeCallback;
        /// <summary>
        /// Kept so that a repeated Initialize can stop the running coroutine before starting a new
        /// one.
        /// </summary>
        UnityEngine.Coroutine _initializeCoroutine;

        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Safe to call again: any running initialization is stopped, and IsInitialized stays false
        /// until the new coroutine finishes.
        /// </summary>
        protected virtual void Initialize()
        {
            IsInitialized = false;

            if (_initializeCoroutine != null)
            {
                StopCoroutine(_initializeCoroutine);
                _initializeCoroutine = null;
                IsInitialized = false;
            }

            _initializeCoroutine = StartCoroutine(InitializeCoroutine());
        }

        protected virtual IEnumerator InitializeCoroutine()
        {
            // We need to wait until Superlucky's profile is loaded to advance
            //  b/c revelations and requirements are all based off of on-disk record data.
            while (!SuperLuckyRecordManager.IsProfileLoaded)
            {
                yield return null;
            }
            foreach (var revelation in _revelations)
            {
                if (revelation == null)
                {
                    continue;
                }
                revelation.Initialize();
            }

            // Do this before we present latest
            UpdateUnlockStatus();

            IsInitialized = true;
        }

        public virtual string GetSceneName()
        {
            return String.Empty;
        }

        // Returns true if used.
        public virtual bool UseNode(Action<string> usedNodeCallback, bool presentConfirmDlg = false)
        {
            _usedNodeCallback = usedNodeCallback;

            // Check for confirm
            if (presentConfirmDlg)
            {
                if (UiDialogueBox.IsDialogueActive())
                {
                    DebugPlayful.LogError("MapNode::UseNode - failed to display dlg as there is already one active");
                    return false;
                }

                UiDialogueBox.ShowDialogue(_destructiveActionDescLocTerm,
                                            _confirmLocTerm, _cancelLocTerm,
                                            OnUseConfirm, null);
            }
            else
            {
                OnUseConfirm();
            }
            return true;
        }

        protected abstract void OnUseConfirm();

        // Basically an "Initialize()"
        public virtual void UpdateUnlockStatus()
        {
            // Subclasses override this and may replace the result, as the landing spot and the
            // chest do.
            IsUnlocked = AreUnlockRequirementsMet();
        }

        public virtual void ResetAllRevelations(bool doSave = false)
        {
            foreach (var revelation in _revelations)
            {
                if (revelation == null)
                {
                    continue;
                }

                // doSave is passed to each revelation unchanged.
                revelation.ResetAll(doSave);
            }
        }

        public virtual bool HasAnyLatestRevelationsToPresent(bool isDebugStepThrough = false)
        {
            foreach (var revelation in _revelations)
            {
                if (revelation == null)
                {
                    continue;
                }

                // Returns on the first revelation that has something pending.
                if (revelation.HasAnyLatestToPreset(isDebugStepThrough))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual IEnumerator PresentAllLatestRevelations()
        {
            // An inactive object cannot start coroutines, so an inactive node presents nothing.
            if (!this.gameObject.activeInHierarchy)
            {
                yield break;
            }

            while (!IsInitialized)
            {
                yield return null;
            }

            foreach (var revealation in _revelations)
            {
                if (revealation == null)
                {
                    continue;
                }

                // Each revelation finishes before the next starts, so list order is reveal order.
                yield return StartCoroutine(revealation.PresentAllLatest());
            }
        }

        public virtual IEnumerator DebugPresentNextLatestRevelation()
        {
            while (!IsInitialized)
            {
                yield return null;
            }

            foreach (var revealation in _revelations)
            {
                if (revealation == null)
                {
                    continue;
                }

                // Step-through mode: presents only the first revelation that has something
                // pending, and only its next item.
                if (revealation.HasAnyLatestToPreset(true))
                {
                    yield return StartCoroutine(revealation.PresentNextLatest(true));
                    break;
                }
            }
        }

        private bool AreUnlockRequirementsMet()
        {
            var unlocked = GameProgressRequirement.AreAllPrerequisitesComplete(_unlockRequirements);
            return unlocked;
        }
    }
}
