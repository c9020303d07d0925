/*
 * Respawn points list themselves in a shared static set while enabled and drop out when disabled.
 * WaypointManager picks from that set the point nearest the player's last stable ground position.
 * Vector3.negativeInfinity is returned when there is no player or no registered point.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;
using System.Collections.Generic;

namespace Playful.SuperLucky.Gameplay
{
    public class RespawnWaypoint : MonoBehaviour
    {
		void OnEnable()
		{
			WaypointManager.RegisterWaypoint( this );
		}

		void OnDisable()
		{
			WaypointManager.DelistWaypoint( this );
		}

		void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere( this.transform.position, 0.25f );
 		}
    }

	public class WaypointManager : MonoBehaviour
	{
		/// <summary>
		/// Static and shared by every caller. Being a HashSet, it holds a waypoint only once even
		/// if it is registered again.
		/// </summary>
		private static HashSet<RespawnWaypoint> waypoints = new HashSet<RespawnWaypoint>();

		public static void RegisterWaypoint( RespawnWaypoint waypoint )
		{
			if( waypoints == null )
			{
				waypoints = new HashSet<RespawnWaypoint>();
			}

			waypoints.Add( waypoint );
		}

		public static void DelistWaypoint( RespawnWaypoint waypoint )
		{
			if( waypoints == null )
				return;

			waypoints.Remove( waypoint );
		}

		/// <summary>
		/// Distances are compared as squared lengths, which gives the same order as true distances
		/// without a square root. For example, 4 beats 9 just as 2 beats 3.
		/// </summary>
		public static Vector3 GetNearestWaypoint()
		{
			if( PlayerController.Instance == null )
			{
				// Callers must check for this sentinel instead of using the result directly as a
				// position.
				return Vector3.negativeInfinity;
			}

			RespawnWaypoint closest = null;
			float distance = float.PositiveInfinity;

			foreach( var waypoint in waypoints )
			{
				// Distance is measured from the last stable ground position, not from where the
				// player is now.
				float wayDist = (waypoint.transform.position - PlayerController.Instance.LastStableGroundPosition).sqrMagnitude;
				if( wayDist < distance )
				{
					closest = waypoint;
					distance = wayDist;
				}
			}

			if( closest == null )
			{
				return Vector3.negativeInfinity;
			}
			return closest.transform.position;
		}
	}
}
