/*
 * Memberless Unity PropertyAttribute that only tags a serialized field.
 */
using UnityEngine;

namespace Playful.SuperLucky.EditorHelpers
{
	public class DialogueLineAttribute : PropertyAttribute
	{
	}
}
