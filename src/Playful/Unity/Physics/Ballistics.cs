using UnityEngine;
using Playful.Unity.Debug;

namespace Playful.Unity.Physics {
	/// <summary>
	/// All methods assume y is up and that gravity is given as a positive magnitude.
	/// </summary>
	public static class Ballistics {
		/// <summary>
		/// Returns the launch angle needed to satisfy a (distance, elevation) tuple, with the given initial speed.<para />
		/// If the method returns float.NaN, your forward speed is too slow to hit the target.
		/// </summary>
		/// <param name="distance">How far away is the object you are trying to hit (planar distance, top down)?</param>
		/// <param name="elevation">How far away vertically is the target you are trying to hit?</param>
		/// <param name="speed">What is the forward speed your projectile is capable of in units/s?</param>
		/// <param name="gravity">What is the acceleration from gravity in units/s^2?</param>
		/// <param name="highArc">Should we take the higher or lower trajectory arc?</param>
		/// <returns>Returns the launch angle needed to satisfy a (distance, elevation) tuple, with the given initial speed.<para />Think of it like a vector of the form (distance, elevation).</returns>
		public static float CalculateLaunchAngle(float distance, float elevation, float speed, float gravity, bool highArc = true) {
			if (gravity <= 0.0f) {
				throw new System.ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}
			// Uses the standard angle formula tan θ = (v² ± √(v⁴ − g(g·x² + 2y·v²))) / (g·x).
			float speedSqr = speed * speed;
			float speedQuad = speedSqr * speedSqr;
			float distSqr = distance * distance;
			float g = gravity;

			// three paths
			// - invalid (no trajectory possible with that speed)
			// - one true solution
			// - two paths (high or low arcs, different angles may work)

			float inRoot = UnityEngine.Mathf.Sqrt(speedQuad - g*(g*distSqr + 2f*elevation*speedSqr));
			// A negative discriminant gives NaN from Sqrt, which means the speed is too low.
			// Example: v=10, g=10, x=20, y=0 gives 10000 − 40000 < 0.
			if (float.IsNaN(inRoot)) return float.NaN; // no valid solution

			if (highArc) {
				// Atan2 returns radians. With v=10, g=10, x=5, y=0 the discriminant is √5000 ≈
				// 70.7, giving a high arc of about 73.7° and a low arc of about 16.3°.
				return UnityEngine.Mathf.Atan2(speedSqr + inRoot, g*distance);
			} else {
				return UnityEngine.Mathf.Atan2(speedSqr - inRoot, g*distance);
			}
		}

		/// <summary>
		/// Solve for the speed required to launch from one point to another, given a specific angle.
		/// </summary>
		/// <param name="origin">World position we are launching from.</param>
		/// <param name="target">World position we are wanting to hit.</param>
		/// <param name="gravity">Gravity that applies (positive value).</param>
		/// <param name="launchAngle">Angle we want to launch from. Use CalculateLaunchAngle to determine a suitable value.</param>
		/// <param name="maxSpeed">Max launch speed to return (note, this breaks trajectory calcs and will be too low for a direct hit).</param>
		/// <returns>Returns the launch speed needed to hit the target.</returns>
		public static float CalculateLaunchSpeed(Vector3 origin, Vector3 target, float gravity, float launchAngle, float maxSpeed) {
			if (gravity <= 0.0f) {
				throw new System.ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}
			var travel = target - origin;
			var g = gravity;
			var sin = Mathf.Sin(launchAngle);
			var cos = Mathf.Cos(launchAngle);
			// Height is origin minus target, so a target below the origin makes it positive.
			var height = -travel.y;
			travel.y = 0.0f;
			var dist = travel.magnitude;
			// The denominator comes from x·tanθ − Δy. If it is near zero or negative, no speed
			// reaches the target at this angle, so maxSpeed is returned.
			var den = dist*sin/cos + height;
			
			// launching straight (almost) down is an obvious no-go
			if (den < 0.01f) {
				return maxSpeed;
			}
			// Solves v = x·√(g / (2cos²θ·(x·tanθ − Δy))). Example: x=10, θ=45°, Δy=0, g=9.81 gives
			// v ≈ 9.9.
			var t = dist * Mathf.Sqrt(g/(2 * cos * cos * (dist * sin/cos + height)));
			return Mathf.Min(maxSpeed, t);
		}

		/// <summary>
		/// Calculates the launch velocity to a point you wish to hit.
		/// </summary>
		/// <param name="origin">Where the projectile begins (world position).</param>
		/// <param name="target">Where you want the projectile to end (world position).</param>
		/// <param name="gravity">Gravitational acceleration (positive value).</param>
		/// <param name="timeToTarget">Time in seconds for travel from origin to target.</param>
		/// <returns>Velocity needed to hit target.</returns>
		public static Vector3 CalculateLaunchVelocity(Vector3 origin, Vector3 target, float gravity, float timeToTarget) {
			if (gravity <= 0.0f){
				throw new System.ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}
			var travel = target - origin;
			var planarTravel = travel;
			planarTravel.y = 0f;
			var height = travel.y;
			var dist = planarTravel.magnitude;
			var time = timeToTarget;
			// Comes from y = vy·t − ½g·t². Example: height 0, t=1, g=10 gives vy=5. A time of zero
			// divides by zero.
			var vertVelo = height/time + 0.5f * gravity * time;
			var horzVelo = dist/time;

			// If the target is directly above or below the origin, normalized is zero, so only the
			// vertical part remains.
			var retval = planarTravel.normalized;
			retval *= horzVelo;
			retval.y = vertVelo;
			return retval;
		}

