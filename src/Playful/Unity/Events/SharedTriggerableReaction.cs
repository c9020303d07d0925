/*
 * Holds one designer-configured reaction, chosen by the serialized string _reaction, and runs it
 * when React is called. Initialize, or InitializeWithGraph (which also resolves exposed references
 * through a playable graph's resolver), is expected to run first: it sets the owning parent
 * object, the cooldown baseline and the parsed _reactionType, which otherwise stays at its default
 * None. React applies the cooldown and an optional delay, then DoReaction dispatches on
 * _reactionType to animator calls, enable toggles, audio, fades, blackboard and signal updates,
 * quests, camera, rumble, trauma, rewards, timers and timelines. Several reactions act on
 * _targetGameObject and fall back to the parent when it is null. The static HudLockGameObject is
 * shared by every instance as the key passed for HUD hide and show locks.
 */
using System;
using System.Collections.Generic;
using Playful.Core.Extensions;
using Playful.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.QuestSystem;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Rewards;
using Playful.Unity.Audio;
using UnityEngine;

using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.Unity.DesignerTools;
using Playful.SuperLucky.Timeline;

namespace Playful.Unity.Events
{
    [Serializable]
    public class SharedTriggerableReaction
    {
        /// <summary>
        /// Reactions are saved by member name in the string field _reaction rather than as a
        /// numeric field, and DoReaction compares against these members one by one.
        /// </summary>
        public enum ReactionType
        {
            None,
            SetAnimTrigger,
            Destroy,
        	PlaySound,
            PlayEffect,
            ScaleTime,
            UpdateBlackboard,
            SetSignalStates,
            SetEnabledMulti,
            UpdateQuest,
            LogString,
            SetAnimBool,
            SetAnimFloat,
            SetAnimInt,
            /// <summary>
            /// These two members have no branch in DoReaction, so a reaction parsed to either of
            /// them does nothing when triggered.
            /// </summary>
            _Removed_, // OLD: ToggleHUD
            _Removed2_, // OLD: Camera3DSwitch
            ShowHud,
            HideHud,
            StartRumble,
            StopRumble,
            ReleaseFadeOut,
            RequestFadeOut,
            SetAudioState,
            ApplyTrauma,
            ExplodeRewards,
            SetCameraHomeDirection,
            SendCameraHint,
            ManuallyTrigger,
            IssueTransforminatorInstruction,
            ManipulateTimer,
            TimelineStartManual,
            SetFadeColor
        }

        /// <summary>
        /// Holds the enum member's name; Initialize parses it into _reactionType, and an empty
        /// string leaves the type at None.
        /// </summary>
        [SerializeField]
        [PlayfulEnum(typeof(ReactionType))]
        private string _reaction = nameof(ReactionType.SetEnabledMulti);
        /// <summary>
        /// Not serialized: this parsed cache is what DoReaction and OnDisable test, set only by
        /// Initialize or CreateSharedTriggerableReaction.
        /// </summary>
        private ReactionType _reactionType;
        [SerializeField]
        private List<EnableState> _toggleEnableStates = new List<EnableState>(); // Used for SetEnabled, literally defines which objects, components, etc to enable / disable

        /// <summary>
        /// Seconds, counted from the last time DoReaction ran (after any delay), during which React
        /// ignores calls; zero never blocks.
        /// </summary>
        [SerializeField]
        private float _cooldown;
        /// <summary>
        /// Exactly zero runs the reaction inside React; any other value defers it through
        /// StaticCoroutine.Do.
        /// </summary>
        [SerializeField]
        private float _delayBeforeReacting;
        /// <summary>
        /// Resolved by InitializeWithGraph and copied into _targetGameObject only when the
        /// resolution returns an object.
        /// </summary>
        [SerializeField]
        protected ExposedReference<GameObject> _exposedRefToGameObjectTarget;
        /// <summary>
        /// PlaySound, PlayEffect and ApplyTrauma use this object and fall back to _parent when it
        /// is null; Destroy uses it only with _destroyTarget; the animator reactions search its
        /// children for an Animator.
        /// </summary>
        [SerializeField]
        protected GameObject _targetGameObject;
        [Tooltip("The string to set for the animator's SetTrigger call")]
        [SerializeField]
        string _animTrigger;
        [Tooltip("The bool to set for the animator's SetBool call")]
        [SerializeField]
        string _animBoolParameter;
        [SerializeField]
        bool _animBool;
        [Tooltip("The float to set for the animator's SetFloat call")]
        [SerializeField]
        string _animFloatParameter;
        [SerializeField]
        float _animFloat;
        [Tooltip("The int to set for the animator's SetInt call")]
        [SerializeField]
        string _animIntParameter;
        [SerializeField]
        int _animInt;

        /// <summary>
        /// When left null, the first SetAnim call with a target finds an Animator in the target's
        /// children and caches it here, so later calls keep using that animator even if the target
        /// changes.
        /// </summary>
        [SerializeField]
        [Tooltip("animator to call SetTrigger on")]
        Animator _animator;
        /// <summary>
        /// Chooses what Destroy removes: true destroys _targetGameObject (nothing if it is null),
        /// false destroys the parent object.
        /// </summary>
        [SerializeField]
        bool _destroyTarget;

