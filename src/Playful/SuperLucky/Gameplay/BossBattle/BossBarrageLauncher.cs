/*
 * Fires projectiles from a boss cannon, overriding the laser emitter hooks so that activation
 * fires shots. SetLaserActive launches either one shot or a timed barrage. Each shot picks a
 * prefab, plays the launch trigger and effect, and aims at the player or a provided target on the
 * ground, jittered sideways. Falling projectiles receive their target, speed override and return
 * point, and are tracked so FizzleProjectiles can cancel them and stop a barrage in progress.
 */
using Playful.SuperLucky.Gameplay.Obstacles.Lasers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Sequences;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
  public class BossBarrageLauncher : BaseLaserEmitter
  {
    [SerializeField]
    private int _projectileCount = 3;
    [SerializeField]
    private float _launchRate = 2f;
    [SerializeField]
    private Transform _launchOrigin;
    [SerializeField]
    private List<GameObject> _projectilePrefabs = new List<GameObject>();
    [SerializeField]
    private List<GameObject> _smallProjectilePrefabs = new List<GameObject>();
    [SerializeField]
    private Vector3 _fixedTargetOffset;
    [SerializeField]
    private float _horizontalOffsetRadius = 2f;
    [SerializeField]
    private TargetProvider _targetProvider;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private string _launchTrigger;
    [SerializeField]
    private Effects.EffectData _launchEffect;
    [SerializeField]
    private Transform _returnTarget;
    [SerializeField]
    private bool _barrageOnLaserActivation;
    [SerializeField]
    [Tooltip("Whether or not we have to be turned off before we can fire again. Should only be used on cannons that will be affected by an animator.")]
    private bool _requireStateChangeToActivate;
    [SerializeField]
    [Tooltip("Whether or not to use the direction the cannon is facing to determine the position, rather than just picking a point relative to the player.")]
    private bool _canOnlyFireForward;
    [SerializeField]
    private bool _useSmallProjectile;
    private List<BossProjectileFalling> _activeProjectiles = new List<BossProjectileFalling>();
    /// <summary>
    /// Set by SetProjectileIndex; indexes both prefab lists.
    /// </summary>
    private int _projectileIndex = 0;
    /// <summary>
    /// Last activation state, used to ignore repeated activations when a state change is required.
    /// </summary>
    private bool _wasActive = false;
    private AnimationActionController _actionController;
    private bool _metaState = false;
    /// <summary>
    /// Forwarded unchanged to each falling projectile; it stays -1 until SetSpeedOverride is
    /// called.
    /// </summary>
    private float _speedOverride = -1f;
    public void SetTargetProvider(TargetProvider provider) => _targetProvider = provider;

    public void FizzleProjectiles()
    {
      for (int index = 0; index < _activeProjectiles.Count; ++index)
      {
        BossProjectileFalling activeProjectile = _activeProjectiles[index];
        if (!(activeProjectile == null))
          activeProjectile.Fizzle();
      }
      _activeProjectiles.Clear();
      // Stops any barrage coroutine that is still launching.
      StopAllCoroutines();
    }

    public void SetProjectileIndex(int value) => _projectileIndex = value;

    private void Start() => _actionController = this.GetComponentInParent<AnimationActionController>();

    private IEnumerator DoAttackRoutine()
    {
      if (_projectileCount > 0)
      {
        // A rate of zero or less fires one shot, whatever _projectileCount is.
        if (_launchRate <= 0.0)
        {
          LaunchSingle();
        }
        else
        {
          int remaining = _projectileCount;
          // Starting the accumulator at 1 fires the first shot on the first frame, and later shots
          // come every 1/_launchRate seconds. Example: a rate of 2 and a count of 3 fire at about
          // 0, 0.5 and 1 second.
          float toLaunch = 1f;
          while (remaining > 0)
          {
            toLaunch += _launchRate * Time.deltaTime;
            if (toLaunch >= 1.0)
            {
              toLaunch -= 1f;
              --remaining;
              LaunchSingle();
            }
            yield return null;
          }
        }
      }
    }

    public void LaunchSingle()
    {
      if (_launchOrigin == null || PlayerController.Instance == null)
        return;
      int projectileIndex = _projectileIndex;
      // Meta state swaps index 0 for 1 and any other index for 0, but only when at least two
      // prefabs exist.
      if (_metaState && _projectilePrefabs.Count > 1)
      {
        if (projectileIndex != 0)
          projectileIndex = 0;
        else
          projectileIndex = 1;
      }
      GameObject prefab = _projectilePrefabs[projectileIndex];
      if (_useSmallProjectile && projectileIndex < _smallProjectilePrefabs.Count)
        prefab = _smallProjectilePrefabs[projectileIndex] ?? prefab;
      if (prefab == null)
        return;
      if (_animator != null && !string.IsNullOrEmpty(_launchTrigger))
        _animator.SetTrigger(_launchTrigger);
      if (_launchEffect != null)
        _launchEffect.DoEffects(_launchOrigin.position, _launchOrigin.rotation, true);
      GameObject projectile = Instantiate(prefab, _launchOrigin.position, _launchOrigin.rotation);
      Vector3 position = PlayerController.Instance.transform.position;
      if (_targetProvider != null)
      {
        Transform targetTransform = _targetProvider.GetTargetTransform();
        if (targetTransform != null)
          position = targetTransform.position;
      }
      // Keeps only the part of the offset along the cannon's forward axis, so the target lies
      // straight ahead at the matching distance.
      if (_canOnlyFireForward)
        position = transform.position + Vector3.Project(position - transform.position, transform.forward);
      // Puts the target at the player's last ground contact height, so a jumping player is still
      // aimed at on the floor.
      position.y = PlayerController.Instance.LastGroundContactPosition.y;
      position += _fixedTargetOffset;
      // Random sideways jitter along the cannon's right axis, up to _horizontalOffsetRadius either
      // way.
      position += transform.right * Random.Range(-_horizontalOffsetRadius, _horizontalOffsetRadius);
      BossProjectileFalling fallingProjectile = projectile.GetComponent<BossProjectileFalling>();
      if (fallingProjectile != null)
      {
        fallingProjectile.SetTargetPosition(position);
        fallingProjectile.SetSpeedOverride(_speedOverride);
        // Uses the launcher's own transform as the return point when none is set.
        fallingProjectile.SetReturnTarget(_returnTarget != null ? _returnTarget : transform);
        _activeProjectiles.Add(fallingProjectile);
      }
      else
        HelperFunctions.LaunchAt(projectile.transform, position, true, 5f);
    }

    public void LaunchBarrage() => StartCoroutine(DoAttackRoutine());

    public override void SetLaserActive(bool beActive)
    {
      // Example: with the flag set, the calls true, true, false, true fire on the first and last
      // only.
      if (_requireStateChangeToActivate && _wasActive == beActive)
        return;
      _wasActive = beActive;
      if (beActive)
      {
        if (_barrageOnLaserActivation)
          LaunchBarrage();
        else
          LaunchSingle();
      }
    }

    public override void SetMetaState(bool state)
    {
      base.SetMetaState(state);
      _metaState = state;
    }

    public override void SetUseSmallVariant(bool state) => _useSmallProjectile = state;

    public void SetSpeedOverride(float speed) => _speedOverride = speed;
  }
}
