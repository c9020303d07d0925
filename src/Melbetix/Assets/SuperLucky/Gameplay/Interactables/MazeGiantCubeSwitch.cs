/*
 * Switches a set of child physics bodies and climbing poles in step with an animation. Each
 * AnimEvent call alternates between two states: freezing every child Rigidbody's position while
 * disabling every ClimbingPole, and clearing all constraints while re-enabling the poles.
 * AnimEvent does nothing when the object has no Animator.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay;

namespace Playful.Assets.SuperLucky.Gameplay.Interactables
{
	public class MazeGiantCubeSwitch : MonoBehaviour
	{
		[SerializeField] private bool Clockwise = true;
		private Rigidbody[] _rigidBodies;
		private ClimbingPole[] _poles;
		private Animator _myAnimator;
		private bool _moving = true;

		void Start()
		{
			_myAnimator = GetComponent<Animator>();
			
			if (_myAnimator != null)
			{
				_myAnimator.SetBool("Clockwise", Clockwise);
			}

			_rigidBodies = GetComponentsInChildren<Rigidbody>();
			_poles = GetComponentsInChildren<ClimbingPole>();
		}

		private void AnimEvent()
		{
			if (_myAnimator != null)
			{
				// _moving starts true, so the first call freezes and the second releases.
				// Assigning FreezePosition or None replaces the whole constraints mask, so any
				// rotation constraints set in the editor are lost too.
				if (_moving)
				{
					SetRigidBodies(RigidbodyConstraints.FreezePosition);
					SetLadders(false);
				}
				else
				{
					SetRigidBodies(RigidbodyConstraints.None);
					SetLadders(true);
				}

				_moving = !_moving;
			}
		}

		private void SetRigidBodies(RigidbodyConstraints contraint)
		{
			for (int i = 0; i < _rigidBodies.Length ; i++)
			{
				Rigidbody body = _rigidBodies[i];
				if (body != null)
				{
					_rigidBodies[i].constraints = contraint;
				}
			}
		}

		private void SetLadders(bool status)
		{
			for (int i = 0; i < _poles.Length ; i++)
			{
				ClimbingPole pole = _poles[i];
				if (pole != null)
				{
					pole.enabled = status;
				}
			}
		}
	}
}
