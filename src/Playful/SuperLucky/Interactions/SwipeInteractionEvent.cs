namespace Playful.SuperLucky.Interactions
{
    using Playful.Unity.Debug;
    using Playful.SuperLucky.Gameplay.Player;
    using UnityEngine;
	using System;

	/// <summary>
	/// Given when the player has swipe interacted with something.
	/// </summary>
	public class SwipeInteractionEvent : InteractionEvent
	{
		public int DamageAmount;
		public int ComboNumber;

		private Action<UnityEngine.Object> _ignoreCallback;
		private System.Collections.Generic.List<UnityEngine.GameObject> _targetedObjects;
		private SwipeResultReaction _swipeResultReaction;

		public SwipeInteractionEvent(Component source, Collider target, int damageAmount, int comboNumber, Vector3 direction, float speed, float noTargetSpeed, Action<UnityEngine.Object> ignoreCallback, System.Collections.Generic.List<GameObject> targetedObjects, bool isStomp) : base(source)
		{
			Target = target;
			ComboNumber = comboNumber;
			DamageAmount = damageAmount;
			Direction = direction;
			SmashSpeed = speed;
			TargetlessSpeed = noTargetSpeed;
			IsStomp = isStomp;
			_ignoreCallback = ignoreCallback;
			_targetedObjects = targetedObjects;
		}

		public bool HasAcceptedDamage { get; private set; }

		public Vector3 Direction { get; private set; }

		public float SmashSpeed { get; private set; }

		public float TargetlessSpeed { get; private set; }

		public bool IsStomp { get; private set; }

		public bool ShouldKnockBackSource { get; private set; }

		public Collider Target { get; private set; }

		/// <summary>
		/// Only raised, never lowered, so the strongest reaction from any receiver wins regardless
		/// of handler order.
		/// </summary>
		public SwipeResultReaction SwipeResultReaction
		{
			get
			{
				return _swipeResultReaction;
			}
			set
			{
				if (value > _swipeResultReaction)
				{
					_swipeResultReaction = value;
				}
			}
		}
		
		public void AcceptDamage()
		{
			HasAcceptedDamage = true;
		}

		/// <summary>
		/// When using Burrow Swipes, need to mark certain game objects off with this so that Homing Hits don't run into the same objects again
		/// </summary>
		public void MarkAsTargeted(GameObject go)
		{
			// Without a list, marking does nothing and HasTargeted always gives false.
			if (_targetedObjects == null)
			{
				return;
			}

			_targetedObjects.Add(go);
		}

		public bool HasTargeted(GameObject go)
		{
			if (_targetedObjects == null || go == null)
			{
				return false;
			}

			return _targetedObjects.Contains(go);
		}

		/// <summary>
		/// When using Burrow Swipes, need to mark certain game objects off with this so that Homing Hits don't run into the same objects again
		/// </summary>
		public void Ignore(UnityEngine.Object go)
		{
			// Exceptions from the callback are logged and swallowed, so one faulty receiver cannot
			// break the swipe.
			if (_ignoreCallback != null)
			{
				try
				{
					_ignoreCallback(go);
				}
				catch (Exception e)
				{
					DebugPlayful.LogException(e);
				}

			}
		}
	}
}
