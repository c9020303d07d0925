/*
 * Spawns delayed area blasts near a spawn origin, or at the object itself when no origin is set.
 * The no-argument DoAttack picks a random point inside an ellipse on the XZ plane. When overlap
 * prevention is on, it nudges that point away from the previous blast and from where the player
 * will be half a second ahead. DoBlast then shows a warning effect, waits, and applies the blast's
 * effect, radius damage and optional prefab. The static Instance lets other code trigger attacks;
 * whichever spawner ran Awake last holds it.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{

    public class BossBlastSpawner : MonoBehaviour
    {
        public static BossBlastSpawner Instance = null;

        [SerializeField]
        private Transform _spawnOrigin;

        [SerializeField]
        private Vector2 _randomOffsetRadius = Vector2.one;

        [SerializeField]
        private EffectData _warningEffect;

        [SerializeField]
        private EffectData _blastEffect;

        [SerializeField]
        private float _blastDamageRadius = 2.0f;

        [SerializeField]
        private float _blastDelay = 1.0f;

        [SerializeField]
        private GameObject _blastObjectPrefab;

        [SerializeField]
        private bool _preventOverlapSpawning = false;

        private Vector3 _previousSpawnPosition;

        private void Awake()
        {
            Instance = this;
            // Seeds the previous position with the base point so the first overlap push has a
            // reference.
            _previousSpawnPosition = GetBasePosition();
        }

        private Vector3 GetBasePosition()
        {
            return (_spawnOrigin != null ? _spawnOrigin : transform).position;
        }

        private void DoBlastWarning(Vector3 position)
        {
            if (_warningEffect != null)
            {
                _warningEffect.DoEffects(position);
            }
        }

        private void DoBlastEnd(Vector3 position)
        {
            if (_blastEffect != null)
            {
                _blastEffect.DoEffects(position);
            }

            HelperFunctions.DamageInRadius(gameObject, position, _blastDamageRadius, true, DamageType.Default);

            if (_blastObjectPrefab != null)
            {
                Instantiate(_blastObjectPrefab, position, Quaternion.identity);
            }
        }

        /// <summary>
        /// A negative override means the serialized delay is used. If the resulting delay is zero
        /// or less, no warning is shown and the blast lands in the same frame.
        /// </summary>
        private IEnumerator DoBlast(Vector3 position, float delayOverride = -1.0f)
        {
            float blastDelay = delayOverride < 0.0f ? _blastDelay : delayOverride;
            if (blastDelay > 0.0f)
            {
                DoBlastWarning(position);
                yield return new WaitForSeconds(blastDelay);
            }

            DoBlastEnd(position);
        }

        public void DoAttack()
        {
            // choose a position within range, then check to see if we are too close to the player or previous spawn position.
            // if so, move the result further away until sufficiently far.
            Vector2 randomOffset = Vector2.Scale(Random.insideUnitCircle, _randomOffsetRadius);
            Vector3 blastPosition = GetBasePosition() + new Vector3(randomOffset.x, 0.0f, randomOffset.y);

            if (_preventOverlapSpawning)
            {
                blastPosition = PushBlastPositionAwayFromPoint(blastPosition, _previousSpawnPosition);
                // The player point is extrapolated by half a second of velocity, so the blast
                // avoids where the player is heading. This push runs after the push away from the
                // previous spawn, so it has the final say.
                blastPosition = PushBlastPositionAwayFromPoint(blastPosition, PlayerController.Instance.transform.position + (PlayerController.Instance.Velocity * 0.5f));
            }

            _previousSpawnPosition = blastPosition;
            StartCoroutine(DoBlast(blastPosition));
        }

        /// <summary>
        /// Moves the point toward the spawn origin on each axis separately, more strongly the
        /// closer it is to the given point. If the point sits exactly on the origin, the normalized
        /// direction is zero and no push happens.
        /// </summary>
        private Vector3 PushBlastPositionAwayFromPoint(Vector3 blastPosition, Vector3 point)
        {
            Vector3 origin = GetBasePosition();
            Vector3 awayFromPlayer = origin - blastPosition;
            awayFromPlayer.Normalize();

            Vector3 offsetRatio = blastPosition - point;
            // Closeness on each axis is measured against half the radius. With radius.x 4 and an X
            // gap of 1, the ratio is 0.5, so the blast moves 0.5 × 4 = 2 units times the
            // direction's X part. Gaps of 2 or more give ratio 1 and no push.
            offsetRatio.x = Mathf.Clamp01(2 * Mathf.Abs(offsetRatio.x) / _randomOffsetRadius.x);
            offsetRatio.z = Mathf.Clamp01(2 * Mathf.Abs(offsetRatio.z) / _randomOffsetRadius.y);

            blastPosition.x += Mathf.Lerp(0.0f, awayFromPlayer.x * _randomOffsetRadius.x, 1.0f - offsetRatio.x);
            blastPosition.z += Mathf.Lerp(0.0f, awayFromPlayer.z * _randomOffsetRadius.y, 1.0f - offsetRatio.z);

            return blastPosition;
        }

        /// <summary>
        /// This overload skips the random placement and the overlap handling, and it leaves
        /// _previousSpawnPosition unchanged.
        /// </summary>
        public void DoAttack(Vector3 blastPosition, float delayOverride = -1.0f)
        {
            StartCoroutine(DoBlast(blastPosition, delayOverride));
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            // A zero Y scale flattens the unit sphere into the same XZ ellipse that DoAttack
            // samples.
            Gizmos.matrix = Matrix4x4.TRS(GetBasePosition(), Quaternion.identity, new Vector3(_randomOffsetRadius.x, 0.0f, _randomOffsetRadius.y));
            Gizmos.DrawWireSphere(Vector3.zero, 1.0f);
        }
    }
}
