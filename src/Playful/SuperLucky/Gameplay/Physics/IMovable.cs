using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	/// <summary>
	/// Generic interface defining an object that a moving platform is allowed to move.
	/// </summary>
	public interface IMovable
	{
		/// <summary>
		/// Move the entity / object / transform that implements this interface, telling it the position and rotation delta.
		/// </summary>
		/// <param name="positionDelta">Delta from the movable's position this frame.</param>
		/// <param name="rotationDelta">Delta from the moving rotation this frame.</param>
		void MoveBy(Vector3 positionDelta, Quaternion rotationDelta);
	}
}
