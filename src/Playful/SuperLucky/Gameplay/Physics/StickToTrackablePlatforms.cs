/*
 * Hooks this object onto a moving platform while it rests on one. OnCollisionStay records any
 * touched rigidbody that carries MoveTrackedObjectsWithMe as a candidate and stamps the time.
 * Update applies that candidate on the next frame. It drops the tracker once no contact has been
 * recorded for TrackerRememberDuration seconds. SetTracker untracks the old tracker before
 * tracking the new one, so this transform stays registered with at most one tracker.
 */
using Playful.SuperLucky.Gameplay.Platforms;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	public class StickToTrackablePlatforms : MonoBehaviour
	{
		/// <summary>
		/// Contact older than this many seconds ends the tracking, so a short gap between collision
		/// callbacks doesn't unhook the object.
		/// </summary>
		private const float TrackerRememberDuration = 0.2f;

		private MoveTrackedObjectsWithMe _tracker;
		private float _lastTrack;

		private MoveTrackedObjectsWithMe _potentialTracker;

		private void Update()
		{
			if (_potentialTracker != null)
			{
				SetTracker(_potentialTracker);
				_potentialTracker = null;
			}
			else if (_tracker != null && Time.time > _lastTrack + TrackerRememberDuration)
			{
				SetTracker(null);
			}
		}

		private void SetTracker(MoveTrackedObjectsWithMe tracker)
		{
			if (_tracker != tracker)
			{
				if (_tracker != null)
				{
					_tracker.UntrackTransform(transform);
				}
				_tracker = tracker;
				if (_tracker != null)
				{
					_tracker.TrackTransform(transform);
				}
			}
		}

		private void OnCollisionStay(UnityEngine.Collision collision)
		{
			var rb = collision.rigidbody;
			if (rb == null)
			{
				return;
			}

			var tracker = rb.GetComponent<MoveTrackedObjectsWithMe>();
			if (tracker == null)
			{
				return;
			}
			if (_potentialTracker == null || _potentialTracker != _tracker)
			{
				_potentialTracker = tracker;
				_lastTrack = Time.time;
			}
		}
	}
}
