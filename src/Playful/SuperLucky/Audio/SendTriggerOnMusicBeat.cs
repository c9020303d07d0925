/*
 * Beat-based version of the music-synced trigger, counting ON_MUSIC_BEAT global events for the
 * base class and sending _beatTriggerName when the count is reached. By default it fires on the
 * first beat after listening begins and, with the retrigger count left at 0, only once. A
 * retrigger count of 2 would instead make it fire on every second beat after that.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Audio
{
	public class SendTriggerOnMusicBeat : SendTriggerOnMusicEvent
	{		
		[Tooltip("The trigger to send out when the music beat occurs")]
		[SerializeField, Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger)] 
		private string _beatTriggerName;
		
		[Tooltip("Wait this beat count and retrigger event.  If 0, the event does not retrigger.")]
		[SerializeField] 
		private int _beatsToWaitToRetrigger;
		
		[Tooltip("Wait this beat count before triggering the event.  When set to 1, it will trigger on the next beat.")]
		[SerializeField] 
		private int _beatsToWaitToStart = 1;

		protected override void RegisterMusicEventHandler ()
		{
			GlobalEvents.Node.RegisterEventHandler ("ON_MUSIC_BEAT", OnMusicEvent);
		}

		protected override void RemoveMusicEventHandler ()
		{
			GlobalEvents.Node.RemoveEventHandler ("ON_MUSIC_BEAT", OnMusicEvent);
		}

		protected override void SendMusicEvent ()
		{
			SharedTrigger.Send (this, _beatTriggerName, gameObject, ClockworkTriggerType.Manual);
		}

		protected override int GetEventsToWaitToStart ()
		{
			return _beatsToWaitToStart;
		}

		protected override int GetEventsToWaitToRetrigger ()
		{
			return _beatsToWaitToRetrigger;
		}

		protected override void OnDrawGizmos ()
		{
			base.OnDrawGizmos ();
			// Adds the outgoing trigger link after the base class draws the optional start
			// trigger.
			VisualLinkManager.DrawOutputTrigger (_beatTriggerName, this);
		}
	}
}