        [SerializeField]
        protected string _effectToPlay;

        /// <summary>
        /// _startScale, _endScale and _timeScaleDuration are handed unchanged to
        /// TimeController.TweenTime by ScaleTime.
        /// </summary>
        [SerializeField]
        float _startScale;

        [SerializeField]
        float _endScale;
        [SerializeField]
        float _timeScaleDuration;
        /// <summary>
        /// Only the quest's name is read, so it must be assigned for UpdateQuest.
        /// </summary>
        [SerializeField]
        Quest _questToUpdate;
        [SerializeField]
        QuestInfo.QuestProgressInfo _questProgressToUpdate;
        /// <summary>
        /// With PlaySound, lets the play and loop events start only on the first trigger; stopping
        /// an active sound still happens on later triggers.
        /// </summary>
        [SerializeField]
        bool _playOnce;

        [SerializeField]
        bool _hasHdRumble;

        /// <summary>
        /// Also read by ApplyTrauma, where true follows the target transform and false uses its
        /// position at the moment of the call.
        /// </summary>
        [Tooltip("Play attached to this gameObject")]
        [SerializeField]
        bool _playAttached = true;
        [SerializeField]
        AK.Wwise.Event _playSoundEvent;
        /// <summary>
        /// The hidden name strings, not the Event fields beside them, are what OnPlaySoundTrigger
        /// posts and compares against each handle's EventName.
        /// </summary>
        [SerializeField, HideInInspector]
        string _playSoundName;
        [SerializeField]
        AK.Wwise.Event _loopSoundEvent;
        [SerializeField, HideInInspector]
        string _loopSoundName;
        [SerializeField]
        AK.Wwise.Event _stopSoundEvent;
        [SerializeField, HideInInspector]
        string _stopSoundName;
        /// <summary>
        /// Read only by OnDisable, and only when this is a PlaySound reaction.
        /// </summary>
        [SerializeField]
        bool _stopSoundOnDisable;
        /// <summary>
        /// Used when a retrigger stops active sounds; OnDisable stops them without passing this
        /// value.
        /// </summary>
        [Tooltip("How long to fade out when stopping the sound")]
        [SerializeField]
        float _stopFadeDuration = 0.25f;
        /// <summary>
        /// Compared against the listener's distance in PlayAudio; capped at 150 unless
        /// _overrideHardLimit is set.
        /// </summary>
        [Tooltip("The effect will not trigger when it is at least this far from the player")]
        [SerializeField]
        float _ignoreOutsideOfRange = 50f;
        /// <summary>
        /// When the current internal level name equals this value, OnDisable also drops the play
        /// and loop handles after stopping them, so the next trigger finds no active sound and
        /// simply starts again.
        /// </summary>
        static readonly string LevelToClearPlaySoundReferencesOnDisable = "SP_Boss_01";
        [Tooltip("True: Consecutive triggers Start and Stop the sound effect. False: Consecutive triggers Restart the sound effect")]
        [SerializeField]
        bool _toggleStartStop; // Used for Wwise Start and Stop
        [Tooltip("Override hardcoded range limit of 150. Use sparingly!")]
        [SerializeField]
        bool _overrideHardLimit;
        /// <summary>
        /// Applied with SetValue by SetAudioState.
        /// </summary>
        [SerializeField]
        AK.Wwise.State _audioState;
        [SerializeField]
        float _fadeLengthInSeconds;

        /// <summary>
        /// StartRumble and StopRumble do nothing while this is null.
        /// </summary>
        [SerializeField]
        RumbleProfile _rumbleProfile;
        [SerializeField]
        TraumaProfile _traumaProfile;
        /// <summary>
        /// Stop ignores profile, length and range and only stops trauma on the target; every other
        /// value applies _traumaProfile.
        /// </summary>
        [SerializeField]
        TraumaUtility.TraumaPlayType _traumaPlayType;
        [SerializeField]
        float _traumaLength;
        [SerializeField]
        float _traumaAttenuationRange = float.NaN; // NaN means don't do persistence
        [SerializeField]
        bool _traumaSoundAttached;

        [SerializeField]
        string _debugStringToLog = "Example";

        /// <summary>
        /// The splosion and reward settings below are copied into a RewardDispenser only when
        /// ExplodeRewards has to add one to the parent; a dispenser already present keeps its own
        /// values.
        /// </summary>
        [SerializeField]
        int _splosionCount = 1;
        [SerializeField]
        GameObject _rewardPrefab;
        [SerializeField]
        string _rewardSpawnSound;
        [SerializeField]
        Transform _splosionSourceTransform;
        [SerializeField]
        Transform _splosionDestinationTransform;
        [SerializeField]
        float _splosionSpawnRadius = 2f;
        [SerializeField]
        float _splosionLaunchRadius = 6f;
        [SerializeField]
        float _splosionMinLaunchSpeed = 16f;
        [SerializeField]
        int _rewardsPerSplosion = 3;

