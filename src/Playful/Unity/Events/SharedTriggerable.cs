/*
 * Links a stimulus to a reaction. The stimulus can be enable, destroy, a player trigger volume,
 * proximity polling, an animation key-frame event, a set of shared triggers, a signal pattern, a
 * game-progress change, being active in the hierarchy, or an outside call. Start wires up
 * listeners from the role and stimulus, and every stimulus path ends in Stimulate. Stimulate
 * either sends the configured shared trigger (Sender) or calls React directly (Combined); for a
 * Receiver, React is called by the shared-trigger listener instead. React checks the inactive flag
 * and the cooldown, then runs DelayedReact now or after a delay, and DelayedReact dispatches on
 * the reaction type. State kept between calls covers the last react time, the received-trigger and
 * signal sets, one-shot flags and sound handles.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Records;
using UnityEngine;
using Playful.Unity.Audio;
using EditorHelpers = Playful.SuperLucky.EditorHelpers;
using System.Linq;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Extensions;
using Playful.Events;
using UnityEngine.Serialization;

namespace Playful.Unity.Events
{

	/// <summary>
	/// A replacement for Animation Triggerable. Provides stimulus and react behavior for shared triggers. 
	/// Channel option is being removed. Use shared triggers and combine multiple behaviors within a single component.
	/// Note the new possible need for setting the reaction type and role (stimulus/react both within the same component).
	/// </summary>
	[AddComponentMenu("")]
	public class SharedTriggerable : Element
	{

		#region Channel options (deprecating Channel class functionality)

		/// <summary>
		/// Read only when the role is Sender; Stimulate passes it to SharedTrigger.Send together
		/// with this GameObject as the source.
		/// </summary>
		[SerializeField, Tooltip("The sharedTrigger string to be sent"), EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
		private string _sendTrigger;

		/// <summary>
		/// Sender makes Stimulate send _sendTrigger without reacting. Receiver makes Start listen
		/// for _receiveTrigger and skip every stimulus hookup. Combined makes Stimulate call React
		/// directly. A Receiver's Stimulate does nothing.
		/// </summary>
		public enum Role
		{
			Sender,
			Receiver,
			Combined
		}
		
		[Header("Basics")]
		[SerializeField, Tooltip("Should this component react to shared triggers, send them, or react directly to its own stimulus")]
		private Role _role = Role.Combined;
		
		/// <summary>
		/// Registered in Start only when the role is Receiver; the other roles never listen for it.
		/// </summary>
		[SerializeField, Tooltip("The sharedTrigger string to listen for"), EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
		private string _receiveTrigger;
		
		/// <summary>
		/// Checked in both Stimulate and React, so a call arriving on a destroyed, inactive or
		/// disabled component is dropped at either step.
		/// </summary>
		[SerializeField, Tooltip("Ignore stimulus if inactive, disabled, or null?")]
		private bool _ignoreStimulusWhenInactive;

		#endregion

		#region Stimulus options

		//this stimulus called after OnDestory, making it impossible to Stimulate on destroy. hack flag is set false on disable
		//and on player exit, and is checked on enter to cancel.
		private bool _hackIsPlayerStay;
		
		/// <summary>
		/// ProjectSpecific and OnManuallyTriggered are never checked by this class; those
		/// components fire only when something calls Stimulate or TryStimulate on them.
		/// </summary>
		public enum StimulusType
		{
			OnDestroy,
			OnEnable,
			OnAnimEvent,
			OnPlayerEnterExit,
			OnSharedTrigger,
			OnProximity,
			ProjectSpecific,
			OnSignalPattern,
			OnGameProgress,
			OnActiveInHierarchy,
			OnManuallyTriggered
		}

		/// <summary>
		/// Also read outside the stimulus hookups: PlayAudio forces unattached playback for
		/// OnDestroy, and CheckGameProgress requires OnGameProgress before it stimulates.
		/// </summary>
		[SerializeField, Tooltip("This is an action that prompts a 'Send'")]
		protected StimulusType _stimulus = StimulusType.OnEnable;
		
		#region Hierarchy Active
		
		/// <summary>
		/// Frame number of the most recent Update while the stimulus is OnActiveInHierarchy. The
		/// value -1 means no such Update has run yet, so the first one always stimulates.
		/// </summary>
		private int _lastUpdateFrame = -1;

		#endregion

		#region Key frame event
		
		/// <summary>
		/// When null, Start searches this GameObject and its children with GetComponentInChildren
		/// and logs an error if nothing is found.
		/// </summary>
		[SerializeField, Tooltip("The effects component usually on the same GO as the animator. Leave empty if in a child")]
		private AnimationEffects _animationEffectsIfNotChild;
		
		[Header("Key Frame Event Options"), SerializeField, Tooltip("The string for the event name given by the animation timeline event marker")]
		private string _animEventName = "GentCat_TwirlPoof_Magic";

		#endregion

		#region Cumulative Shared Triggers
		
		/// <summary>
		/// Start registers one listener per entry. Stimulate fires when the number of distinct
		/// received triggers equals this list's count, so a duplicate entry here can never be
		/// completed, because its second arrival is rejected as already received.
		/// </summary>
		[Header("Shared Triggers Received"), Tooltip("Must all be unique. Will not Send until all of these sharedTriggers have been received."), SerializeField]
		private List<string> _sharedTriggersRequired = new List<string>();

		/// <summary>
		/// Without the clear flag this list stays full after the first completion. Every later
		/// trigger then hits the already-contains check, so the combined stimulus fires only once.
		/// </summary>
		private List<string> _cumulativeSharedTriggersReceived = new List<string>();

		/// <summary>
		/// When set, the received list is emptied just before Stimulate, so the whole set must
		/// arrive again for the next firing.
		/// </summary>
		[Header("Cumulative Shared Triggers Received"), Tooltip("Flush combined shared trigger stimulus when it reacts so that it can be used again"), SerializeField]
		private bool _clearCumulativeSharedTriggersReceivedOnSimulate;
		
		#endregion

		#region Player trigger

		/// <summary>
		/// Bit flags: Both is Enter | Exit = 3, so the Enter test in OnTriggerEnter and the Exit
		/// test in OnTriggerExit both pass for it.
		/// </summary>
		[Flags]
		private enum PlayerTriggerStimulus
		{
			Enter = 1 << 0,
			Exit  = 1 << 1,
			Both  = 1 << 0 | 1 << 1
		};
		
		[Header("Player Trigger Options"), SerializeField]
		private PlayerTriggerStimulus _playerTriggerStimulus = PlayerTriggerStimulus.Enter;

		
		/// <summary>
		/// Works with _sent. With this off, every player enter or exit that passes the other checks
		/// stimulates.
		/// </summary>
		[Tooltip("Only send the first time the player enters/exits"), SerializeField]
		private bool _sendOnce;
		
		[SerializeField, Tooltip("Disable input when the player enters/exits")]
		private bool _disablePlayerInput;

		/// <summary>
		/// When set, the other collider's transform y must be strictly greater than this
		/// transform's y. Equal heights are rejected.
		/// </summary>
		[SerializeField]
		private bool _sendOnlyIfAbove;
		/// <summary>
		/// Set on each player send, but read only when _sendOnce is on.
		/// </summary>
		private bool _sent;
		
		/// <summary>
		/// Seconds after which a delayed action turns the player's input back on.
		/// </summary>
		[SerializeField]
		private float _timeToDisablePlayerInput = 1;

		#endregion

		#region Proximity trigger (Repeatable)
		
		/// <summary>
		/// Time.time before which proximity checks are skipped. It starts at 0, so the first check
		/// is never blocked by it.
		/// </summary>
		private float _nextTrigger;
		[SerializeField, Tooltip("only send proximity trigger once")]
		private bool _triggerOnlyOnce;

		
		[Header("Proximity Repeat Trigger Options")]
		[SerializeField, Tooltip("distance in game units to check")]
		private float _proximity = 10;
		
		[SerializeField, Tooltip("If true, trigger will stimulate if target object is outside of proximity range.")]
		private bool _outsideProximity;
		/// <summary>
		/// Set on the first proximity firing; it blocks later checks only when _triggerOnlyOnce is
		/// on.
		/// </summary>
		private bool _hasTriggeredProximity;
		
		/// <summary>
		/// After a firing, _nextTrigger becomes Time.time plus this. With 3, a firing at t=12
		/// blocks checks until t=15.
		/// </summary>
		[SerializeField, Tooltip("repeat check / trigger every X seconds")]
		private float _repeatInterval = 3;
		
		/// <summary>
		/// Passed as the repeat argument to DelayedWork.AddRepeated in Start when the stimulus is
		/// OnProximity.
		/// </summary>
		[SerializeField, Tooltip("The proximity check will only reevaluate distances every X Update() calls")]
		private int _step = 10;
		
		[SerializeField, Tooltip("Track proximity to this gameObject (TargetPlayer must be false!)")]
		private GameObject _targetObject;
		
		/// <summary>
		/// When true, PlayerController.Instance is tracked, and a missing instance skips the check
		/// entirely.
		/// </summary>
		[SerializeField, Tooltip("If true, component tracks proximity player (TargetObject is ignored)")]
		private bool _targetPlayer;
		
		[SerializeField, Tooltip("If true, won't stimulate when the player is dead.")]
		private bool _ignoreDeadPlayer;

		#endregion

		#region Signal State

		/// <summary>
		/// Serves two lists: the required pattern for OnSignalPattern, and the outgoing updates for
		/// SetSignalStates.
		/// </summary>
		[Serializable]
		public class SignalState
		{
			[FormerlySerializedAs("SignalName")]
			public string Name;
			[FormerlySerializedAs("RequiredState")]
			public bool State;
		}
		
		[SerializeField]
		private List<SignalState> _signalsRequired = new List<SignalState>();
		
		/// <summary>
		/// Names of signals currently tracked as on. A received value greater than 0 adds the name
		/// and any other value removes it.
		/// </summary>
		readonly HashSet<string> _signalStatesReceived = new HashSet<string>();
		#endregion

		#region Game Progress

		/// <summary>
		/// Always ignores reload state. NeverOnReload skips the check while
		/// GameConfiguration.HasJustLoadedScene is true. OnlyOnReload skips it whenever that flag
		/// is false.
		/// </summary>
		public enum GameProgressCondition
		{
			Always,
			NeverOnReload,
			OnlyOnReload
		}

		[SerializeField]
		private List<Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement> _gameProgressRequirements = new List<Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement>();

		[SerializeField]
		private GameProgressCondition _gameProgressCondition;
		#endregion

		#endregion

		#region React options
		
		public enum ReactionType
		{
			SetAnimTrigger,
			Destroy,
			SetEnabled,
			PlaySound,
			PlayEffect,
			ScaleTime,
			ProjectSpecific,
			UpdateBlackboard,
			SetSignalStates,
			SetEnabledMulti,
			UpdateQuest,
			LogString,
			SetAnimBool,
			SetAnimFloat,
			SetAnimInt,
			ArrayOfReactions
		}
		
		/// <summary>
		/// With the default ArrayOfReactions, React runs every entry of _reactionList and skips
		/// this component's own cooldown, delay and DelayedReact dispatch.
		/// </summary>
		[SerializeField, Tooltip("The behavior that happens after receiving a 'Send'")]
		private ReactionType _reaction = ReactionType.ArrayOfReactions;
		
		/// <summary>
		/// List of potential reactions to occur when a send is received.
		/// </summary>
		[SerializeField]
		private List<SharedTriggerableReaction> _reactionList = new List<SharedTriggerableReaction>() { new SharedTriggerableReaction() };
		
		
		/// <summary>
		/// Applies only to single reactions in React. Start also passes it to SharedTrigger.Listen
		/// for each cumulative trigger.
		/// </summary>
		[SerializeField, Tooltip("Can't react to another Send for X seconds after reacting")]
		protected float _cooldown = 0.1f;
		/// <summary>
		/// Time of the last accepted React. Awake sets it to -_cooldown so that a React at time 0
		/// already passes the cooldown test.
		/// </summary>
		private float _lastReactTime;
		/// <summary>
		/// Zero runs DelayedReact synchronously; any other value schedules it through
		/// HelperFunctions.DelayAction.
		/// </summary>
		[SerializeField, Tooltip("AFter receiving Send, waits X seconds before doing react behavior")]
		private float _delayBeforeReacting;

		#region Modify Anim param

		[Header("Anim Parameter Options"), Tooltip("The string to set for the animator's SetTrigger call"), SerializeField]
		private string _animTrigger;
		[Tooltip("The bool to set for the animator's SetBool call"), SerializeField]
		private string _animBoolParameter;
		[SerializeField]
		private bool   _animBool = false;
		[Tooltip("The float to set for the animator's SetFloat call"), SerializeField]
		private string _animFloatParameter;
		[SerializeField]
		private float  _animFloat = 0;
		[Tooltip("The int to set for the animator's SetInt call"), SerializeField]
		private string _animIntParameter;
		[SerializeField]
		private int    _animInt = 0;
		/// <summary>
		/// One animator shared by the SetAnimTrigger, SetAnimBool, SetAnimFloat and SetAnimInt
		/// reactions. When it is null, all four do nothing.
		/// </summary>
		[Tooltip("animator to call SetTrigger on"), SerializeField]
		private Animator _animator;

		#endregion
		
		#region Set enabled options
		/// <summary>
		/// Target state used by SetEnabled when _toggleEnabled is off; otherwise each target is
		/// flipped from its current state.
		/// </summary>
		[Header("Set Enabled Options"),Tooltip("Can set enabled to true or to false"), SerializeField]
		private bool _enabled;
		[SerializeField, Tooltip("Toggles enabled after first value is sent")]
		private bool _toggleEnabled;
		private bool _enabledSent;
		[SerializeField, Tooltip("Which object should be enabled or disabled?")]
		private GameObject _objectToEnable;
		[SerializeField, Tooltip("Which component should be enabled or disabled?")]
		private MonoBehaviour _componentToEnable;
		[SerializeField, Tooltip("Which particle system to enable or disable?")]
		private ParticleSystem _particleSystemToEnable;
		[SerializeField, Tooltip("Which collider should be enabled or disabled?")]
		private Collider _colliderToEnable;
		[SerializeField, Tooltip("Which animator should be enabled or disabled?")]
		private Animator _animatorToEnable;

		#region Enable multi-states

		/// <summary>
		/// Each entry is applied in list order by TryToggle when the reaction is SetEnabledMulti.
		/// </summary>
		[Header("Set Enabled Multi Options")]
		[SerializeField]
		private List<EnableState> _toggleEnableStates = new List<EnableState>();

		[Serializable]
		public class EnableState
		{
			[Tooltip("Can set enabled to true or to false")]
			public bool Enabled;
			[Tooltip("Toggles enabled after first value is sent")]
			public bool ToggleEnabled;
			[Tooltip("Which object should be enabled or disabled?")]
			public GameObject ObjectToEnable;
			[Tooltip("Which component should be enabled or disabled?")]
			public MonoBehaviour ComponentToEnable;
			[Tooltip("The particle system to turn on or off.")]
			public ParticleSystem ParticleSystemToEnable;
			[Tooltip("The collider to turn on or off.")]
			public Collider ColliderToEnable;
			[Tooltip("The animator to turn on or off.")]
			public Animator AnimatorToEnable;

		
			/// <summary>
			/// Each non-null target is either flipped or forced to Enabled. A particle system is
			/// "on" when it is playing, so it is started or stopped rather than having a flag set.
			/// The DisableOnStart check runs after either branch.
			/// </summary>
			public void TryToggle()
			{
				if (ToggleEnabled)
				{
					if (ObjectToEnable != null) { ObjectToEnable.SetActive(!ObjectToEnable.active); }
					if (ComponentToEnable != null) { ComponentToEnable.enabled = !ComponentToEnable.enabled; }
					if (ParticleSystemToEnable != null)
					{ 
						if (ParticleSystemToEnable.isPlaying) { ParticleSystemToEnable.Stop(); }
						else { ParticleSystemToEnable.Play(); }
					}
					if (ColliderToEnable != null) { ColliderToEnable.enabled = !ColliderToEnable.enabled; }
					if (AnimatorToEnable != null) { AnimatorToEnable.enabled = !AnimatorToEnable.enabled; }

				}
				else
				{
					if (ObjectToEnable != null) { ObjectToEnable.SetActive(Enabled); }
					if (ComponentToEnable != null) { ComponentToEnable.enabled = Enabled; }
					if (ParticleSystemToEnable != null)
					{
						if (Enabled) { ParticleSystemToEnable.Play(); }
						else { ParticleSystemToEnable.Stop(); }
					}
					if (ColliderToEnable != null) { ColliderToEnable.enabled = Enabled; }
					if (AnimatorToEnable != null) { AnimatorToEnable.enabled = Enabled; }
				}

			//Because DisableOnStart can apparently turn your objects off even if the stem is on, we need to make sure we aren't turning things off that we don't want turned off.
			if (ObjectToEnable != null && ObjectToEnable.activeSelf)
				{
					DisableOnStart disableOnStart = ObjectToEnable.GetComponent<DisableOnStart>();
					if (disableOnStart != null)
					{
						disableOnStart.enabled = false;
					}
				}

			}
		}
		#endregion
		#endregion
		
		#region Play sound options
		
		/// <summary>
		/// False posts sounds at the current position instead of attaching them. The OnDestroy
		/// stimulus overrides this to false inside PlayAudio.
		/// </summary>
		[Tooltip("Play attached to this gameObject"), SerializeField]
		private bool _playAttached = true;
		/// <summary>
		/// Together with _playedOnce, limits the start of play and loop sounds to the first
		/// PlaySound reaction. Stops still happen on later reactions.
		/// </summary>
		[SerializeField]
		private bool _playOnce;
		[SerializeField]
		private string _playSoundName;
		[SerializeField]
		private string _loopSoundName;
		[SerializeField]
		private string _stopSoundName;
		/// <summary>
		/// With toggling on, a reaction that finds a same-named play or loop sound active only
		/// stops it. With toggling off, it stops the sound and starts it again.
		/// </summary>
		[Tooltip("True: Consecutive triggers Start and Stop the sound effect. False: Consecutive triggers Restart the sound effect"), SerializeField]
		private bool _toggleStartStop;
		[Tooltip("How long to fade out when stopping the sound"), SerializeField]
		private float _stopFadeDuration = 0.25f;
		
		/// <summary>
		/// Capped at 150 inside PlayAudio. The default 50 gives a squared range of 2500 against the
		/// listener distance.
		/// </summary>
		[Tooltip("The effect will not trigger when it is at least this far from the player"), SerializeField]
		private float _ignoreOutsideOfRange = 50;
		

		/// <summary>
		/// Handles kept from the last post so later reactions and OnDestroy can find out whether
		/// these sounds are still active and stop them.
		/// </summary>
		private PlayfulAudioObject _playSound;
		private PlayfulAudioObject _loopSound;
		private PlayfulAudioObject _stopSound;
		private bool _playedOnce;
		/// <summary>
		/// Cached by GetListenerTransform after the first successful lookup.
		/// </summary>
		private Transform _listenerTransform;
		#endregion


		[SerializeField]
		protected string _effectToPlay;
		
		/// <summary>
		/// _startScale, _endScale and _timeScaleDuration are passed unchanged to
		/// TimeController.TweenTime by the ScaleTime reaction.
		/// </summary>
		[SerializeField]
		private float		    _startScale;
		[SerializeField]
		private float		    _endScale;
		[SerializeField]
		private float		    _timeScaleDuration;
		
		#region Update Blackboard (probably obsolete)

		/// <summary>
		/// Writes Key to the global blackboard as true unless Erased is set, with the triggering
		/// component passed as the source.
		/// </summary>
		[Serializable]
		class BlackboardState
		{
			public string Key;
			public bool Erased = false;


			public void FlushToBlackboard(Component source)
			{
				SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(Key, !Erased, source);
			}
		}

		
		[SerializeField]
		private List<BlackboardState> _blackboardStateUpdates = new List<BlackboardState>();

		#endregion
		
		#region Set Signal(s) Active
		/// <summary>
		/// Each entry is sent through SharedTrigger.SendSignal as 1 when State is true and 0
		/// otherwise.
		/// </summary>
		[SerializeField]
		private List<SignalState> _signalStateUpdates = new List<SignalState>();

		#endregion

		#region Update Quest
		/// <summary>
		/// UpdateQuest sends only this quest's name together with the progress info below.
		/// </summary>
		[SerializeField]
        private Playful.SuperLucky.QuestSystem.Quest _questToUpdate;
		[SerializeField]
        private Playful.SuperLucky.QuestSystem.QuestInfo.QuestProgressInfo _questProgressToUpdate;
		#endregion
		
		#region Log message
		

		[SerializeField]
		private string _debugStringToLog = "Example";
		#endregion
		#endregion
		
		#region Misc and queries
		
		public ReactionType Reaction
		{
			get { return _reaction; }
		}

		
		/// <summary>
		/// Should be used carefully. Only for special cases I guess. Removes the sound reaction
		/// as a means of making it less likely for things to happen.
		/// </summary>
		public void ClearSoundReaction()
		{
			// _stopSoundName is left untouched, so stopping still posts the stop sound.
			_playSoundName = string.Empty;
			_loopSoundName = string.Empty;
		}
		#endregion
		
		#region Core functionality methods.

		/// <summary>
		/// Unity method.
		/// </summary>
		public virtual void Start()
		{
			// A Receiver returns here, so none of the stimulus hookups below run for it.
			if (_role == Role.Receiver)
			{
				SharedTrigger.Listen(this, React, _receiveTrigger);
				return;
			}
				
			if (_stimulus == StimulusType.OnAnimEvent)
			{
				//find the anim component
				if (_animationEffectsIfNotChild == null)
				{
					// The search result is stored back into the serialized field, so later code
					// uses the found component.
					_animationEffectsIfNotChild = GetComponentInChildren<AnimationEffects>();
				}
				if (_animationEffectsIfNotChild != null)
				{
					_animationEffectsIfNotChild.AnimationCallback += KeyFrameEventCallback;
				}
				else
				{
					Playful.Unity.Debug.DebugPlayful.LogError("Animation effects on " + this.gameObject.name +"'s shared triggerable is null");
				}
			}
			
			if (_stimulus == StimulusType.OnSharedTrigger)
			{
				for (int i = 0; i < _sharedTriggersRequired.Count; i++)
				{
					string trigger = _sharedTriggersRequired[i];
					// The element is copied into a local so each lambda captures its own string;
					// capturing the loop index would read a shared variable after the loop ends.
					SharedTrigger.Listen(this, () => { CumulativeTriggerReceived(trigger); }, trigger, _cooldown);
				}
			}
			else if (_stimulus == StimulusType.OnProximity)
			{
				// Polling starts only here, so a proximity component that never reaches Start
				// never checks distance.
				DelayedWork.AddRepeated(new DelayedWorkAction(this, TrySendProximityTrigger), _step);
			}
			else if (_stimulus == StimulusType.OnSignalPattern)
			{
				for (int i = 0; i < _signalsRequired.Count; i++)
				{
					string signal = _signalsRequired[i].Name;
					// The signal value is turned into on or off with x > 0 before it reaches the
					// pattern check.
					SharedTrigger.ListenForSignal(this, (x) => { CumulativeSignalReceived(signal, x > 0); }, signal);
				}
			}
			else if (_stimulus == StimulusType.OnGameProgress)
			{
				// The handler is called with the change event; OnEnable calls the same method with
				// no event for an initial check.
				GlobalEvents.Node.RegisterEventHandler<Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.GameProgressChangedEvent>(CheckGameProgress);
			}
		}
		

		/// <summary>
		/// Just calls Stimulate - but with an ugly name when the component is on a state machine behavior.
		/// </summary>
		public void TryStimulate()
		{
			// Same result as calling Stimulate directly.
			Stimulate();
		}

		/// <summary>
		/// Called usually from OnEnable event, but can be called by user when desired as well.
		/// </summary>
		public void Stimulate()
		{
			if (_ignoreStimulusWhenInactive)
			{
				// A destroyed Unity object compares equal to null, so this catches calls that
				// arrive after destruction as well as inactive or disabled cases.
				if (this == null || !gameObject.activeInHierarchy || !enabled)
				{
					return;
				}
			}

			if (_role == Role.Sender)
			{
				SharedTrigger.Send(this, _sendTrigger, gameObject);
				return;
			}
			
			if (_role == Role.Combined)
			{
				React();
			}
		}

		private void CumulativeTriggerReceived(string trigger)
		{
			// A repeat of an already-received trigger is logged and dropped, and it does not count
			// toward completion.
			if (_cumulativeSharedTriggersReceived.Contains(trigger))
			{
				Playful.Unity.Debug.DebugPlayful.LogError("AllSharedTriggersReceived List already contains this trigger. Either this event is being sent multiple times," +
				                 "or another source is also sending this event. All triggers in this list should be unique.");
				return;
			}
			
			_cumulativeSharedTriggersReceived.Add(trigger);

			// Example: required [A, B]; A arrives and the count is 1; B arrives and the count
			// reaches 2, equal to the list's 2, so the list is optionally cleared and Stimulate
			// runs.
			if (_cumulativeSharedTriggersReceived.Count == _sharedTriggersRequired.Count)
			{
				if (_clearCumulativeSharedTriggersReceivedOnSimulate)
				{
					_cumulativeSharedTriggersReceived.Clear();
				}
				
				Stimulate();
			}
		}

		private void CumulativeSignalReceived(string signal, bool state)
		{
			// An on signal that is already tracked, or an off signal that is not tracked, is
			// logged and ignored without re-checking the pattern.
			if (state)
			{
				if (_signalStatesReceived.Contains(signal))
				{
					Playful.Unity.Debug.DebugPlayful.LogError("Received signal 'on' but is already tracked as on for: " + signal);
					return;
				}
				
				_signalStatesReceived.Add(signal);
			}
			else
			{
				if (!_signalStatesReceived.Contains(signal))
				{
					Playful.Unity.Debug.DebugPlayful.LogError("Received signal 'off' but is already tracked as off for: " + signal);
					return;
				}
				
				_signalStatesReceived.Remove(signal);
			}


			// Every required entry must match: State true needs the name tracked as on, and State
			// false needs it absent. Example: required {X on, Y off} with received {X} stimulates,
			// and received {X, Y} returns. An empty list stimulates on any accepted change.
			for (int i = 0; i < _signalsRequired.Count; i++)
			{
				SignalState signalState = _signalsRequired[i];
				if ((signalState.State && !_signalStatesReceived.Contains(signalState.Name)) 
				    || (!signalState.State && _signalStatesReceived.Contains(signalState.Name)))
				{
					return;
				}
			}
			
			Stimulate();
		}

		/// <summary>
		/// If this object doesn't have its role set to Receiver or Combined, will not execute function. This method
		/// executes the intended behavior of this component, which is set as one of the react types.
		/// </summary>
		private void React()
		{
			// Sender returns here, so a Sender never reacts even if a shared trigger reaches it.
			if (_role != Role.Receiver && _role != Role.Combined)
			{
				return;
			}
			
			if (_ignoreStimulusWhenInactive)
			{
				if (this == null || !gameObject.activeInHierarchy || !enabled)
				{
					return;
				}
			}
			
			// The whole list runs on every call with no cooldown or delay applied here;
			// SetDelayBeforeReacting passes the delay value into each entry instead.
			if(_reaction == ReactionType.ArrayOfReactions)
			{ 
				for (int i = 0; i < _reactionList.Count; i++)
				{
					_reactionList[i].React();
				}
				return;
			}
			
			// Example: cooldown 0.1 and last react at 5.0 means a call at 5.05 is dropped and one
			// at 5.1 proceeds.
			if (Time.time < _lastReactTime + _cooldown)
			{
				return;
			}
            
			// Stamped when the reaction is requested, not when the delayed part runs, so the
			// cooldown counts from this call.
			_lastReactTime = Time.time;

			if (_delayBeforeReacting == 0)   //Allow immediate reaction
			{
				DelayedReact();
			}
			else
			{
				HelperFunctions.DelayAction(this, DelayedReact, _delayBeforeReacting);

			}

		}

		/// <summary>
		/// Seperated from 'React' so that React can add a delay parameter. Magically allows to set a delay
		/// without modifying what is recorded on the state machine behaviors. 
		/// </summary>
		private void DelayedReact()
		{
			// Chooses one branch by _reaction. LogString and ArrayOfReactions have no branch, so
			// they do nothing if they reach this point.
			if ((_reaction == ReactionType.SetAnimTrigger))
			{
				SetAnimTrigger();
			}
			else if (_reaction == ReactionType.Destroy)
			{
				Destroy(gameObject);
			}
			else if (_reaction == ReactionType.SetEnabled)
			{
				
				//set enabled
				if (_toggleEnabled)
				{
					// Toggle mode flips each non-null target from its current state and ignores
					// _enabled.
					if (_objectToEnable != null)
					{
						_objectToEnable.SetActive(!_objectToEnable.active);
					}

					if (_componentToEnable != null)
					{
						_componentToEnable.enabled = !_componentToEnable.enabled;
					}

					if (_particleSystemToEnable != null)
					{
						if (!_particleSystemToEnable.isPlaying)
						{
							_particleSystemToEnable.Play();
						}
						else
						{
							_particleSystemToEnable.Stop();
						}
					}
					if (_colliderToEnable != null)
					{
						_colliderToEnable.enabled = !_colliderToEnable.enabled;
					}
					if (_animatorToEnable != null)
					{
						_animatorToEnable.enabled = !_animatorToEnable.enabled;
					}
				}
				else
				{
					if (_objectToEnable != null)
					{
						_objectToEnable.SetActive(_enabled);
					}

					if (_componentToEnable != null)
					{
						_componentToEnable.enabled = _enabled;
					}

					if (_particleSystemToEnable != null)
					{
						if (_enabled)
						{
							_particleSystemToEnable.Play();
						}
						else
						{
							_particleSystemToEnable.Stop();
						}
					}
					
					if (_colliderToEnable != null)
					{
						_colliderToEnable.enabled = _enabled;
					}

					if (_animatorToEnable != null)
					{
						_animatorToEnable.enabled = _enabled;
					}
				}

				//Because DisableOnStart can apparently turn your objects off even if the stem is on, we need to make sure we aren't turning things off that we don't want turned off.
				if (_objectToEnable != null && _objectToEnable.activeSelf)
				{
					DisableOnStart disableOnStart = _objectToEnable.GetComponent<DisableOnStart>();
					if(disableOnStart != null)
					{
						disableOnStart.enabled = false;
					}
				}
			}
			else if (_reaction == ReactionType.SetEnabledMulti)
			{
				for(int i = 0; i < _toggleEnableStates.Count; i ++)
				{
					_toggleEnableStates[i].TryToggle();
				}
			}
			else if (_reaction == ReactionType.PlaySound)
			{
				OnPlaySoundTrigger();
			}
			else if (_reaction == ReactionType.PlayEffect)
			{
				PlayEffect();
			}
			else if (_reaction == ReactionType.ScaleTime)
			{
				// Runs the time-scale tween from _startScale to _endScale over _timeScaleDuration.
				TimeController.TweenTime(_startScale, _endScale, _timeScaleDuration);
			}
			else if (_reaction == ReactionType.UpdateBlackboard)
			{
				for (int i = 0; i < _blackboardStateUpdates.Count; i++)
				{
					_blackboardStateUpdates[i].FlushToBlackboard(this);
				}
			}
			else if (_reaction == ReactionType.SetSignalStates)
			{
				for (int i = 0; i < _signalStateUpdates.Count; i++)
				{
					SharedTrigger.SendSignal(_signalStateUpdates[i].Name, _signalStateUpdates[i].State ? 1 : 0, gameObject);
				}
			}
			else if (_reaction == ReactionType.UpdateQuest)
			{
                // After the quest event, a GameProgressChangedEvent is raised so OnGameProgress
                // components run their requirement checks again.
                Playful.SuperLucky.QuestSystem.QuestManager.Instance.SendEvent(new Playful.SuperLucky.Events.QuestEvent(_questToUpdate.name, _questProgressToUpdate));
                GlobalEvents.Node.SendEvent(new Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.GameProgressChangedEvent());
            }
			else if (_reaction == ReactionType.ProjectSpecific)
			{
				ProjectSpecificReact();
			}
			else if (_reaction == ReactionType.SetAnimBool)
			{
				SetAnimBool();
			}
			else if (_reaction == ReactionType.SetAnimFloat)
			{
				SetAnimFloat();
			}
			else if (_reaction == ReactionType.SetAnimInt)
			{
				SetAnimInt();
			}
		}

		/// <summary>
		/// Empty here; subclasses may override it for the ProjectSpecific reaction.
		/// </summary>
		protected virtual void ProjectSpecificReact()
		{
			
		}
		
		/// <summary>
		/// Virtual, so subclasses can replace how _effectToPlay is played.
		/// </summary>
		protected virtual void PlayEffect()
		{
			EffectUtil.PlayEffect(this, _effectToPlay);
		}



		#endregion

		#region Unity methods and callbacks
		
		/// <summary>
		/// Unity method
		/// </summary>
		public virtual void Awake()
		{
			// List entries are initialized with this GameObject only for roles that can react,
			// since Sender never reaches the list.
			if (_reaction == ReactionType.ArrayOfReactions)
			{
				if (_role == Role.Receiver || _role == Role.Combined)
				{
					for (int i = 0; i < _reactionList.Count; i++)
					{
						_reactionList[i].Initialize(this.gameObject);
					}
				}
			}

			_lastReactTime = -_cooldown;
		}

		/// <summary>
		/// Unity method
		/// </summary>
		public virtual void OnDestroy()
		{
			// Stimulation on destroy is suppressed while the level is unloading.
			if (_stimulus == StimulusType.OnDestroy)
			{
				if (!Game.IsUnloadingLevel)
				{
					Stimulate();
				}
			}
			else if (_role == Role.Receiver && _reaction == ReactionType.PlaySound)
			{
				// For a PlaySound Receiver being destroyed, active play and loop sounds are faded
				// out first, then the stop sound is posted at the current position rather than
				// attached.
				if (_playSound && _playSound.IsActive())
				{
					_playSound.Stop(_stopFadeDuration);
				}

				if (_loopSound && _loopSound.IsActive())
				{
					_loopSound.Stop(_stopFadeDuration);
				}
				
				if (_stopSound && !_stopSound.IsActive())
				{
					_stopSound.Stop(_stopFadeDuration);
				}

				PlayAudio(_stopSoundName, out _stopSound, false);
			}
		}

		private void OnEnable()
		{
			// OnGameProgress also checks on enable, so requirements already met when the object
			// activates stimulate without waiting for a change event.
			if (_stimulus == StimulusType.OnEnable)
			{
				Stimulate();
			}
			else if (_stimulus == StimulusType.OnGameProgress)
			{
				CheckGameProgress();
			}
		}

		private void OnDisable()
		{
			// Forwards disable to every list entry whatever the role or reaction type, and clears
			// the player-stay flag so a later enter is accepted.
			for (int i = 0; i < _reactionList.Count; i++)
			{
				_reactionList[i].OnDisable();
			}

			_hackIsPlayerStay = false;
		}

		private void Update()
		{
			// Example: Updates at frames 10, 11 and 12 stimulate only at 10. If the object is
			// inactive for frames 13 and 14, the Update at 15 finds 15 > 12 + 1 and stimulates
			// again.
			if (_stimulus == StimulusType.OnActiveInHierarchy)
			{
				//Make sure that the GameObject wasn't just recently disabled to prevent two Stimulates in the same frame
				if (_lastUpdateFrame < 0 || Time.frameCount > _lastUpdateFrame + 1)
				{
					Stimulate();
				}

				_lastUpdateFrame = Time.frameCount;
			}
		}
		
		private void CheckGameProgress(Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.GameProgressChangedEvent gameProgressChangedEvent = null)
		{
			// Reload filtering runs before the requirement check, using
			// GameConfiguration.HasJustLoadedScene.
			if (Playful.SuperLucky.Global.GameConfiguration.HasJustLoadedScene)
			{
				if(_gameProgressCondition == GameProgressCondition.NeverOnReload)
                {
					return;
                }
			}
			else if(_gameProgressCondition == GameProgressCondition.OnlyOnReload)
            {
				return;
            }
			
			// An empty requirement list never stimulates.
			if (_stimulus == StimulusType.OnGameProgress && _gameProgressRequirements.Count > 0)
			{
				if (Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.AreAllPrerequisitesComplete(_gameProgressRequirements))
				{
					Stimulate();
				}
			}
		}
		
		private void OnTriggerEnter(Collider other)
		{
			// While the player-stay flag is set, further player enters are dropped until an exit
			// or disable clears it. Other colliders pass through, and TryOnPlayerEnterExit then
			// rejects them.
			if (other.IsPlayerCollider())
			{
				if (_hackIsPlayerStay)
				{
					return;
				}

				_hackIsPlayerStay = true;
			}

			
			if (_stimulus == StimulusType.OnPlayerEnterExit && 
			    (_playerTriggerStimulus & PlayerTriggerStimulus.Enter) != 0)
			{
				TryOnPlayerEnterExit(other);
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (other.IsPlayerCollider())
			{
				_hackIsPlayerStay = false;
			}

			if (_stimulus == StimulusType.OnPlayerEnterExit && 
			    (_playerTriggerStimulus & PlayerTriggerStimulus.Exit) != 0)
			{
				TryOnPlayerEnterExit(other);
			}
		}

		private void TryOnPlayerEnterExit(Collider other)
		{
			if (_sendOnlyIfAbove)
			{
				if (other.transform.position.y <= transform.position.y)
				{
					return;
				}
			}
			
			// Equivalent to !_sendOnce || !_sent: always true without send-once, otherwise true
			// only before the first send.
			bool sendCheck = (!_sent && _sendOnce) || (!_sendOnce);

			if (sendCheck && other.IsPlayerCollider())
			{
				_sent = true;
				Stimulate();

				if (_disablePlayerInput)
				{
					PlayerController controller = other.GetComponentInParent<PlayerController>();
					
					if (controller)
					{
						// Input is switched off immediately, and a delayed action captured with
						// this controller switches it back on after _timeToDisablePlayerInput
						// seconds.
						controller.Input.InputEnabled = false;
						
						HelperFunctions.DelayAction(this, () => { controller.Input.InputEnabled = true; },  _timeToDisablePlayerInput);
					}
				}
			}
		}

		private void KeyFrameEventCallback(string eventName)
		{
			// The event name comparison ignores case.
			if (string.Compare(eventName, _animEventName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				Stimulate();
			}
		}
		
		private void SetAnimTrigger()
		{
			// A null animator or an empty trigger name skips the call.
			if (_animator != null && !string.IsNullOrEmpty(_animTrigger))
			{
				_animator.SetTrigger(_animTrigger);
			}
		}
		
		private void SetAnimBool()
		{
			if (_animator != null)
			{
				_animator.SetBool(_animBoolParameter, _animBool);
			}
		}
		
		private void SetAnimFloat()
		{
			if (_animator != null)
			{
				_animator.SetFloat(_animFloatParameter, _animFloat);
			}
		}
		
		private void SetAnimInt()
		{
			if (_animator != null)
			{
				_animator.SetInteger(_animIntParameter, _animInt);
			}
		}
		
		private void TrySendProximityTrigger()
		{
			// Returns early when the player is targeted but missing, when a one-shot proximity
			// firing has already happened, or when the repeat interval has not yet elapsed.
			if ((_targetPlayer && PlayerController.Instance == null) || (_triggerOnlyOnce && _hasTriggeredProximity) || Time.time < _nextTrigger)
			{
				return;
			}
			
			if (_targetPlayer && _ignoreDeadPlayer && PlayerController.Instance.IsDead)
			{
				return;
			}
			
			// _targetPlayer takes priority; otherwise _targetObject is used, and a null object
			// skips the check.
			GameObject trackedObject = _targetPlayer ? PlayerController.Instance.gameObject : _targetObject;

			if (trackedObject == null)
			{
				return;
			}
			
			Vector3 distance = (transform.position - trackedObject.transform.position);

			// Example: with proximity 10, an offset of 8 gives 64 < 100, which fires in inside
			// mode. An offset of exactly 10 gives 100, which fires only in outside mode because
			// that test uses >=.
			if ((!_outsideProximity && distance.sqrMagnitude < _proximity * _proximity) || 
			    (_outsideProximity && distance.sqrMagnitude >= _proximity * _proximity))
			{
				_nextTrigger = Time.time + _repeatInterval;
				_hasTriggeredProximity = true;
				
				Stimulate();
			}
		}

		private void OnPlaySoundTrigger()
		{
			// A stored handle counts as the same sound only if its event name still equals the
			// configured name, so renaming the sound makes the old handle be treated as different.
			bool SoundNameIsSame = _playSound != null && _playSound.EventName == _playSoundName;
			bool LoopNameIsSame = _loopSound != null && _loopSound.EventName == _loopSoundName;

			bool playSoundActiveSameName = _playSound && _playSound.IsActive() && SoundNameIsSame;
			bool loopActiveAndSameName = _loopSound && _loopSound.IsActive() && LoopNameIsSame;

			bool playOrLoopActiveSameName = playSoundActiveSameName || loopActiveAndSameName;

			// Any same-named active play or loop sound is stopped, and the stop sound is posted.
			if (playOrLoopActiveSameName)
			{
				if (playSoundActiveSameName)
				{
					_playSound.Stop(_stopFadeDuration);
				}

				if (loopActiveAndSameName)
				{
					_loopSound.Stop(_stopFadeDuration);
				}
				
				PlayAudio(_stopSoundName, out _stopSound);
			}

			// Playback starts unless toggling is on and something was just stopped. Example: with
			// toggling on, a first reaction starts the sound, a second stops it and a third starts
			// it again.
			if (!_toggleStartStop || !playOrLoopActiveSameName)
			{
				if (!_playOnce || !_playedOnce)
				{
					if (!string.IsNullOrEmpty(_playSoundName))
					{
						PlayAudio(_playSoundName, out _playSound);
					}

					if (!string.IsNullOrEmpty(_loopSoundName))
					{
						PlayAudio(_loopSoundName, out _loopSound);
					}

					// Set even when both sound names are empty.
					_playedOnce = true;
				}
			}
		}
		
		private Transform GetListenerTransform()
		{
			// Retries the lookup on each call until a camera and listener are found; until then it
			// returns null and PlayAudio skips its range check.
			if (_listenerTransform == null && CameraManager.Instance != null)
			{
				FramingCamera cam = CameraManager.Instance.GetFlatScreenCamera();

				if (cam != null && cam.MyListener != null)
				{
					_listenerTransform = cam.MyListener.transform;
				}
			}

			return _listenerTransform;
		}
		private void PlayAudio(string soundName, out PlayfulAudioObject audioObject, bool playAttached)
		{
			// Example: _ignoreOutsideOfRange 200 is capped to 150, giving sqRange 22500. A
			// listener 160 units away (25600) gets no sound and a null handle.
			float range = Mathf.Min(_ignoreOutsideOfRange, 150);
			float sqRange = range * range;
				
			Transform listenerTransform = GetListenerTransform();

			if (listenerTransform != null)
			{
				if ((listenerTransform.position - transform.position).sqrMagnitude > sqRange)
				{
					//distance too far away
					audioObject = null;
					return;
				}
			}

			// An OnDestroy stimulus always posts at the current position, whatever the argument
			// says.
			if (_stimulus == StimulusType.OnDestroy)
			{
				playAttached = false;
			}

			if (playAttached)
			{
				PlayfulAudio.PostEventAttached(soundName, transform, out audioObject);
			}
			else
			{
				PlayfulAudio.PostEventAt(soundName, transform.position, out audioObject);
			}
		}
		
		/// <summary>
		/// Uses the serialized _playAttached setting; OnDestroy calls the three-argument version to
		/// force unattached playback.
		/// </summary>
		private void PlayAudio(string soundName, out PlayfulAudioObject audioObject)
		{
			PlayAudio(soundName, out audioObject, _playAttached);
		}
		#endregion
		
		#region Setters
		/// <summary>
		/// Sets this component's own delay and also passes it to each non-null list entry, since
		/// ArrayOfReactions does not apply the component delay itself.
		/// </summary>
		public void SetDelayBeforeReacting(float newTime)
		{
			_delayBeforeReacting = newTime;

			for (int i = 0; i < _reactionList.Count; i++)
			{
				if (_reactionList[i] != null)
				{
					_reactionList[i].SetDelayBeforeReacting(newTime);
				}
			}
		}
		#endregion
	}
}
