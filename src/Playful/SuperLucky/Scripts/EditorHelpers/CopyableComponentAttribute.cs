using System;

namespace Playful.SuperLucky.Scripts.EditorHelpers
{
	/// <summary>
	/// Adds a "Copy this component" to the context menu for the component.
	/// The component must define a "CopyTo()" method that takes the new component as a parameter, and copies over the necessary parameters.
	/// </summary>
	public class CopyableComponentAttribute : Attribute
	{
	}
}
