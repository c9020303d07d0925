/*
 * A pre-level screen driven through a static instance. ShowLevel fades the camera out, fills in
 * the level name and the collected-item indicators, fades back in, then waits for the progress key
 * or Back. While the screen is up, the player gets a control override and, once grounded, a
 * position lock. Confirming or cancelling starts a fade-out that hides the screen, and its
 * callback stores the result that callers read through GetLastShowResult. That result reads None
 * while a show is pending.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Records;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Playful.SuperLucky.Camera;
using Playful.Unity.Debug;
using Playful.Unity.Config;
using Playful.SuperLucky.WorldMap;

namespace Playful.SuperLucky.Ui
{
    public class UiPreLevelScreen : MonoBehaviour
    {
        public enum ShowLevelResult
        {
            None,
            Cancel,
            StartLevel
        }

        /// <summary>
        /// Awake sets this, so the most recently awoken screen receives all static calls.
        /// </summary>
        private static UiPreLevelScreen _instance;

        [SerializeField] private GameObject _visualRoot;
        [SerializeField] private CameraFadeController _fadeController;
        [SerializeField] private TextMeshPro _levelNameText;
        [SerializeField] private float _fadeDuration = 0.35f;

        [Serializable]
        private class CollectiblePair
        {
            public string ItemId;
            public GameObject ToEnable;
            public GameObject ToDisable;
        }

        [SerializeField] private List<CollectiblePair> _collectibles = new List<CollectiblePair>();

        private Coroutine _activeRoutine;
        private string _levelToLoad;
        private ShowLevelResult _showResult;
        private Coroutine _lockRoutine;

        public static void ShowLevel(string levelId)
        {
            if (_instance == null)
            {
                DebugPlayful.LogErrorFormat("Failed to call UiPreLevelScreen.ShowLevel(\"{0}\"): No Instance for UiPreLevelScreen!", levelId);
                return;
            }

            _instance.ShowLevelInternal(levelId);
        }

        public static ShowLevelResult GetLastShowResult()
        {
            // With no instance, the result reads StartLevel rather than None.
            return _instance == null ? ShowLevelResult.StartLevel : _instance._showResult;
        }

        private void Awake()
        {
            _instance = this;
        }

        private void Start()
        {
            // The object hides itself right after setup and persists across scene loads;
            // ShowLevelInternal turns it back on.
            gameObject.SetActive(false);
            _visualRoot.SetActive(false);
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Until the player is grounded, horizontal velocity is zeroed and X and Z are held where
        /// they were when the routine began, so only Y changes. After that a position lock is added
        /// and the routine ends.
        /// </summary>
        private IEnumerator LockRoutine()
        {
            var player = PlayerController.Instance;
            var horizontalPosition = player.Position;

            while (player.MoveState != PlayerMoveState.Grounded)
            {
                player.SetXZVelocity(Vector3.zero);
                horizontalPosition.y = player.Position.y;
                player.Position = horizontalPosition;
                yield return null;
            }

            player.AddPositionLock(this);
        }

        private void SetControlOverride(bool state)
        {
            if (PlayerController.Instance == null)
            {
                return;
            }

            if (state)
            {
                PlayerController.Instance.AddControlOverride(this);

                // Only one lock routine runs at a time; turning the override off stops it and
                // clears the field so the next show can start a fresh one.
                if (_lockRoutine == null)
                {
                    _lockRoutine = StartCoroutine(LockRoutine());
                }
            }
            else
            {
                PlayerController.Instance.RemoveControlOverride(this);
                // The lock is removed even if the lock routine never reached the grounded state.
                PlayerController.Instance.RemovePositionLock(this);

                if (_lockRoutine != null)
                {
                    StopCoroutine(_lockRoutine);
                    _lockRoutine = null;
                }
            }
        }

        private void CancelRoutine()
        {
            if (_activeRoutine != null)
            {
                // A new ShowLevel call stops the previous show, and the listener that show
                // registered is removed first.
                GlobalInputManager.RemoveListener(this);
                StopCoroutine(_activeRoutine);
            }
        }

        private void ShowLevelInternal(string levelId)
        {
            _levelToLoad = levelId;
            // None marks the show as pending until confirm or cancel completes.
            _showResult = ShowLevelResult.None;
            CancelRoutine();
            // The object is activated before StartCoroutine, because Unity cannot start coroutines
            // on an inactive object.
            gameObject.SetActive(true);

            var mapManager = TypeRegistry.Resolve<IWorldMapManager>();
            var info = mapManager.GetLevelInfo(levelId);
            // "..." is shown when the world map has no info for this id.
            var name = "...";

            if (info != null)
            {
                name = info.GetLocalizedName();
            }
            
            _levelNameText.text = name;

            _activeRoutine = StartCoroutine(ShowLevelRoutine());
        }

        private void ShowLevelContent()
        {
            // This uses the record for the level, creating one if none exists. Each pair shows
            // ToEnable when its item has been collected and ToDisable otherwise; null objects are
            // skipped.
            var info = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(_levelToLoad);

            for (var i = 0; i < _collectibles.Count; ++i)
            {
                var set = _collectibles[i];
                var hasCollected = info.LevelStats.HasCollectedItem(set.ItemId);

                if (set.ToEnable != null)
                {
                    set.ToEnable.SetActive(hasCollected);
                }

                if (set.ToDisable != null)
                {
                    set.ToDisable.SetActive(!hasCollected);
                }
            }
        }

        private IEnumerator FadeOutAndDisable(Action onComplete)
        {
            // The visuals are switched off while the fade covers the view, and the object is
            // deactivated only after the fade back in has finished.
            _fadeController.FadeOut(_fadeDuration);
            yield return new WaitForSeconds(_fadeDuration);
            _visualRoot.SetActive(false);
            _fadeController.FadeIn(_fadeDuration);
            yield return new WaitForSeconds(_fadeDuration);
            gameObject.SetActive(false);
            SetControlOverride(false);
            onComplete?.Invoke();
        }

        private void DoLevelLoad()
        {
            GlobalInputManager.RemoveListener(this);
            // The result is set from the fade-out's completion callback, not when the key is
            // pressed.
            _showResult = ShowLevelResult.StartLevel;
        }

        private void DoCancel()
        {
            GlobalInputManager.RemoveListener(this);
            _showResult = ShowLevelResult.Cancel;
        }

        private IEnumerator ShowLevelRoutine()
        {
            // The player is taken over before the first fade starts.
            SetControlOverride(true);
            _visualRoot.SetActive(false);
            _fadeController.FadeOut(_fadeDuration);
            yield return new WaitForSeconds(_fadeDuration);
            // Content is filled in while the view is fully faded, before the visuals reappear.
            ShowLevelContent();
            _visualRoot.SetActive(true);
            _fadeController.FadeIn(_fadeDuration);
            yield return new WaitForSeconds(_fadeDuration);
            // Listening starts only after the fade-in, so keys pressed during the transition are
            // not acted on.
            GlobalInputManager.AddListener(this);

            while (true)
            {
                // Keys count only while this screen has input focus; if both are down in the same
                // frame, the progress key wins.
                if (GlobalInputManager.HasFocus(this))
                {
                    if (GlobalInputManager.IsProgressKeyDown)
                    {
                        // Breaking ends this routine, and the separate fade coroutine carries out
                        // the close.
                        StartCoroutine(FadeOutAndDisable(DoLevelLoad));
                        break;
                    }
                    if (UIInputManager.Back.WasPressed)
                    {
                        StartCoroutine(FadeOutAndDisable(DoCancel));
                        break;
                    }
                }

                yield return null;
            }
        }
    }
}
