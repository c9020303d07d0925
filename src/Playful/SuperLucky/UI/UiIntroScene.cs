/*
 * Runs the title-screen intro: freezes the player in an idle animation, shows a button prompt
 * after a delay, waits for the progress key, then shrinks away the prompt, starts the logo
 * animation, lets the player wave and returns control after a short wait. Until the key is
 * pressed, any wave the player visual controller asks about is refused through a global event.
 * Loading from a checkpoint skips all of it, and a life-lost reload removes the prompt and allows
 * waving at once.
 */
using Playful.Unity.Events;
using System.Collections;
using UnityEngine;
using Playful.Unity.Audio;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Ui
{
  public class UiIntroScene : PlayerControlOverride
  {
    [SerializeField] private Animator _logoAnimator;
    [SerializeField] private string _startTrigger = "Start";
    [SerializeField] private float _waitBeforeTakingInput = 1.0f;
    [SerializeField] private string _buttonPressSound = "UI_Select";
    [SerializeField] private float _bloopSpeed = 0.5f;
    [SerializeField] private GameObject _buttonVisual;
    [SerializeField] private GameObject _toBloop;

    [SerializeField] private string _playerAnimBeforeButtonPress = "IntroTitleScreenIdle";
    [SerializeField] private string _playerAnimAfterButtonPress = "Wave";
    [SerializeField] private float _lockInputTimeWhileWaving = 3.0f;

    /// <summary>
    /// Read by OnWaveQuestion; true until the intro has been passed or skipped.
    /// </summary>
    private bool _dontLetPlayerWave;

    private void Awake()
    {
      // Lock player waving, since we are waiting for input
      _dontLetPlayerWave = true;

      GlobalEvents.Node.RegisterEventHandler<PlayerVisualController.ShouldThePlayerReallyWave>(OnWaveQuestion);
    }

    private void OnDestroy()
    {
      GlobalEvents.Node.RemoveEventHandler<PlayerVisualController.ShouldThePlayerReallyWave>(OnWaveQuestion);
    }

    // Use this for initialization
    private IEnumerator Start()
    {
      // With a checkpoint the coroutine returns immediately and the wave flag stays set.
      if (CheckpointManager.HasCheckpoint)
        yield break;

      // Player control and animations need both the camera and the player to exist first.
      while (CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo || PlayerController.Instance == null)
        yield return null;

      // If restarting from checkpoin we skip the intro sequence
      if (GameHook.Instance.LastLoadType == GameHook.LoadType.LifeLost)
      {
        Destroy(_toBloop);
        _dontLetPlayerWave = false;
        yield break;
      }

      if (_buttonVisual != null)
        _buttonVisual.SetActive(false);

      StartCoroutine(IntroSequence());
    }

    /// <summary>
    /// Locks position, resets movement and registers this object as the control override before
    /// taking control.
    /// </summary>
    private void TakePlayerControl()
    {
      var pc = PlayerController.Instance;
      pc.AddPositionLock(this);
      pc.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
      pc.SetXZVelocity(Vector3.zero);
      pc.AddControlOverride(this);

      TakeControl();
    }

    private void ReleasePlayerControl()
    {
      var pc = PlayerController.Instance;
      pc.RemovePositionLock(this);
      pc.RemoveControlOverride(this);
      pc.SetXZVelocity(Vector3.zero);
      pc.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
      pc.Input.JumpDown = false; // prevents the player from jumping right away once the user presses jump
    }

    /// <summary>
    /// Order matters: the wave flag is cleared before the wave trigger is set, so that wave is not
    /// refused.
    /// </summary>
    private IEnumerator IntroSequence()
    {
      // take player control
      TakePlayerControl();

      // Play player start anim
      if (!string.IsNullOrEmpty(_playerAnimBeforeButtonPress))
        PlayerController.Instance.VisualController.SetAnimTrigger(_playerAnimBeforeButtonPress);

      // Wait a little before taking input
      yield return new WaitForSeconds(_waitBeforeTakingInput);

      // Bloop in the button
      if (_buttonVisual != null)
      {
        // Pops the prompt in with a scale tween from its current scale.
        ScaleTo.PlayTween(_buttonVisual.transform, _buttonVisual.transform.localScale, 0.1f, 1.2f, _bloopSpeed, true, true);
        _buttonVisual.SetActive(true);
      }

      // Wait for input
      while (!IsProgressKeyDown())
        yield return null;

      if (!string.IsNullOrEmpty(_buttonPressSound))
        PlayfulAudio.PostEvent(_buttonPressSound);

      // Destroy the prompt
      if (_toBloop != null)
      {
        ScaleTo.PlayTween(_toBloop.transform, _toBloop.transform.localScale, 0.01f, 1.2f, _bloopSpeed, false, true, true);
        // Destroyed after _bloopSpeed seconds, the same time passed to the shrink tween.
        Destroy(_toBloop, _bloopSpeed);
      }

      // Title build in
      if (_logoAnimator != null && !string.IsNullOrEmpty(_startTrigger))
        _logoAnimator.SetTrigger(_startTrigger);

      // Unlock player wave
      _dontLetPlayerWave = false;

      // Player wave
      if (!string.IsNullOrEmpty(_playerAnimAfterButtonPress))
        PlayerController.Instance.VisualController.SetAnimTrigger(_playerAnimAfterButtonPress);

      // Lock input while waving
      if(_lockInputTimeWhileWaving > 0.0f)
        yield return new WaitForSeconds(_lockInputTimeWhileWaving);

      // Regain player control
      ReleasePlayerControl();
    }

    /// <summary>
    /// Refuses every wave question while the intro is waiting for input.
    /// </summary>
    private void OnWaveQuestion(PlayerVisualController.ShouldThePlayerReallyWave shouldWave)
    {
      // Skip the wave if the player isn't doing the sequence
      if (_dontLetPlayerWave)
      {
        shouldWave.DoNotWave();
      }
    }
  }
}
