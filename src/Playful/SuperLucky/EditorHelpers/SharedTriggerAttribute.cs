/*
 * PropertyAttribute that records a VisualLinkType, an output flag and a multiple-instances flag
 * for a field; the defaults are Trigger, false and true.
 */
using UnityEngine;

namespace Playful.SuperLucky.EditorHelpers
{
	public class SharedTriggerAttribute : PropertyAttribute
	{
	    public VisualLinkType LinkType;
	    public bool IsOutput;
	    public bool AllowMultipleInstances;

	    public SharedTriggerAttribute(VisualLinkType type = VisualLinkType.Trigger, bool isOutput = false, bool allowMultipleInstances = true)
	    {
	        LinkType = type;
	        IsOutput = isOutput;
	        AllowMultipleInstances = allowMultipleInstances;
	    }
	}
}