        /// <summary>
        /// Passed to GlobalFadeController.ApplyCustomFadeColor by SetFadeColor.
        /// </summary>
        [SerializeField]
        Color _customFadeColor;
        /// <summary>
        /// One global blackboard entry written by UpdateBlackboard: the bool stored under Key is
        /// the inverse of Erased, so Erased false writes true and Erased true writes false.
        /// </summary>
        [Serializable]
        public class BlackboardState
        {
            public string Key;
            public bool Erased;

            /// <summary>
            /// source is passed straight to SetBool; DoReaction passes null.
            /// </summary>
            public void FlushToBlackboard(Component source)
            {
                SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(Key, !Erased, source);
            }
        }

        [SerializeField]
        List<BlackboardState> _blackboardStateUpdates = new List<BlackboardState>();
        /// <summary>
        /// SetSignalStates sends State true as the signal value 1.0 and false as 0.0, keyed by
        /// Name.
        /// </summary>
        [System.Serializable]
        public class SignalState
        {
            public string Name;
            public bool State;
        }

        /// <summary>
        /// Builds a reaction from code. The legacy name SetEnabled is mapped to SetEnabledMulti
        /// before parsing. _reactionType is set here, but _parent stays null until Initialize runs;
        /// Initialize parses the same _reaction string again, so the type does not change.
        /// </summary>
        public static SharedTriggerableReaction CreateSharedTriggerableReaction(string _type)
        {
            if(_type == "SetEnabled")
            {
                _type = nameof(ReactionType.SetEnabledMulti);
            }

            SharedTriggerableReaction reaction = new SharedTriggerableReaction();
            reaction._reaction = _type;
            reaction._reactionType = reaction._reaction.ToEnum<ReactionType>();
            return reaction;
        }

        /// <summary>
        /// These getters return the live lists, so callers edit this reaction's own entries rather
        /// than a copy.
        /// </summary>
        public List<EnableState> ToggleEnableStates { get => _toggleEnableStates; set => _toggleEnableStates = value; }

        public List<BlackboardState> BlackBoardStateUpdates { get => _blackboardStateUpdates; set => _blackboardStateUpdates = value; }

        public List<SignalState> SignalStateUpdates { get => _signalStateUpdates; set => _signalStateUpdates = value; }

        /// <summary>
        /// One entry of a SetEnabledMulti reaction; every non-null target field in it is applied,
        /// so one entry can drive an object, a component, particles, a collider, an animator and an
        /// LOD group at once.
        /// </summary>
        [Serializable]
        public class EnableState
        {
            [Tooltip("Can set enabled to true or to false")]
            public bool Enabled;
            [Tooltip("Toggles enabled after first value is sent")]
            public bool ToggleEnabled;
            [Tooltip("Which object should be enabled or disabled?")]
            public GameObject ObjectToEnable;
            [Tooltip("Which exposed ref should be enabled or disabled?")]
            public ExposedReference<GameObject> ExposedRefToObjectToEnable;
            [Tooltip("Which component should be enabled or disabled?")]
            public MonoBehaviour ComponentToEnable;           
            [Tooltip("The particle system to turn on or off.")]
            public ParticleSystem ParticleSystemToEnable;
            [Tooltip("The collider to turn on or off.")]
            public Collider ColliderToEnable;
            [Tooltip("The animator to turn on or off.")]
            public Animator AnimatorToEnable;
            [Tooltip("The LOD to turn on or off.")]
            public LODGroup LODGroupToEnable;

            /// <summary>
            /// With ToggleEnabled set, each non-null target flips from its current state and
            /// Enabled is ignored; otherwise each is forced to Enabled. Example: a collider that is
            /// enabled becomes disabled under ToggleEnabled, and stays enabled with ToggleEnabled
            /// false and Enabled true.
            /// </summary>
            public void TryToggle()
            {
                if (ToggleEnabled)
                {
                    if (ObjectToEnable != null)
                    {
                        ObjectToEnable.SetActive(!ObjectToEnable.activeSelf);
                    }
                    if (ComponentToEnable != null)
                    {
                        ComponentToEnable.enabled = !ComponentToEnable.enabled;
                    }
                    if (ParticleSystemToEnable != null)
                    {
                        // A particle system is toggled by its playing state: a playing system
                        // stops, any other state starts it.
                        if (ParticleSystemToEnable.isPlaying)
                        {
                            ParticleSystemToEnable.Stop();
                        }
                        else
                        {
                            ParticleSystemToEnable.Play();
                        }
                    }
                    if (ColliderToEnable != null)
                    {
                        ColliderToEnable.enabled = !ColliderToEnable.enabled;
                    }
                    if (AnimatorToEnable != null)
                    {
                        AnimatorToEnable.enabled = !AnimatorToEnable.enabled;
                    }
                    if (LODGroupToEnable != null)
                    {
                        LODGroupToEnable.enabled = !LODGroupToEnable.enabled;
                    }
                }
                else
                {
                    if (ObjectToEnable != null)
                    {
                        ObjectToEnable.SetActive(Enabled);
                    }
                    if (ComponentToEnable != null)
                    {
                        ComponentToEnable.enabled = Enabled;
                    }
                    if (ParticleSystemToEnable != null)
                    {
                        if (Enabled)
                        {
                            ParticleSystemToEnable.Play();
                        }
                        else
                        {
                            ParticleSystemToEnable.Stop();
                        }
                    }
                    if (ColliderToEnable != null)
                    {
                        ColliderToEnable.enabled = Enabled;
                    }
                    if (AnimatorToEnable != null)
                    {
                        AnimatorToEnable.enabled = Enabled;
                    }
                    if (LODGroupToEnable != null)
                    {
                        LODGroupToEnable.enabled = Enabled;
                    }
                }

                // Runs after either branch whenever the object ends up active; disabling its
                // DisableOnStart component means Unity will not call that component's Start while
                // it stays disabled.
                if (ObjectToEnable != null && ObjectToEnable.activeSelf)
                {
                    var disableOnStart = ObjectToEnable.GetComponent<DisableOnStart>();
                    if (disableOnStart != null)
                    {
                        disableOnStart.enabled = false;
                    }
                }
            }
        }

