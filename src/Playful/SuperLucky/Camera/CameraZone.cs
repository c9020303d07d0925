using Playful.SuperLucky.Sequences;
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
	/// <summary>
	/// A region that changes how the flat-screen and VR camera motors behave while it is the motor's
	/// active zone (see CameraMotor.AddZone). Settings left empty fall back to the motor's defaults.
	/// </summary>
	public class CameraZone : MonoBehaviour
	{
		public enum ZoneType
		{
			Normal,
			/// <summary>The camera sits at the character's eyes.</summary>
			CharacterEyes,
			/// <summary>The camera stops following.</summary>
			StopCamera,
			/// <summary>Something else moves the camera.</summary>
			ExternalControl
		}

		public ZoneType ActiveZoneType;

		/// <summary>
		/// When false the camera target is kept to the zone, at its nearest point.
		/// </summary>
		public bool AllowsForOutsideMotion = true;

		public FlatScreenCameraSettings FlatScreenZoneSettings;

		public VrCameraSettings VrZoneSettings;

		/// <summary>
		/// Started instead of a camera blend when the zone becomes active.
		/// </summary>
		public TimelineSequence Cinematic;

		/// <summary>
		/// The camera holds this zone's rotation.
		/// </summary>
		public bool FixedPoint;

		public Quaternion FixedCameraRotation
		{
			get { return transform.rotation; }
		}

		/// <summary>
		/// The zone's own position for a fixed point; otherwise the point of the zone's collider
		/// bounds nearest to the given one, or the zone's position when it has no collider.
		/// </summary>
		public Vector3 GetNearestPoint(Vector3 point)
		{
			Collider area = GetComponent<Collider>();
			if (FixedPoint || area == null)
			{
				return transform.position;
			}
			return area.bounds.ClosestPoint(point);
		}
	}
}
