using UnityEngine;

namespace Playful.SuperLucky.EditorHelpers
{
	public class SharedTriggerAttribute : PropertyAttribute
	{
	    /// <summary>
	    /// LinkType and IsOutput tell the drawer which link kind and side this field is.
	    /// </summary>
	    public VisualLinkType LinkType;
	    public bool IsOutput;

	    public SharedTriggerAttribute(VisualLinkType linkType, bool isOutput)
	    {
	        LinkType = linkType;
	        IsOutput = isOutput;
	    }
	}
}