        [SerializeField]
        List<SignalState> _signalStateUpdates = new List<SignalState>();

        /// <summary>
        /// Lazily creates one empty GameObject shared by all instances, so HideHud and ShowHud on
        /// any reaction pass the same key object. If that object has been destroyed, Unity's null
        /// comparison makes the getter create a new one, which is then used as the key from that
        /// point on.
        /// </summary>
        public static GameObject HudLockGameObject
        {
            get
            {
                if (_hudLockGameObject == null)
                {
                    _hudLockGameObject = new GameObject();
                }

                return _hudLockGameObject;
            }
        }
        private static GameObject _hudLockGameObject;

        /// <summary>
        /// The orbit settings below are passed unchanged to SetAutoOrbitParameters by
        /// SetCameraHomeDirection.
        /// </summary>
        [SerializeField]
        [Tooltip("smaller duration = faster orbit, bigger duration = slower orbit")]
        float _autoOrbitDuration = 4.5f;
        /// <summary>
        /// Converted to a direction vector by GetHomeDirectionFromAngle before use.
        /// </summary>
        [SerializeField]
        [Tooltip("Deflection in from z forward, CW is positive")]
        float _enterHomeHeading;
        [SerializeField]
        [Tooltip("Time in seconds that the transition will last (if player moving full speed)")]
        bool _overrideAutoOrbitDuration;
        [SerializeField]
        [Tooltip("Regardless of what direction player moves, auto orbit in specified home direction")]
        bool _autoOrbitIndependentOfPlayerDirection;
        [SerializeField]
        [Tooltip("Regardless of whether player is moving or how fast, auto orbit in specified home direction at fixed rate")]
        bool _autoOrbitIndependentOfPlayerSpeed;
        [SerializeField]
        [Tooltip("On entering volume, camera will begin oribiting to always stay behind player")]
        bool _headingFollowsPlayerDirection;
        [SerializeField]
        CameraHint _cameraHint;
        /// <summary>
        /// Name of a shared trigger; when not empty, SendCameraHint listens for it and
        /// InvalidateCameraHint marks the hint invalid once it fires.
        /// </summary>
        [SerializeField]
        string _invalidateHintOnTriggerReceived;
        /// <summary>
        /// When true, TimelineStartManual activates the helper's GameObject before starting its
        /// sequence.
        /// </summary>
        [SerializeField]
        bool _enableHelperIfDisabled = true;


        /// <summary>
        /// The targets for ManuallyTrigger, IssueTransforminatorInstruction, ManipulateTimer and
        /// TimelineStartManual; each of those reactions does nothing while its target is null.
        /// </summary>
        [SerializeField]
        SharedTriggerable _targetTriggerable;

        [SerializeField]
        Transforminator _targetTranforminator;

        [SerializeField]
        TransforminatorInstruction _transforminatorInstruction;

        [SerializeField]
        TimerComponent _targetTimerComponent;
        [SerializeField]
        TimerComponent.TimerAdjustmentType _timerAdjustmentType;
        [SerializeField]
        bool _resetTimerToStart;
        [SerializeField]
        bool _isTimerLooping;

        [SerializeField]
        TimelineHelper _targetTimelineHelperComponent;

        /// <summary>
        /// Time.time at which DoReaction last ran; React compares against it plus _cooldown.
        /// </summary>
        float _lastReactTime = 0;


        /// <summary>
        /// Handles from the most recent posts, or null when PlayAudio skipped the post;
        /// OnPlaySoundTrigger inspects the play and loop handles to decide between stopping and
        /// restarting.
        /// </summary>
        private PlayfulAudioObject _playSound;
        private PlayfulAudioObject _loopSound;
        private PlayfulAudioObject _stopSound;
        private bool _playedOnce;
        /// <summary>
        /// Cached by GetListenerTransform once found.
        /// </summary>
        private Transform _listenerTransform;
        /// <summary>
        /// The owning object passed to Initialize; used as a fallback target, as the requester for
        /// fades and signals, and as the host for RewardDispenser.
        /// </summary>
        private GameObject _parent;
        /// <summary>
        /// Set true by each SendCameraHint and false by InvalidateCameraHint; the camera hint event
        /// receives IsCameraHintValid to query it.
        /// </summary>
        private bool _isCameraHintValid = true;

