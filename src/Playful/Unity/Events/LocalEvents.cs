using UnityEngine;


namespace Playful.Unity.Events
{
	/*
	 * 	The local event handler provides a node that allows local events to be registered and sent
	 * 	restricted to a given EventNode which can be accessed through the obtained LocalEvents component
	 * 	or through the LocalEventsComponentExtensions
	 */

	public class LocalEvents : MonoBehaviour
	{
	    private EventNode _events;
	    /// <summary>
	    /// Created lazily on first access.
	    /// </summary>
	    public EventNode Events
	    {
	        get
	        {
	            if (_events == null)
	            {
	                _events = new EventNode();
	            }
	            return _events;
	        }
	        protected set
	        {
	            _events = value;
	        }
	    }

	    // takes local event registrations and transfers them to the target
	    public void RouteTo(EventNode routeTarget)
	    {
	        // Moves existing registrations to the target and then shares that node, so
	        // registrations on either component reach both.
	        if (routeTarget != null && routeTarget != Events)
	        {
	            routeTarget.CopyEventHandlersFromSource(Events);
	            Events = routeTarget;
	        }
	    }
	}
}
