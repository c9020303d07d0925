/*
 * Moves an object back and forth between its start position and a world-space offset from it at a
 * fixed speed. In Trigger mode each received shared trigger flips the destination. In Automatic
 * mode Update flips it once the object has rested within 0.01 units of its current destination for
 * the switch delay.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records.Helpers;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Interactables
{
	public class MoveObjectFromTo : MonoBehaviour
	{
		public enum MoveType
		{
			Trigger,
			Automatic
		}
		
		[SerializeField]
		private MoveType objectMoveType;

		[Header("Trigger")]
		[SerializeField, SharedTrigger(VisualLinkType.Trigger)] 
		private string _receiveTrigger;

		private bool _moveTargetTo;
		// Auto move settings
		[Header("Automatic")]
		[SerializeField]
		private float _switchDirectionDelay = 2.0f;

		private float _switchDirectionTimer;
		
		
		[SerializeField]
		private Vector3 _toPositionOffset = Vector3.zero;
		[SerializeField]
		private float _moveSpeed = 2.0f;

		private Vector3 _fromPosition = Vector3.zero;
		private Vector3 _toPosition = Vector3.zero;
		
		
		void Start()
		{
			_fromPosition = transform.position;
			// Both ends are fixed in world space at Start, so moving a parent later does not move
			// them.
			_toPosition = _fromPosition + _toPositionOffset;


			SharedTrigger.Listen(this, React, _receiveTrigger);
		}
		
		void Update()
		{
			if (objectMoveType == MoveType.Automatic)
			{
				// && binds tighter than ||, so the timer only counts while the object sits at
				// whichever end it is heading for. Example: offset (0,4,0), speed 2 and delay 2
				// give 2 seconds of travel, then 2 seconds of rest.
				if (_moveTargetTo && Vector3.Distance(transform.position, _toPosition) <= 0.01f || 
				    !_moveTargetTo && Vector3.Distance(transform.position, _fromPosition) <= 0.01f)
				{
					_switchDirectionTimer += Time.deltaTime;
				}

				if (_switchDirectionTimer >= _switchDirectionDelay)
				{
					_switchDirectionTimer = 0;
					_moveTargetTo = !_moveTargetTo;
				}
			}

			// true == move to the target position to => from the start (where it was when game was started)
			// false == move to start position from the from position

			if (_moveTargetTo)
			{
				transform.position = Vector3.MoveTowards(transform.position, _toPosition, _moveSpeed * Time.deltaTime);
			}
			else
			{
				transform.position = Vector3.MoveTowards(transform.position, _fromPosition, _moveSpeed * Time.deltaTime);
			}
		}

		private void React()
		{
			if (objectMoveType == MoveType.Trigger)
			{
				_moveTargetTo = !_moveTargetTo;
			}
		}
	}
}