        /// <summary>
        /// Looks the listener up once and caches it. While CameraManager, the flat-screen camera or
        /// its listener is missing it returns null, and the lookup is retried on the next call.
        /// </summary>
        private Transform GetListenerTransform()
        {
            if (_listenerTransform == null && CameraManager.Instance != null)
            {
                var flatscreenCam = CameraManager.Instance.GetFlatScreenCamera();
                if (flatscreenCam != null && flatscreenCam.MyListener != null)
                {
                    _listenerTransform = flatscreenCam.MyListener.transform;
                }
            }
            return _listenerTransform;
        }

        /// <summary>
        /// Posts soundName on the target, or on _parent when no target is set, and hands the audio
        /// object back through audioObject. It returns null instead when there is no target, the
        /// target is inactive in the hierarchy, or a non-UI target is beyond range of the listener.
        /// </summary>
        private void PlayAudio(string soundName, out PlayfulAudioObject audioObject, bool playAttached)
        {
            // Squaring the range lets it be compared with sqrMagnitude without a square root.
            // Example: range 50 gives 2500, so a listener 60 units away (3600) skips the sound;
            // range 200 without the override is cut to 150, giving 22500.
            float rangeLimit = _overrideHardLimit ? _ignoreOutsideOfRange : Mathf.Min(_ignoreOutsideOfRange, 150); // Limit the max distance to 150
            rangeLimit *= rangeLimit;

            var listener = GetListenerTransform();

            var target = _targetGameObject != null ? _targetGameObject : this._parent;
            if (target == null)
            {
                audioObject = null;
                return;
            }

            // Objects with a RectTransform skip the distance check, as does everything when no
            // listener has been found.
            if (!(target.transform is RectTransform))
            {
                if (listener != null)
                {
                    if ((listener.position - target.transform.position).sqrMagnitude > rangeLimit)
                    {
                        audioObject = null;
                        return;
                    }
                }
            }

            if (!target.activeInHierarchy)
            {
                audioObject = null;
                return;
            }

            // Attached posts follow the target's transform; the other path posts once at its
            // current position.
            if (playAttached)
            {
                PlayfulAudio.PostEventAttached(soundName, target.transform, out audioObject);
            }
            else
            {
                PlayfulAudio.PostEventAt(soundName, target.transform.position, out audioObject);
            }
        }

        /// <summary>
        /// A sound counts as active only if its handle is active and still carries the configured
        /// event name. If either is active, both matching ones stop with the fade and the stop
        /// event is posted. Then, unless _toggleStartStop made this call a pure stop, the play and
        /// loop events start, only the first time when _playOnce is set. Example: with
        /// _toggleStartStop true, triggers alternate start, stop, start; with it false each trigger
        /// stops and restarts.
        /// </summary>
        private void OnPlaySoundTrigger(bool fromTimeline=false)
        {
            bool playSoundMatchesName = (_playSound != null && _playSound.EventName == _playSoundName);
            bool loopSoundMatchesName = (_loopSound != null && _loopSound.EventName == _loopSoundName);
            bool anySoundHasBeenPlayedAndIsCurrentlyActive = (_playSound && _playSound.IsActive() && playSoundMatchesName) || (_loopSound && _loopSound.IsActive() && loopSoundMatchesName);

            if (anySoundHasBeenPlayedAndIsCurrentlyActive)
            {
                if (_playSound != null && _playSound.IsActive() && playSoundMatchesName)
                    _playSound.Stop(_stopFadeDuration);
                if (_loopSound != null && _loopSound.IsActive() && loopSoundMatchesName)
                    _loopSound.Stop(_stopFadeDuration);

                PlayAudio(_stopSoundName, out _stopSound, _playAttached);
            }
            // Skipped only when toggling is on and something was just stopped, which turns this
            // trigger into a stop.
            if (!_toggleStartStop || !anySoundHasBeenPlayedAndIsCurrentlyActive)
            {
                if (!_playOnce || !_playedOnce)
                {
                    if (!string.IsNullOrEmpty(_playSoundName))
                    {
                        PlayAudio(_playSoundName, out _playSound, _playAttached);
                    }

                    if (!string.IsNullOrEmpty(_loopSoundName))
                    {
                        PlayAudio(_loopSoundName, out _loopSound, _playAttached);
                    }

                    // Set whether or not PlayAudio actually posted anything, so with _playOnce the
                    // first trigger uses up the single play even when the target was out of range
                    // or inactive.
                    _playedOnce = true;
                }
            }
        }

        /// <summary>
        /// Resets per-instance state from the serialized data and must precede React, because
        /// _parent and _reactionType come only from here or from the factory.
        /// </summary>
        public void Initialize(GameObject parent)
        {
            // Starting at minus the cooldown keeps the first React from being blocked. Example:
            // cooldown 2 gives -2, and at Time.time 0 the check 0 < -2 + 2 is false.
            _lastReactTime = -_cooldown;
            _parent = parent;

            _reactionType = ReactionType.None;
            if (!string.IsNullOrEmpty(_reaction))
            {
                _reactionType = _reaction.ToEnum<ReactionType>();
            }
        }

