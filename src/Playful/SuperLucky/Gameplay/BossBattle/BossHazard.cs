/*
 * Moves a hazard along a line set by an anchor so it tracks the player's sideways position, and
 * fires an animator attack trigger on a cooldown. If no target is assigned, Update adopts the
 * player once it exists. The _attacking flag links the two behaviours: while it is set, the hazard
 * neither moves nor starts another attack. OnAttackBegin and OnAttackEnd set and clear that flag,
 * and OnAttackEnd also starts the cooldown.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public class BossHazard : MonoBehaviour
    {
        [SerializeField]
        private float _moveSpeed = 1.0f;

        [SerializeField]
        private float _moveLerpSpeed = 2.0f;

        [SerializeField]
        private float _rotationLerpSpeed = 2.0f;

        [SerializeField]
        private string _attackTriggerName = "Attack";

        [SerializeField]
        private Animator _animator;


        [SerializeField]
        private Transform _approachAnchor;

        [SerializeField]
        private float _attackDelay = 2.0f;

        [SerializeField]
        private Transform _target;
        private bool _attacking = false;
        /// <summary>
        /// Starting at zero means the first attack fires as soon as a target and animator are
        /// available.
        /// </summary>
        private float _nextAttack = 0.0f;

        private void OnAttackEnd()
        {
            _attacking = false;
            _nextAttack = Time.time + _attackDelay;
        }

        private void OnAttackSwipe()
        {

        }

        private void OnAttackBegin()
        {
            _attacking = true;
        }

        void UpdateApproach()
        {
            if (_approachAnchor == null || _target == null || _attacking)
            {
                return;
            }

            Vector3 position = transform.position;
            // The target is converted into the anchor's local space and only its local X is kept.
            // The goal point therefore lies on the anchor's X axis, level with the target
            // sideways.
            Vector3 anchorProjectedTarget = _approachAnchor.InverseTransformPoint(_target.position);
            anchorProjectedTarget.z = 0.0f;
            anchorProjectedTarget.y = 0.0f;
            anchorProjectedTarget = _approachAnchor.TransformPoint(anchorProjectedTarget);

            // Lerp gives a fast approach when far away, and MoveTowards adds a fixed minimum step
            // so the hazard still arrives when the lerp step gets tiny.
            position = Vector3.Lerp(position, anchorProjectedTarget, _moveLerpSpeed * Time.deltaTime);
            position = Vector3.MoveTowards(position, anchorProjectedTarget, _moveSpeed * Time.deltaTime);
            transform.position = position;
            transform.rotation = Quaternion.Lerp(transform.rotation, _approachAnchor.rotation, _rotationLerpSpeed * Time.deltaTime);
        }

        void UpdateAttack()
        {
            if (_attacking || _target == null || _animator == null || string.IsNullOrEmpty(_attackTriggerName))
            {
                return;
            }


            if (Time.time > _nextAttack)
            {
                // The flag is set here as well as in OnAttackBegin, so no second trigger is sent
                // before the animation reports back.
                _attacking = true;
                _animator.SetTrigger(_attackTriggerName);
            }
        }

        void Update()
        {
            if (_target == null && PlayerController.Instance != null)
            {
                _target = PlayerController.Instance.transform;
            }


            UpdateApproach();
            UpdateAttack();
        }
    }
}
