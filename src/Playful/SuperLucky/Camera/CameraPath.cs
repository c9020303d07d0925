using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
	/// <summary>
	/// The path a VR camera set to FollowPath keeps to: the line through this object's children, in
	/// order. The enabled path of the level answers GetNearestPoint.
	/// </summary>
	public class CameraPath : MonoBehaviour
	{
		private static CameraPath _active;

		void OnEnable()
		{
			_active = this;
		}

		void OnDisable()
		{
			if (_active == this)
			{
				_active = null;
			}
		}

		/// <summary>
		/// The camera stands at bias from the path: the point of the path nearest to the target
		/// less the bias, plus the bias. Without a path, or with fewer than two points, the target
		/// is returned as it is.
		/// </summary>
		public static Vector3 GetNearestPoint(Vector3 target, Vector3 bias)
		{
			if (_active == null || _active.transform.childCount < 2)
			{
				return target;
			}

			Vector3 onPath = target - bias;
			Vector3 best = onPath;
			float bestSqr = float.PositiveInfinity;
			Transform path = _active.transform;
			for (int i = 1; i < path.childCount; i++)
			{
				Vector3 candidate = MathUtility.GetNearestPoint(path.GetChild(i - 1).position, path.GetChild(i).position, onPath);
				float sqr = (candidate - onPath).sqrMagnitude;
				if (sqr < bestSqr)
				{
					bestSqr = sqr;
					best = candidate;
				}
			}
			return best + bias;
		}
	}
}
