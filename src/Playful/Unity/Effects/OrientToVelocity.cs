/*
 * Each frame turns the object so its forward axis points from its current position back toward
 * last frame's position, with world up as up. It either snaps to that direction or turns at a
 * speed that rises steeply with the remaining angle.
 */
using UnityEngine;

namespace Playful.Unity.Effects
{
	public class OrientToVelocity : MonoBehaviour 
	{
		private Vector3 _lastPos;

		[SerializeField]
		private bool _interpolateRotation;

		/// <summary>
		/// Set this for one frame to skip reorienting, e.g. after a jump in position. The position
		/// is rebased and the flag clears itself.
		/// </summary>
		public bool DontReorientThisFrame;

	    private const float _angularSpeedBase = 30f;
	    private const float _angularSpeedMultiplier = 2.3f;
	    private const float _angularSpeedExponent = 2.5f;

        // Use this for initialization
        void Start () 
		{
			_lastPos = transform.position;
		}
		
		// Update is called once per frame
		void Update () 
		{
			//stick option
			if(DontReorientThisFrame)
			{
				_lastPos = transform.position;
				DontReorientThisFrame = false;
				return;
			}


			Vector3 cur = transform.position;
			Vector3 delta = (_lastPos) - cur;
			// No movement leaves the rotation as it is, since LookRotation needs a non-zero
			// direction.
			if (delta == Vector3.zero)
			{
				_lastPos = cur;
				return;
			}
			Quaternion toRotation = Quaternion.LookRotation(delta, Vector3.up);
            if (_interpolateRotation)
			{
				// Speed is 30 + (2.3·angle)^2.5 / 360 degrees per second: about 37 at 10° off,
				// about 1740 at 90°.
				float angularSpeed = _angularSpeedBase + 
				                           1f/360f * Mathf.Pow(_angularSpeedMultiplier * Mathf.Abs(Quaternion.Angle(transform.rotation, toRotation)), _angularSpeedExponent);

				transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, angularSpeed * Time.deltaTime);
			}
			else
			{
				transform.LookAt(cur + delta, Vector3.up);
			}
			_lastPos = cur;


		}
	}
}