        /// <summary>
        /// Calls Initialize first, then resolves the exposed references so graph-bound objects
        /// replace the serialized ones.
        /// </summary>
        public void InitializeWithGraph(GameObject parent, UnityEngine.Playables.PlayableGraph graph)
        {
            Initialize(parent);

            // initialize exposed refs
            IExposedPropertyTable resolver = graph.GetResolver();
            // Exposed references are resolved through the graph's resolver. ObjectToEnable is
            // replaced only when the reference resolves, so a serialized object survives.
            for (int i = 0; i < _toggleEnableStates.Count; i++)
            {
                var exposedRef = _toggleEnableStates[i].ExposedRefToObjectToEnable;
                var resolvedObj = exposedRef.Resolve(resolver);
                if (resolvedObj != null)
                {
                    _toggleEnableStates[i].ObjectToEnable = resolvedObj;
                }
            }

            // The same rule covers the main target: an unresolved reference leaves the serialized
            // _targetGameObject in place.
            var refObjToSet = _exposedRefToGameObjectTarget.Resolve(resolver);
            if (refObjToSet != null)
            {
                _targetGameObject = refObjToSet;
            }
        }

        /// <summary>
        /// Only PlaySound reactions with _stopSoundOnDisable react to disable; active play and loop
        /// sounds are stopped with no fade argument, unlike the faded stop on a retrigger.
        /// </summary>
        public void OnDisable()
        {
            if (_reactionType != ReactionType.PlaySound)
                return;

            if (_stopSoundOnDisable)
            {
                if (_playSound != null && _playSound.IsActive())
                {
                    _playSound.Stop();
                }

                if (GameScenesInterface.InternalLevelName == LevelToClearPlaySoundReferencesOnDisable)
                {
                    _playSound = null;
                }

                if (_loopSound != null && _loopSound.IsActive())
                {
                    _loopSound.Stop();
                }

                if (GameScenesInterface.InternalLevelName == LevelToClearPlaySoundReferencesOnDisable)
                {
                    _loopSound = null;
                }
            }
        }

        /// <summary>
        /// Affects later React calls only; a reaction already scheduled keeps the delay it was
        /// scheduled with.
        /// </summary>
        public void SetDelayBeforeReacting(float newTime)
        {
            _delayBeforeReacting = newTime;
        }

        /// <summary>
        /// The cooldown is checked here, but _lastReactTime is updated only when DoReaction runs,
        /// so while a delay is pending every React call passes and schedules its own DoReaction.
        /// Example: delay 1, cooldown 5, calls at time 0 and 0.5 both run, at 1 and 1.5.
        /// </summary>
        public void React(bool fromTimeline = false)
        {
            if (Time.time < _lastReactTime + _cooldown)
            {
                return;
            }

            if (_delayBeforeReacting == 0)
            {
                DoReaction(fromTimeline);
            }
            else
            {
                // The lambda captures fromTimeline, so the deferred call sees the value passed to
                // this React call.
                StaticCoroutine.Do(() => { DoReaction(fromTimeline); }, _delayBeforeReacting);
            }
        }