		/// <summary>
		/// Calculates a launch velocity for the specified destination, assuming a normalized y-up world.
		/// </summary>
		/// <param name="origin">Where the projectile begins (world position).</param>
		/// <param name="target">Where you want the projectile to end (world position).</param>
		/// <param name="gravity">Gravitational acceleration (positive value)</param>
		/// <param name="minSpeed">Minimum speed our projectile must maintain (distance per second)</param>
		/// <param name="maxSpeed">Maximum speed our projectile can maintain (distance per second)</param>
		/// <param name="highArc">Should we take the high or low ballistic arc to the target?</param>
		/// <param name="onlyUseIfValid">When no arc within maxSpeed reaches the target, return zero instead of a NaN vector.</param>
		/// <returns>Launch velocity if a projectile were to be launched from the origin to the target.</returns>
		public static Vector3 CalculateLaunchVelocity(Vector3 origin, Vector3 target, float gravity, float minSpeed, float maxSpeed, bool highArc = true, bool onlyUseIfValid = false) {
			// startSpeed is the desired target speed when maxed
			if (gravity <= 0.0f) {
				throw new System.ArgumentException("Gravity must be a positive float value defined in units/s^2", "gravity");
			}
			if (minSpeed > maxSpeed) {
				throw new System.ArgumentException("minSpeed must be less than or equal to maxSpeed", "minSpeed");
			}
			var travel = target - origin;

			// The easiest way to calculate the speed required to go from one point to another is to 'flatten'
			// the problem into at least the plane we are traveling in.
			// We verticalize;
			// A linearization is where you project into + / - axes. So for instance, we flatten across the vertical axis,
			// projecting onto the horizontal plane. Note we could also choose to flatten across the horizontal axis (for discussion, say -U)
			// which would mean calculating the height our projectile needs to reach and working backwards.
			var height = travel.y;
			travel.y = 0.0f;
			var dist = travel.magnitude;
			var speed = minSpeed;
			var angle = 0f;

			// Raises the speed in steps of 1 from minSpeed until an angle exists, capped at
			// maxSpeed. If even maxSpeed fails, angle stays NaN and the returned vector is NaN.
			while (float.IsNaN(angle = CalculateLaunchAngle(dist, height, speed, gravity, highArc)) && speed < maxSpeed) {
				speed = Mathf.Min(speed + 1f, maxSpeed);
			}

			if (onlyUseIfValid && float.IsNaN(angle)) {
				return Vector3.zero;
			}

			// LookRotation needs a non-zero direction. A purely vertical shot falls back to facing
			// world forward.
			var look = travel.sqrMagnitude > 0 ? Quaternion.LookRotation(travel) : Quaternion.identity;
			// Rotating forward about Vector3.left by a positive angle tilts it upward before it is
			// turned toward the target heading.
			return look * (Quaternion.AngleAxis(angle * Mathf.Rad2Deg, Vector3.left) * Vector3.forward) * speed;
		}

		/// <summary>
		/// Calculates the amount of vertical velocity required to travel a specific height.<para />
		/// This assumes the gravity (determined on impulse) is the only external force negatively effecting the velocity.
		/// </summary>
		/// <param name="desiredHeight">Target height in units (must be a positive value).</param>
		/// <param name="gravity">Acceleration from gravity (positive value).</param>
		/// <returns>The velocity required to reach the desired height.</returns>
		public static float CalculateVerticalSpeed(float desiredHeight, float gravity) {
			if (gravity <= 0.0f) {
				DebugPlayful.LogError("Gravity must be a positive float value defined in units/s^2 " + gravity);
				return 0f;
			}
			if (desiredHeight < 0f) {
				DebugPlayful.LogError("Height must be positive " + desiredHeight);
				return 0f;
			}
			// From v² = 2gh. Example: h=2, g=9.81 gives v ≈ 6.26.
			return Mathf.Sqrt(2f * desiredHeight * gravity);
		}

		/// <summary>
		/// Calculates the height reached due to a vertical velocity, based on acceleration due to gravity.<para />
		/// This assumes the only vertical forces around are from gravity.
		/// </summary>
		/// <param name="speed">Vertical speed magnitude in units/s.</param>
		/// <param name="acceleration">Acceleration from gravity (positive value).</param>
		/// <returns>The vertical height reached with any speed against a downward acceleration.</returns>
		public static float CalculateVerticalHeight(float speed, float acceleration) {
			if (acceleration <= 0.0f){
				DebugPlayful.LogError("Accel must be a positive float value defined in units/s^2 " + acceleration);
				return 0f;
			}
			if (speed < 0f) {
				DebugPlayful.LogError("Speed must be positive " + speed);
				return 0f;
			}
			// The inverse of CalculateVerticalSpeed: h = v²/(2g). Example: v=6.26, g=9.81 gives h
			// ≈ 2.
			return (speed * speed/(2f * acceleration));
		}
	}
}
