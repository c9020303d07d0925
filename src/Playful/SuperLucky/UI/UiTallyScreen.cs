/*
 * Runs a single-instance end-of-level tally screen. Show activates it, starts a manually stepped
 * timeline and returns a coroutine that completes after Continue or Replay is pressed. A state
 * machine in LateUpdate moves from two seconds without input, to a skippable phase that plays the
 * timeline five times faster, to a done state once the timeline reports finishing. Each state
 * change rebuilds the valid input actions and pushes them to the optional action bar.
 * ShouldReloadCurrentLevel reports a Replay choice until GameConfiguration next reports all scenes
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using InControl;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Timeline;
using Playful.SuperLucky.UI;
using Playful.Unity.Events;
using UnityEngine;
using UnityEngine.Playables;

namespace PLayful.SuperLucky.Ui
{
  public class UiTallyScreen : MonoBehaviour
  {
    public enum State
    {
      None = 0x0,
      PreShowSkip = 0x1,
      PostShowSkip = 0x2,
      Skipping = 0x3,
      Done = 0x4,
      Finished = 0x5
    };

    private State _state = State.None;

    public State CurrentState
    {
      get { return _state; }
    }

    [SerializeField] private TimelineSequence _timelineSequence;

    [Header("Triggers - OnFinish")]
    [Tooltip("The trigger which is sent when the Tally Screen is finished during a demo")]
    [SerializeField, SharedTrigger(VisualLinkType.Trigger)]
    private string _triggerOnFinishDemo;

    private static UiTallyScreen _instance = null;
    public static UiTallyScreen Instance
    {
      get { return _instance; }
    }

    Coroutine _showRoutine = null;
    PlayableDirector _playableDirector = null;
    TimelineHelper _timelineHelper = null;

    /// <summary>
    /// A new set of actions is created on each ShowInternal call, and ChangeState dereferences it.
    /// </summary>
    Actions _actions = null;

    private bool _wasGamepadLastDeviceUsed = false;

    [SerializeField] private UIActionBar _actionBar = null;

    /// <summary>
    /// This is the number of realtime seconds after Show before skipping becomes available.
    /// </summary>
    const float _showSkipTime = 2.0f;
    /// <summary>
    /// Together with _prevElapsed, this lets LateUpdate detect the frame in which the elapsed time
    /// first crosses _showSkipTime.
    /// </summary>
    float _startTime = 0.0f;
    float _prevElapsed = 0.0f;
    /// <summary>
    /// Either timeline callback sets this, and it is reset on each show.
    /// </summary>
    bool _isDone = false;
    bool _shouldReloadCurrentLevel = false;

    private class Actions : PlayerActionSet
    {
      public enum ActionState
      {
        NoAction,
        Skip,
        Continue,
      };

      public PlayerAction Skip;
      public PlayerAction Continue;
      public PlayerAction Replay;

      public ActionState State
      {
        get;
        private set;
      }

      public Actions() : base()
      {
        Skip = CreatePlayerAction("Skip", "generic_skip");
        Continue = CreatePlayerAction("Continue", "TitleScreen_Continue_Game");
        Replay = CreatePlayerAction("Replay", "Demo_Replay");
      }

      public void Initialize()
      {
        // Skip and Continue share bindings, so which of them LateUpdate checks depends on the
        // screen state.
        Skip.AddDefaultBinding(GlobalInputManager.GetControlTypeForUISelect());
        Continue.AddDefaultBinding(GlobalInputManager.GetControlTypeForUISelect());
        Replay.AddDefaultBinding(InputControlType.Action3);
        Replay.AddDefaultBinding(Key.R);
        Skip.AddDefaultBinding(Key.PadEnter);
        Skip.AddDefaultBinding(Key.Return);
        Continue.AddDefaultBinding(Key.PadEnter);
        Continue.AddDefaultBinding(Key.Return);
      }

      public void ChangeState(ActionState newState)
      {
        if (State == newState)
        {
          return;
        }

        State = newState;
      }

      /// <summary>
      /// The Skip state yields [Skip], Continue yields [Continue, Replay], and NoAction yields an
      /// empty array.
      /// </summary>
      public IInputControl[] GetValidActions()
      {
        List<IInputControl> actionList = new List<IInputControl>();

        switch (State)
        {
          case ActionState.Skip:
            actionList.Add(Skip);
            break;
          case ActionState.Continue:
            actionList.Add(Continue);
            actionList.Add(Replay);
            break;
        }

        return actionList.ToArray();
      }
    };

    private void InputTypeChanged(BindingSourceType type)
    {
      // Device bindings count as gamepad input, and any other binding source does not.
      _wasGamepadLastDeviceUsed = type == BindingSourceType.DeviceBindingSource;

      if (_actionBar != null)
      {
        _actionBar.RefreshActions(_wasGamepadLastDeviceUsed);
      }
    }

    /// <summary>
    /// Returns false and does nothing when the state is unchanged, so the action bar is refreshed
    /// only on real transitions.
    /// </summary>
    private bool ChangeState(State newState)
    {
      if (_state != newState)
      {
        _state = newState;

        switch (_state)
        {
          case State.None:
            _actions.ChangeState(Actions.ActionState.NoAction);
            break;
          case State.PreShowSkip:
            _actions.ChangeState(Actions.ActionState.NoAction);
            break;
          case State.PostShowSkip:
            _actions.ChangeState(Actions.ActionState.Skip);
            break;
          case State.Skipping:
            _actions.ChangeState(Actions.ActionState.NoAction);
            break;
          case State.Done:
            _actions.ChangeState(Actions.ActionState.Continue);
            break;
          // Finished leaves the action state as it was and runs Finish, which may send the demo
          // trigger; ShowRoutine's wait also ends on this state.
          case State.Finished:
            Finish();
            break;
          default:
            _actions.ChangeState(Actions.ActionState.NoAction);
            break;
        }

        if (_actionBar != null)
        {
          _actionBar.SetActions(_actions.GetValidActions(), _wasGamepadLastDeviceUsed);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns true only when an instance, a GameConfiguration, a world map manager and current
    /// level info all exist and that level holds at least four shamrocks.
    /// </summary>
    public static bool ShouldShow()
    {
      if (_instance == null || GameConfiguration.Instance == null)
      {
        return false;
      }

      var worldMapManager = Playful.Unity.Config.TypeRegistry.Resolve<Playful.SuperLucky.WorldMap.IWorldMapManager>();
      if (worldMapManager == null)
      {
        return false;
      }

      var levelInfo = worldMapManager.GetCurrentLevelInfo();
      if (levelInfo == null)
      {
        return false;
      }

      return levelInfo.NumberOfShamrocksInLevel >= 4;
    }

    /// <summary>
    /// Returns null without an instance; otherwise it returns the running show coroutine, which
    /// callers can yield on.
    /// </summary>
    public static Coroutine Show()
    {
      if (_instance == null)
      {
        return null;
      }

      return _instance.ShowInternal();
    }

    void Start()
    {
      // A second tally screen destroys its own GameObject, while the first becomes the instance
      // and stays hidden until Show.
      if (_instance != null)
      {
        Destroy(gameObject);
      }
      else
      {
        _instance = this;
        gameObject.SetActive(false);
      }

      if (_actionBar != null)
      {
        _actionBar.gameObject.SetActive(false);
      }

      // Each full scene load clears a pending Replay request.
      GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
    }

    void OnDestroy()
    {
      GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
    }

    private void OnAllScenesLoaded()
    {
      _shouldReloadCurrentLevel = false;
    }

    void LateUpdate()
    {
      if (_showRoutine == null)
      {
        return;
      }

      var elapsed = Time.realtimeSinceStartup - _startTime;
      switch (_state)
      {
        case State.PreShowSkip:
          if (elapsed >= _showSkipTime)
          {
            // Example: elapsed 1.98 on one frame and 2.01 on the next leaves _prevElapsed below
            // 2.0, so the state moves to PostShowSkip once.
            if(_prevElapsed < _showSkipTime)
            {
              ChangeState(State.PostShowSkip);
            }
            else if (_isDone)
            {
              ChangeState(State.Done);
            }
          }
          break;
        case State.PostShowSkip:
          if (_isDone)
          {
            ChangeState(State.Done);
          }
          else if (GlobalInputManager.HasFocus(this) && _actions.Skip.WasPressed)
          {
            ChangeState(State.Skipping);
          }
          break;
        case State.Skipping:
          if (_isDone)
          {
            ChangeState(State.Done);
          }
          break;
        case State.Done:
          if (GlobalInputManager.HasFocus(this))
          {
            if (_actions.Continue.WasPressed)
            {
              ChangeState(State.Finished);
            }
            else if (_actions.Replay.WasPressed)
            {
              // The flag is set before Finished, so it is already true when the show coroutine
              // completes.
              _shouldReloadCurrentLevel = true;
              ChangeState(State.Finished);
            }
          }
          break;
      }

      _prevElapsed = elapsed;
    }

    void FixedUpdate()
    {
      if (_showRoutine != null)
      {
        // The timeline is stepped here. With a fixedDeltaTime of 0.02 each step adds 0.02 seconds
        // normally and 0.1 while Skipping.
        _timelineSequence.ManualUpdateSequence(Time.fixedDeltaTime * (_state == State.Skipping ? 5.0f : 1.0f));
      }
    }

    void Finish()
    {
      if (GameConfiguration.Instance != null &&
          GameConfiguration.Instance.IsDemo &&
          !string.IsNullOrEmpty(_triggerOnFinishDemo))
      {
        SharedTrigger.Send(_triggerOnFinishDemo, gameObject, ClockworkTriggerType.Manual);
      }
    }

    [SerializeField] List<GameObject> _startActive = new List<GameObject>();
    [SerializeField] List<GameObject> _startInactive = new List<GameObject>();

    IEnumerator ShowRoutine()
    {
      // Both callbacks only set _isDone, so the first finished step already counts as done.
      _timelineSequence.StartSequence(OnTimelineStepFinished, OnTimelineSequenceFinished);

      // Wait for input to end Show...
      yield return new WaitUntil(() => _state == State.Finished);

      _showRoutine = null;

      // Undoes the listener and event subscriptions added in ShowInternal.
      GlobalInputManager.RemoveListener(this);
      _actions.OnLastInputTypeChanged -= InputTypeChanged;
      UIInputManager.GetActions().OnLastInputTypeChanged -= InputTypeChanged;

      if (_actionBar != null)
      {
        _actionBar.gameObject.SetActive(false);
      }


      // Reset gameobjects to start.
      for (int i = _startActive.Count - 1; i >= 0; --i)
      {
        if (_startActive[i] != null)
        {
          _startActive[i].SetActive(true);
        }
      }

      for (int i = _startInactive.Count - 1; i >= 0; --i)
      {
        if (_startInactive[i] != null)
        {
          _startInactive[i].SetActive(false);
        }
      }

      // Returning to None empties the action bar's actions before the object is deactivated.
      ChangeState(State.None);
      gameObject.SetActive(false);
    }


    Coroutine ShowInternal()
    {
      // Repeated calls while the screen is showing return the same coroutine instead of restarting
      // it.
      if (_showRoutine != null)
      {
        return _showRoutine;
      }

      gameObject.SetActive(true);

      _isDone = false;
      _startTime = Time.realtimeSinceStartup;
      _wasGamepadLastDeviceUsed = PlayerInputManager.WasGamepadLastDeviceUsed;

      _actions = new Actions();
      _actions.Initialize();
      _actions.OnLastInputTypeChanged += InputTypeChanged;
      UIInputManager.GetActions().OnLastInputTypeChanged += InputTypeChanged;

      GlobalInputManager.AddListener(this);

      if (_actionBar != null)
      {
        _actionBar.gameObject.SetActive(true);
      }

      // LateUpdate and FixedUpdate only act once _showRoutine is assigned on the next line.
      ChangeState(State.PreShowSkip);
      _showRoutine = StartCoroutine(ShowRoutine());
      return _showRoutine;
    }

    public static bool ShouldReloadCurrentLevel()
    {
      if (_instance == null)
      {
        return false;
      }

      return _instance._shouldReloadCurrentLevel;
    }

    void OnTimelineStepFinished(int step)
    {
      _isDone = true;
    }

    void OnTimelineSequenceFinished()
    {
      _isDone = true;
    }
  }
}