        /// <summary>
        /// Stamps the time first, then runs the single branch that matches _reactionType; types
        /// with no branch only update the timestamp.
        /// </summary>
        private void DoReaction(bool fromTimeline = false)
        {
            _lastReactTime = Time.time;

            if (_reactionType == ReactionType.SetAnimTrigger)
            {
                SetAnimTrigger();
            }
            else if (_reactionType == ReactionType.Destroy)
            {
                if (_destroyTarget)
                {
                    if (_targetGameObject != null)
                    {
                        UnityEngine.Object.Destroy(_targetGameObject);
                    }
                }
                else
                {
                    UnityEngine.Object.Destroy(_parent);
                }
            }
            else if (_reactionType == ReactionType.ReleaseFadeOut)
            {
                // Both fade branches pass _parent as the object making the request and do not wait
                // for the fade.
                GlobalFadeController.ReleaseFadeOutFireAndForget(_parent);
            }
            else if (_reactionType == ReactionType.RequestFadeOut)
            {
                GlobalFadeController.RequestFadeOutFireAndForget(_parent);
            }
            else if (_reactionType == ReactionType.SetAudioState)
            {
                _audioState.SetValue();
            }
            else if (_reactionType == ReactionType.SetEnabledMulti)
            {
                // Entries apply in list order, so a later entry touching the same object overrides
                // an earlier one.
                for (int i = 0; i < _toggleEnableStates.Count; i++)
                {
                    _toggleEnableStates[i].TryToggle();
                }
            }
            else if (_reactionType == ReactionType.PlaySound)
            {
                OnPlaySoundTrigger(fromTimeline);
            }
            else if (_reactionType == ReactionType.PlayEffect)
            {
                if (_targetGameObject != null)
                {
                    EffectUtil.PlayEffect(_targetGameObject.transform, _effectToPlay);
                }
                else if (_parent != null)
                {
                    EffectUtil.PlayEffect(_parent.transform, _effectToPlay);
                }
            }
            else if (_reactionType == ReactionType.ScaleTime)
            {
                TimeController.TweenTime(_startScale, _endScale, _timeScaleDuration);
            }
            else if (_reactionType == ReactionType.UpdateBlackboard)
            {
                for (int i = 0; i < _blackboardStateUpdates.Count; i++)
                {
                    _blackboardStateUpdates[i].FlushToBlackboard(null);
                }
            }
            else if (_reactionType == ReactionType.SetSignalStates)
            {
                for (int i = 0; i < _signalStateUpdates.Count; i++)
                {
                    // Each signal is sent with _parent as its source.
                    SharedTrigger.SendSignal(_signalStateUpdates[i].Name, _signalStateUpdates[i].State ? 1.0f : 0.0f, _parent);
                }
            }
            else if (_reactionType == ReactionType.UpdateQuest)
            {
                // The quest event goes to QuestManager first, then a GameProgressChangedEvent is
                // broadcast on the global event node.
                QuestManager.Instance.SendEvent(new QuestEvent(_questToUpdate.name, _questProgressToUpdate));
                GlobalEvents.Node.SendEvent(new GameProgressRequirement.GameProgressChangedEvent());
            }
            else if (_reactionType == ReactionType.SetAnimBool)
            {
                SetAnimBool();
            }
            else if (_reactionType == ReactionType.SetAnimFloat)
            {
                SetAnimFloat();
            }
            else if (_reactionType == ReactionType.SetAnimInt)
            {
                SetAnimInt();
            }
            else if (_reactionType == ReactionType.ShowHud)
            {
                // ShowHud removes and HideHud adds a hide lock keyed by the shared
                // HudLockGameObject.
                FlatscreenHUDCamera.Instance.RemoveHideHudLock(HudLockGameObject);
            }
            else if (_reactionType == ReactionType.HideHud)
            {
                FlatscreenHUDCamera.Instance.AddHideHudLock(HudLockGameObject);
            }
            else if (_reactionType == ReactionType.StartRumble)
            {
                if (_rumbleProfile != null)
                {
                    _rumbleProfile.TryPlay();
                }
            }
            else if (_reactionType == ReactionType.StopRumble)
            {
                if (_rumbleProfile != null)
                {
                    _rumbleProfile.Stop();
                }
            }
            else if (_reactionType == ReactionType.ApplyTrauma)
            {
                ApplyTrauma();
            }
            else if (_reactionType == ReactionType.ExplodeRewards)
            {
                ExplodeRewards();
            }
            else if (_reactionType == ReactionType.SetCameraHomeDirection)
            {
                SetCameraHomeDirection();
            }
            else if (_reactionType == ReactionType.SendCameraHint)
            {
                SendCameraHint();
            }
            else if (_reactionType == ReactionType.ManuallyTrigger)
            {
                ManuallyTriggerSharedTriggerable();
            }
            else if (_reactionType == ReactionType.IssueTransforminatorInstruction)
            {
                IssueTransforminatorInstruction();
            }
            else if (_reactionType == ReactionType.ManipulateTimer)
            {
                ManipulateTimer();
            }
            else if (_reactionType == ReactionType.TimelineStartManual)
            {
                TimelineBegin();
            }
            else if (_reactionType == ReactionType.SetFadeColor)
            {
                GlobalFadeController.ApplyCustomFadeColor(_customFadeColor);
            }
        }

        /// <summary>
        /// Skips the call when the trigger name is empty; the bool, float and int variants below
        /// pass their parameter names without that check.
        /// </summary>
        void SetAnimTrigger()
        {
            if (_animator == null && _targetGameObject != null)
            {
                _animator = _targetGameObject.GetComponentInChildren<Animator>();
            }

            if (_animator != null && string.IsNullOrEmpty(_animTrigger) == false)
            {
                _animator.SetTrigger(_animTrigger);
            }
        }

        void SetAnimBool()
        {
            if (_animator == null && _targetGameObject != null)
            {
                _animator = _targetGameObject.GetComponentInChildren<Animator>();
            }

            if (_animator != null)
            {
                _animator.SetBool(_animBoolParameter, _animBool);
            }
        }

        void SetAnimFloat()
        {
            if (_animator == null && _targetGameObject != null)
            {
                _animator = _targetGameObject.GetComponentInChildren<Animator>();
            }

            if (_animator != null)
            {
                _animator.SetFloat(_animFloatParameter, _animFloat);
            }
        }

        void SetAnimInt()
        {
            if (_animator == null && _targetGameObject != null)
            {
                _animator = _targetGameObject.GetComponentInChildren<Animator>();
            }

            if (_animator != null)
            {
                _animator.SetInteger(_animIntParameter, _animInt);
            }
        }

        /// <summary>
        /// The target is _targetGameObject or else _parent, and its transform is read directly, so
        /// one of them must be set. _traumaAttenuationRange is passed through as is, NaN meaning no
        /// persistence per its field.
        /// </summary>
        void ApplyTrauma()
        {
            var target = _targetGameObject != null ? _targetGameObject : this._parent;

            if (_traumaPlayType == TraumaUtility.TraumaPlayType.Stop)
            {
                TraumaUtility.StopTrauma(target.transform);
                return;
            }

            if (_playAttached)
            {
                TraumaUtility.ApplyTrauma(_traumaProfile, _traumaLength, target.transform, _traumaAttenuationRange);
            }
            else
            {
                TraumaUtility.ApplyTrauma(_traumaProfile, _traumaLength, target.transform.position, _traumaAttenuationRange);
            }
        }

