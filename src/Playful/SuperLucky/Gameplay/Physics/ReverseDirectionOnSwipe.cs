using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	/// <summary>
	/// Reverses the object's travel when a swipe hits it: a free rigidbody gets its velocity
	/// flipped and scaled, anything else is turned to face backwards.
	/// </summary>
	public class ReverseDirectionOnSwipe : Element
	{
		//-- EVERYTHING IN THIS REGION IS INITIALIZED BY, AND CAN ONLY BE CHANGED THROUGH THE EDITOR -- 
		//(Unless you know what these variables do and can choose to change them yourself in code)

		[UnityEngine.SerializeField]
		private bool _setRotation = true;        //the Object's rotation will change when the swipe occurs

		[UnityEngine.SerializeField]
		private bool _onlyWorksOnce = true;      //the Object's direction/velocity only swaps the first time a swipe collides with it

		[UnityEngine.SerializeField]
		private float _velocityMultiplier = 2.0f;    //velocity is multiplied by this when the direction is swapped

		[UnityEngine.SerializeField]
		private Playful.SuperLucky.Effects.EffectData _returnEffect = null;    //a little effect will play from the Object when the direction/velocity swap happens

		//-------------------------------------------------------------------------------------------

		private bool _swiped = false;            //tracks whether a swipe has collided with the Object yet

		private Rigidbody _body;

		//Called when a SwipeInteractionEvent happens
		private void OnSwipe(SwipeInteractionEvent e)
		{
			//Do nothing if it's already been swiped and _onlyWorksOnce is true
			if ((_swiped) && (_onlyWorksOnce))
			{
				return;
			}

			//This event is consumed and this Object is the receiver of the interaction
			e.Accept();
			// Accepting here means the swipe stops at this object even when the flip below changes
			// nothing, such as a kinematic body with _setRotation off.
			e.AcceptDamage();

			// Set before the flip so a second swipe is ignored even if this one only rotated a
			// kinematic object.
			_swiped = true;

			//If the Object has no rigidbody, or is affected by kinematics
			if ((_body == null) || (_body.isKinematic))
			{
				//Turn the transform around to face opposite its current forward vector
				if (_setRotation) transform.rotation = Quaternion.LookRotation(-transform.forward, transform.up);
			}
			else//However, if the Object has a rigidbody AND isn't affected by kinematics
			{
				//Reverse the previous velocity with an increase from _velocityMultiplier
				_body.velocity = -_body.velocity * _velocityMultiplier;

				//Make the rotation reflect the new velocity
				if (_setRotation) _body.rotation = Quaternion.LookRotation(_body.velocity);
			}

			//If an effect has been specified, play it
			if (_returnEffect != null) _returnEffect.DoEffects(transform.position, transform.rotation, true);
		}

		
		//Initialize the needed rigidbody, and register the OnSwipe method
		private void Start()
		{
			_body = GetComponent<Rigidbody>();
			// Registered in Start, so swipes that arrive before the first frame are not handled.
			Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);
		}
	}
}
