/*
 * Shows one floating text popup for whichever registered NPC speaker is closest to the player.
 * Speakers join and leave a list through the static PushSpeaker and PopSpeaker calls, which go to
 * the single live instance. Each Update picks the nearest speaker and, once a cooldown has passed,
 * switches to it in two steps: the frame that sees the change hides the old speaker and closes the
 * popup, and the next frame opens the popup and starts the new speaker's dialogue stack. The popup
 * follows the speaker's button on screen. While open, it moves to the next line on its own and
 * resizes to fit the text.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using TMPro;
using UnityEngine;

using Camera = UnityEngine.Camera;

namespace Playful.SuperLucky.DialogueSystemV2
{
    public class NpcSpeakerPopupManager : MonoBehaviour
    {
        private static readonly int OpenPopupTriggerId = Animator.StringToHash("OpenPopup");
        private static readonly int ClosePopupTriggerId = Animator.StringToHash("ClosePopup");

        /// <summary>
        /// Once the popup opens or closes, no new speaker is picked until this many seconds pass.
        /// For example, a close at t=10.0 allows the next choice at t=10.25.
        /// </summary>
        private const float ChangePopupStateCooldown = 0.25f;
        private const float SpeakerBoxPadding = 6.0f;
        private const float MaxSpeakerBoxHeight = 35.0f;
        private const float MaxSpeakerBoxWidth = 80.0f;

        /// <summary>
        /// The most recent Awake sets this. Until then, every static call does nothing or returns
        /// null or false.
        /// </summary>
        private static NpcSpeakerPopupManager _instance;

        [SerializeField] private TMP_Text _textMesh;
        [SerializeField] private Animator _animator;
        [SerializeField] private RectTransform _visualsRectTransform;
        [SerializeField] private float _moveToNextLineTime = 1.0f;

        private class NpcPopupSpeaker
        {
            public NpcSpeaker Speaker;
        }
        /// <summary>
        /// Speakers are kept in push order with no duplicates. GetBestSpeaker scans it in that
        /// order.
        /// </summary>
        private readonly List<NpcPopupSpeaker> _speakerStack = new List<NpcPopupSpeaker>();
        
        private bool _isOpen = false;
        private float _nextChangePopupStateTime = 0;
        /// <summary>
        /// Keeps the last anchor point, so the popup stays where it was while it closes after the
        /// speaker is cleared.
        /// </summary>
        private Vector3 _lastSpeakerPosition = Vector3.zero;
        private float _moveToNextLineTimer = 0;
        
        private NpcSpeaker _nextSpeaker = null;
        private NpcSpeaker _currentSpeaker;
        private bool _speakerChanged = false;

        public TMP_Text TextMesh => _textMesh;
        
        private void Awake()
        {
            _instance = this;
            I2.Loc.LocalizationManager.OnLocalizeEvent += UpdateTextFont;
            UpdateTextFont();
            
            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
        }

        private void UpdateTextFont()
        {
            if (_textMesh != null)
            {
                _textMesh.font = I2.Loc.LocalizationManager.GetCurrentFont();
            }
        }

        private void OnDestroy()
        {
            I2.Loc.LocalizationManager.OnLocalizeEvent -= UpdateTextFont;
            
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }

        /// <summary>
        /// Clears all popup and speaker state when the scenes finish loading, so no speaker stays
        /// in the list or stays active.
        /// </summary>
        private void OnAllScenesLoaded()
        {
            ClosePopup();
            _nextSpeaker = null;
            _currentSpeaker = null;
            _speakerStack.Clear();
        }
        
        public static TMP_Text GetTargetTextMeshProComp()
        {
            return _instance != null ? _instance._textMesh : null;
        }

        public static void PushSpeaker(NpcSpeaker speaker)
        {
            if (_instance != null)
            {
                _instance.PushSpeakerInternal(speaker);
            }
        }

        public static void PopSpeaker(NpcSpeaker speaker)
        {
            if (_instance != null)
            {
                _instance.PopSpeakerInternal(speaker);
            }
        }

        public static bool IsActiveSpeaker(NpcSpeaker speaker)
        {
            return _instance != null && _instance._currentSpeaker == speaker;
        }
        
        /// <summary>
        /// Pushing a speaker that is already listed does nothing, so its place in the scan order
        /// does not change.
        /// </summary>
        private void PushSpeakerInternal(NpcSpeaker speaker)
        {
            // Do not re-add the same speaker more than once
            int idx = _speakerStack.FindIndex((NpcPopupSpeaker s) => { return s.Speaker == speaker; });
            if (idx < 0)
            {
                _speakerStack.Add(new NpcPopupSpeaker { Speaker = speaker });
            }
        }

        private void PopSpeakerInternal(NpcSpeaker speaker)
        {
            // Popping a speaker that is not listed does nothing.
            int idx = _speakerStack.FindIndex((NpcPopupSpeaker s) => { return s.Speaker == speaker; });
            if (idx >= 0)
            {
                _speakerStack.RemoveAt(idx);
            }
        }
        
        private void OpenPopup()
        {
            if (_isOpen)
            {
                return;
            }
            
            // Clearing the opposite trigger first stops an unconsumed ClosePopup trigger from
            // firing after this open.
            _animator.ResetTrigger(ClosePopupTriggerId);
            _animator.SetTrigger(OpenPopupTriggerId);
            UnityEngine.Debug.Log("Open Popup");
            _isOpen = true;
            _nextChangePopupStateTime = Time.time + ChangePopupStateCooldown;
            
            // The auto-advance countdown starts over for the new speaker.
            _moveToNextLineTimer = _moveToNextLineTime;
        }

        private void ClosePopup()
        {
            if (!_isOpen)
            {
                return;
            }
            
            // Clearing the opposite trigger first stops an unconsumed OpenPopup trigger from
            // firing after this close.
            _animator.ResetTrigger(OpenPopupTriggerId);
            _animator.SetTrigger(ClosePopupTriggerId);
            UnityEngine.Debug.Log("Close Popup");
            _isOpen = false;
            _nextChangePopupStateTime = Time.time + ChangePopupStateCooldown;
            
            // The text goes back to its first page, so the next open does not continue on a later
            // page.
            _textMesh.pageToDisplay = 1;
        }
        
        private void Update()
        {
            if (PlayerController.Instance == null)
            {
                return;
            }
            
            var listenerPosition = PlayerController.Instance.transform.position;
            // This is the second half of a speaker switch set up in an earlier frame. OpenPopup
            // checks only _isOpen and not the cooldown, so the popup opens in the first Update
            // after the switch was flagged.
            if (_speakerChanged && _nextSpeaker != null)
            {
                _speakerChanged = false;
                // The current speaker is set before DoDialogueStack runs, so IsActiveSpeaker
                // already reports this speaker during that call.
                _currentSpeaker = _nextSpeaker;
                OpenPopup();
                _currentSpeaker.DoDialogueStack();
            }

            if (_nextChangePopupStateTime <= Time.time)
            {
                var bestSpeaker = GetBestSpeaker(listenerPosition);
                if (bestSpeaker != null)
                {
                    var npcSpeaker = bestSpeaker.Speaker;
                    if (_currentSpeaker != npcSpeaker)
                    {
                        // Force hide the previous active speaker
                        if (_currentSpeaker != null)
                        {
                            _currentSpeaker.ForceHideDialogue();
                        }

                        // Clearing _currentSpeaker means that, for the rest of this frame, the
                        // popup stays at the last anchor and the auto-advance block is skipped.
                        ClosePopup();
                        _speakerChanged = true;
                        _nextSpeaker = npcSpeaker;
                        _currentSpeaker = null;
                    }
                }
                else
                {
                    // With no speaker in range, the popup closes and any pending switch is
                    // cancelled.
                    if (_currentSpeaker != null)
                    {
                        _currentSpeaker.ForceHideDialogue();
                    }
                    
                    _currentSpeaker = null;
                    _nextSpeaker = null;
                    ClosePopup();
                }
            }
            
            // Reposition the Visuals
            if (_currentSpeaker != null)
            {
                _lastSpeakerPosition = _currentSpeaker.ButtonPosition;
            }

            var speakerPos = _lastSpeakerPosition;
            CameraManager cameraManager = CameraManager.Instance;
            // The speaker's world position is projected with the gameplay camera. The screen point
            // is then turned into local coordinates of this RectTransform through the HUD camera.
            UnityEngine.Camera worldCamera = cameraManager.HudCamera.GetComponentInChildren<UnityEngine.Camera>();
            UnityEngine.Camera cameraComponent = cameraManager.GetCameraComponent();
            
            var newPos = cameraComponent.WorldToScreenPoint(speakerPos);
            
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, newPos, worldCamera, out var localPoint);
            
            // Z is set to zero so the visuals stay flat in the canvas plane.
            _visualsRectTransform.transform.localPosition = new Vector3(localPoint.x, localPoint.y, 0.0f);

            if (_currentSpeaker == null)
            {
                return;
            }
            
            // character's textbox should auto-switch to next line when finished talking
            if (_isOpen)
            {
                // The countdown is held at full while the speaker is still rolling text out and
                // runs only after that. With _moveToNextLineTime at 1.0, the dialogue advances
                // about one second after the rollout ends.
                if (_currentSpeaker.IsRollOutDone())
                {
                    _moveToNextLineTimer -= Time.deltaTime;
                }
                else
                {
                    _moveToNextLineTimer = _moveToNextLineTime;
                }
                
                if (_moveToNextLineTimer <= 0.0f)
                {
                    _currentSpeaker.AdvanceDialogue();
                    _moveToNextLineTimer = _moveToNextLineTime;
                }
                
                // We change resize the visuals to the appropriate size if we are opened up.
                var sizeDelta = _visualsRectTransform.sizeDelta;
                // Size is the text's preferred size plus padding, capped at the maximum. A
                // preferred height of 20 gives 26, and a height of 40 gives 46, which is capped to
                // 35. A preferred width of 100 gives 106, which is capped to 80.
                sizeDelta.y = _textMesh.preferredHeight + SpeakerBoxPadding;
                sizeDelta.y = Mathf.Min(sizeDelta.y, MaxSpeakerBoxHeight);
                sizeDelta.x = _textMesh.preferredWidth + SpeakerBoxPadding;
                sizeDelta.x = Mathf.Min(sizeDelta.x, MaxSpeakerBoxWidth);
                _visualsRectTransform.sizeDelta = sizeDelta;
            }
        }

        private NpcPopupSpeaker GetBestSpeaker(Vector3 listenerPosition)
        {
            NpcPopupSpeaker best = null;
            float closestDistance = float.MaxValue;
            for(int i = 0; i < _speakerStack.Count; i++)
            {
                // Entries whose speaker is null, such as destroyed objects, are skipped.
                if (_speakerStack[i].Speaker == null)
                {
                    continue;
                }
                var playerPos = _speakerStack[i].Speaker.InteractPosition;
                // Squared distance gives the same order as true distance without a square root.
                // The strict less-than means that on a tie, the earlier entry in the list wins.
                float distance = Vector3.SqrMagnitude(listenerPosition - playerPos);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    best = _speakerStack[i];
                }
            }
            
            return best;
        }
    }
}