        /// <summary>
        /// Reuses a RewardDispenser already on the parent, configuring one only when it has to add
        /// it; a second ExplodeRewards reaction on the same parent therefore uses the first one's
        /// settings. Each call then asks the dispenser to explode, and _parent must be set.
        /// </summary>
        void ExplodeRewards()
        {
            var dispenser = _parent.GetComponent<RewardDispenser>();
            if (dispenser == null)
            {
                dispenser = _parent.AddComponent<RewardDispenser>();

                dispenser.SplosionsRemaining = _splosionCount;
                dispenser.RewardPrefab = _rewardPrefab;
                dispenser.SplosionSourceTransform = _splosionSourceTransform;
                dispenser.SplosionDestinationTransform = _splosionDestinationTransform;
                dispenser.SplosionSpawnRadius = _splosionSpawnRadius;
                dispenser.SplosionLaunchRadius = _splosionLaunchRadius;
                dispenser.SplosionMinLaunchSpeed = _splosionMinLaunchSpeed;
                dispenser.RewardsPerSplosion = _rewardsPerSplosion;

                dispenser.RewardSpawnSound = _rewardSpawnSound;
            }

            dispenser.TryExplodeRewards();
        }

        /// <summary>
        /// Returns early without a hint. Otherwise it marks the hint valid again, sends a
        /// CameraHintEvent to the free-look modifier's transform with IsCameraHintValid as the
        /// validity query, and when a trigger name is set, registers InvalidateCameraHint to run on
        /// that trigger through CameraManager.Instance.
        /// </summary>
        void SendCameraHint()
        {
            if (!_cameraHint)
            {
                return;
            }

            _isCameraHintValid = true;

            CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(CameraManager.Instance, _cameraHint, IsCameraHintValid));

            if (!string.IsNullOrEmpty(_invalidateHintOnTriggerReceived))
                SharedTrigger.Listen(CameraManager.Instance, InvalidateCameraHint, _invalidateHintOnTriggerReceived);
        }

        void ManuallyTriggerSharedTriggerable()
        {
            if (_targetTriggerable != null)
            {
                _targetTriggerable.TryStimulate();
            }
        }

        void IssueTransforminatorInstruction()
        {
            if (_targetTranforminator != null)
            {
                _targetTranforminator.IssueInstruction(_transforminatorInstruction);
            }
        }

        private void InvalidateCameraHint()
        {
            _isCameraHintValid = false;
        }

        private bool IsCameraHintValid()
        {
            return _isCameraHintValid;
        }

        /// <summary>
        /// The heading is converted to a direction first, then sent with the orbit flags and
        /// duration to the shared free-look modifier.
        /// </summary>
        void SetCameraHomeDirection()
        {
            Vector3 dir = DefaultFreeLookCameraModifier.GetHomeDirectionFromAngle(_enterHomeHeading);
            CameraManager.Instance.FreeLookCameraModifier.SetAutoOrbitParameters(
                dir,
                _autoOrbitIndependentOfPlayerDirection,
                _overrideAutoOrbitDuration,
                _autoOrbitDuration,
                _headingFollowsPlayerDirection,
                _autoOrbitIndependentOfPlayerSpeed);
        }

        /// <summary>
        /// Nothing happens without a target timer. _resetTimerToStart matters only for PlayForward
        /// and PlayBackward, rewinding to that direction's start before playing; Reset always
        /// rewinds to the forward start, and _isTimerLooping is read only by SetLooping. Adjustment
        /// types not listed here do nothing.
        /// </summary>
        void ManipulateTimer()
        {
            if (_targetTimerComponent == null) return;

            switch (_timerAdjustmentType)
            {
                case TimerComponent.TimerAdjustmentType.PlayForward:
                    if (_resetTimerToStart)
                    {
                        _targetTimerComponent.ResetPlayableToForwardStart();
                    }
                    _targetTimerComponent.PlayForward();
                    break;
                case TimerComponent.TimerAdjustmentType.PlayBackward:
                    if (_resetTimerToStart)
                    {
                        _targetTimerComponent.ResetPlayableToBackwardStart();
                    }
                    _targetTimerComponent.PlayBackwards();
                    break;
                case TimerComponent.TimerAdjustmentType.Reset:
                    _targetTimerComponent.ResetPlayableToForwardStart();
                    break;
                case TimerComponent.TimerAdjustmentType.Stop:
                    _targetTimerComponent.Stop();
                    break;
                case TimerComponent.TimerAdjustmentType.TogglePlaybackDirection:
                    _targetTimerComponent.ToggleDirection();
                    break;
                case TimerComponent.TimerAdjustmentType.SetLooping:
                    _targetTimerComponent.SetLooping(_isTimerLooping);
                    break;
            }
        }

        /// <summary>
        /// Does nothing without a helper; when _enableHelperIfDisabled is set, the helper's
        /// GameObject is activated before ManualStartSequence is called.
        /// </summary>
        void TimelineBegin()
        {
            if (_targetTimelineHelperComponent != null)
            {
                if (_enableHelperIfDisabled)
                {
                    _targetTimelineHelperComponent.gameObject.SetActive(true);
                }
                _targetTimelineHelperComponent.ManualStartSequence();
            }
        }
    }
}
