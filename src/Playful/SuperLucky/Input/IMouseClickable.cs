using UnityEngine;

namespace Playful.SuperLucky.Input
{
	/// <summary>
	/// Interface for objects that can be clicked by a "VirtualMouse." Use by adding the "MouseClickableTarget" script to an object.
	/// </summary>
	public interface IMouseClickable
	{
		/// <summary>
		/// Callback for the controller trigger pressed while hovering this mouse clickable.
		/// </summary>
		/// <param name="mousePosition">World position of the clicked object, based on the collider.</param>
		void OnClicked(Vector3 mousePosition);

		/// <summary>
		/// Callback for when the virtual mouse cursor enters this mouse clickable.
		/// </summary>
		/// <param name="enteredObj">The GameObject entered by the mouse.</param>
		void OnMouseEntered(GameObject enteredObj);

		/// <summary>
		/// Callback for when the virtual mouse cursor exits this mouse clickable.
		/// </summary>
		/// <param name="exitedObj">The GameObject exited by the mouse.</param>
		void OnMouseExited(GameObject exitedObj);
	}
}
