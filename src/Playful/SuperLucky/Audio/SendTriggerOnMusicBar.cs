/*
 * Bar-based version of the music-synced trigger, supplying the base class with the ON_MUSIC_BAR
 * global event to count, the trigger to send, and the start and retrigger bar counts. With the
 * defaults of 1 and 1, the trigger fires on the first bar after listening starts and on every bar
 * after that. A retrigger count of 0 makes it fire once.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Audio
{
	public class SendTriggerOnMusicBar : SendTriggerOnMusicEvent
	{
		[Tooltip("The trigger to send out when the music bar occurs.")]
		[SerializeField, Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger)] 
		private string _barTriggerName;
		
		[Tooltip("Wait this bar count before triggering the event.  When set to 1, it will trigger on the next bar.")]
		[SerializeField] 
		private int _barsToWaitToStart = 1;
		
		[Tooltip("Wait this bar count and retrigger event.  If 0, the event does not retrigger.")]
		[SerializeField] 
		private int _barsToWaitToRetrigger = 1;

		protected override void RegisterMusicEventHandler ()
		{
			GlobalEvents.Node.RegisterEventHandler ("ON_MUSIC_BAR", OnMusicEvent);
		}

		protected override void RemoveMusicEventHandler ()
		{
			GlobalEvents.Node.RemoveEventHandler ("ON_MUSIC_BAR", OnMusicEvent);
		}

		protected override void SendMusicEvent ()
		{
			SharedTrigger.Send (this, _barTriggerName, gameObject, ClockworkTriggerType.Manual);
		}

		protected override int GetEventsToWaitToStart ()
		{
			return _barsToWaitToStart;
		}

		protected override int GetEventsToWaitToRetrigger ()
		{
			return _barsToWaitToRetrigger;
		}

		protected override void OnDrawGizmos ()
		{
			base.OnDrawGizmos ();
			// Adds the outgoing trigger link after the base class draws the optional start
			// trigger.
			VisualLinkManager.DrawOutputTrigger (_barTriggerName, this);
		}
	}
}
