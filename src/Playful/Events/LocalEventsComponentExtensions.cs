/*
 * Lets any component reach the nearest LocalEvents component's EventNode, either to register
 * handlers or to send events. Every method goes through FindLocalEvents, which climbs the
 * transform hierarchy from the component. When asked, it adds a LocalEvents where the search
 * stopped. Registration may create the component this way. The send methods never do, and they
 * report false when none is found.
 */
using System;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.Events
{
	public static class LocalEventsComponentExtensions
	{
		/*
		 * 	If the object does not have a local events component attached, the component will search for one
		 * using the FindLocalEvents() function - if that fails, it passes back a false and does nothing.
		 * 
		 * 	If FindLocalEvents() passes back true, then the send is made on the first found instance.
		 */


	    public static bool RegisterEventHandler(this Component comp, string eventName, Action callback, bool addListenerIfMissing = true)
        {
            LocalEvents localEventHandler = comp.FindLocalEvents(addListenerIfMissing);
            if (localEventHandler != null)
            {
                localEventHandler.Events.RegisterEventHandler(eventName, callback);
                return true;
            }
	        return false;
	    }
	    
		public static bool RegisterEventHandler<T>(this Component comp, Action<T> callback, bool addListenerIfMissing = true)
		{
			LocalEvents localEventHandler = comp.FindLocalEvents(addListenerIfMissing);
			if(localEventHandler == null && addListenerIfMissing)
			{
				localEventHandler = comp.gameObject.AddComponent<LocalEvents>();
			}

			if(localEventHandler != null)
			{
				localEventHandler.Events.RegisterEventHandler<T>(callback);
				return true;
			}
			return false;
		}

	    /// <summary>
	    /// Returns false both when no LocalEvents is found and when the node had no handler for the
	    /// event's runtime type.
	    /// </summary>
	    public static bool SendEvent(this Component comp, object eventObject)
	    {
	        LocalEvents localEventHandler = comp.FindLocalEvents();
	        if (localEventHandler != null)
	        {
	            return localEventHandler.Events.SendEvent(eventObject);
	        }
	        return false;
	    }

		/// <summary>
		/// Dispatches under the static type T, so handlers registered for T get the value even when
		/// its runtime type is derived.
		/// </summary>
		public static bool SendExplicitEvent<T>(this Component comp, T eventObject = default(T))
		{
			LocalEvents localEventHandler = comp.FindLocalEvents();
			if (localEventHandler != null)
			{
				return localEventHandler.Events.SendExplicitEvent<T>(eventObject);
			}
			return false;
		}


		/// <summary>
		/// Caps the upward climb: the component's own object and at most 10 ancestors are checked.
		/// </summary>
		private const int HACK_MAXIMUM_LOCAL_EVENTS_SEARCH_LEVEL = 10;

        public static LocalEvents FindLocalEvents(this Component comp, bool addIfMissing = false)
        {
            if (comp == null)
            {
                return null;
            }

            var searchObj = comp.transform;
            LocalEvents localEvents = null;
	        int depth = 0;
            while (localEvents == null)
            {
                localEvents = searchObj.GetComponent<LocalEvents>();
                if (localEvents == null)
                {
                    // Climbing stops at an object carrying a Rigidbody, so a physics body and its
                    // children resolve to the body's LocalEvents rather than one further up.
                    if (searchObj.GetComponent<Rigidbody>() == null && searchObj.parent != null)
                    {
                        searchObj = searchObj.parent;
	                    ++depth;
	                    // Past the cap the loop breaks with searchObj one level above the last
	                    // object checked, and a missing LocalEvents would then be added there.
	                    if (depth > HACK_MAXIMUM_LOCAL_EVENTS_SEARCH_LEVEL)
	                    {
		                    break;
	                    }
	                }
                    else 
                    {
                        // The root was reached with no Rigidbody on the way, so searchObj resets
                        // and a created LocalEvents lands on the component's own object. When
                        // stopped at a Rigidbody, the body's object is kept instead.
                        if(searchObj.GetComponent<Rigidbody>() == null)
                            searchObj = comp.transform;
                        break;
                    }
                }
            }
            if (localEvents == null && addIfMissing)
            {
                localEvents = searchObj.gameObject.AddComponent<LocalEvents>();
            }

            return localEvents;
        }
	}
}
