/*
 * Applies settings to each emitter of a LaserEmitterSpawner that is a BossBarrageLauncher and
 * skips other emitter types. It sets the projectile index and speed override, fizzles projectiles,
 * and at Start hands out the shared target provider. Each method does nothing when no spawner is
 * assigned.
 */
using Playful.SuperLucky.Gameplay.Obstacles.Lasers;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
  public class BossBarrageLauncherGroup : MonoBehaviour
  {
    [SerializeField]
    private LaserEmitterSpawner _spawner;
    [SerializeField]
    private TargetProvider _targetProvider;

    public void SetProjectileType(int projectileIndex)
    {
      if (_spawner == null)
        return;
      for (int index = 0; index < _spawner.EmitterCount; ++index)
      {
        if (_spawner.GetEmitter(index) is BossBarrageLauncher emitter)
          emitter.SetProjectileIndex(projectileIndex);
      }
    }

    public void FizzleProjectiles()
    {
      if (_spawner == null)
        return;
      for (int index = 0; index < _spawner.EmitterCount; ++index)
      {
        if (_spawner.GetEmitter(index) is BossBarrageLauncher emitter)
          emitter.FizzleProjectiles();
      }
    }

    public void SetSpeedOverride(float speed)
    {
      if (_spawner == null)
        return;
      for (int index = 0; index < _spawner.EmitterCount; ++index)
      {
        if (_spawner.GetEmitter(index) is BossBarrageLauncher emitter)
          emitter.SetSpeedOverride(speed);
      }
    }

    private void Start()
    {
      // The provider is pushed only here, at Start, so the launchers present then all aim at the
      // same target.
      if (_spawner == null || _targetProvider == null)
        return;
      for (int index = 0; index < _spawner.EmitterCount; ++index)
      {
        if (_spawner.GetEmitter(index) is BossBarrageLauncher emitter)
          emitter.SetTargetProvider(_targetProvider);
      }
    }
  }
}
