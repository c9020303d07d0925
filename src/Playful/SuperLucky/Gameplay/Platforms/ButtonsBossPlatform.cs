/*
 * Boss-arena platform that plays its fall animation when damaged by a falling boss projectile or a
 * physics ball. It sets Invalid at that point, which the target provider reads to stop choosing it
 * or counting it as a neighbour.
 */
using Playful.SuperLucky.Gameplay.BossBattle;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Platforms
{
	public class ButtonsBossPlatform : Element
	{
		public ButtonsBossPlatform[] Neighbors;
		public bool Invalid;

		[SerializeField]
		private Animator _animator;

		private void Reset()
		{
			_animator = GetComponentInChildren<Animator>();
		}

		private void Start()
		{
			Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
		}

		/// <summary>
		/// Invalid is set only when an animator exists in a valid scene, so a platform without one
		/// stays targetable.
		/// </summary>
		private void Fall()
		{
			if (_animator != null && _animator.gameObject.scene.IsValid())
			{
				Invalid = true;
				_animator.SetBool("ShouldFall", true);
				_animator.SetTrigger("Fall");
			}
		}

		private void OnDamage(DamageInteractionEvent e)
		{
			if (e.SourceObject != null)
			{
				if (e.SourceObject.GetComponent<BossProjectileFalling>() != null ||
					e.SourceObject.GetComponent<BallPhysics>() != null)
				{
					Fall();
				}
			}
		}
	}
}
