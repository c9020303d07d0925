using UnityEngine;
using System;
using System.Collections.Generic;
using Playful.Unity.Audio;
using Playful.Unity.Debug;

namespace Playful.Unity.Audio
{
	// This class is intended as a way to strictly limit the amount of dynamic audio objects representing the same sound active on any given GameObject at any giving time;
	// Note that this is specifically targeting a particular features, and could be overwritten by the game engine team if our approach is negatively impacting something
	public class PlayfulAudioObjectMonitor : MonoBehaviour
	{
		/// <summary>
		/// Per monitored object, a fourth concurrent instance of the same event is refused.
		/// </summary>
		public const int MaxDuplicateEventsPerObject = 3;
		private Dictionary<string, List<int>> _currentlyPlaying = new Dictionary<string, List<int>>();
		private void OnDestroy()
		{
			// Tracked IDs are dropped with the monitor; audio objects still playing simply find no
			// entry when untracked.
			_currentlyPlaying.Clear();
		}

		/// <summary>
		/// Checks the currently playing instances of requested event; and returns true if the instance count is fewer than MaxDuplicateEventsPerObject
		/// </summary>
		public bool CanPlayEvent(string eventName)
		{
			// Only restricting duplciated audio objects; regular calls will be permitted
			List<int> audioInstanceIDs = null;
			// Events never tracked, or tracked with fewer than three instances, are allowed.
			if(_currentlyPlaying.TryGetValue(eventName, out audioInstanceIDs))
			{
				if(audioInstanceIDs.Count >= MaxDuplicateEventsPerObject)
				{
					return false;
				}
			}
			return true;
		}

		public void TrackPlayfulAudioObject(string eventName, PlayfulAudioObject audioObj)
		{
			List<int> audioInstanceIDs = null;
			if(!_currentlyPlaying.TryGetValue(eventName, out audioInstanceIDs))
			{
				audioInstanceIDs = new List<int>();
				// Lists are kept even when emptied by untracking, so each event name keeps its own
				// entry.
				_currentlyPlaying.Add(eventName, audioInstanceIDs);
			}

			int instanceID = audioObj.gameObject.GetAudioInstanceID();
			// Tracking the same object twice counts once, so repeated calls cannot use up the
			// limit.
			if(!audioInstanceIDs.Contains(instanceID))
			{
				audioInstanceIDs.Add(instanceID);
			}
		}

		public void UntrackPlayfulAudioObject(string eventName, PlayfulAudioObject audioObj)
		{
			List<int> audioInstanceIDs = null;
			if(!_currentlyPlaying.TryGetValue(eventName, out audioInstanceIDs))
			{
				return;
			}

			int instanceID = audioObj.gameObject.GetAudioInstanceID();
			audioInstanceIDs.Remove(instanceID);
		}
	}
}
