/*
 * Event payload that a handler can cancel; once set, Canceled stays true.
 */
using UnityEngine;

namespace Playful.Unity.Events
{
	public class CoreEvent 
	{

		public void Cancel()
		{
			Canceled = true;
		}

		public bool Canceled { get; private set; }
	}
}
