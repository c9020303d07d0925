/*
 * Picks which platform the boss aims at next, choosing by nearest to the player or by fewest
 * standing neighbours, with random noise added. Start wraps the serialized platforms in TargetInfo
 * records, so GetTargetTransform returns null before Start. Each pick stamps a per-platform
 * cooldown; fallen, cooling-down or missing platforms are skipped; null is returned when none
 * qualify. SetLastTargetLanded and NullifyLastTarget let outside code mark the last
 * closest-to-player pick as where the attack landed.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.BossBattle;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Platforms
{
	public class ButtonsBossPlatformTargetProvider : TargetProvider
	{
		[SerializeField]
		[Tooltip("Time should be provided in seconds.")]
		private float _targetUseCooldown = 2;

		[SerializeField]
		private List<ButtonsBossPlatform> _platforms = new List<ButtonsBossPlatform>();

		/// <summary>
		/// Noise range added to each candidate's score. In closest mode it is in squared distance
		/// units; in neighbour mode it is rounded to whole neighbours.
		/// </summary>
		[SerializeField]
		private float _randomization;

		[SerializeField]
		private SortingMode _sortingMode;

		private List<TargetInfo> _targets;

		private TargetInfo _lastTarget;
		private TargetInfo _lastTargetLanded;

		private Transform GetTargetByClosestToPlayer()
		{
			TargetInfo target = null;
			float targetDistanceSqr = 0;

			Vector3 playerPos = PlayerController.Instance.Position;
			PlayerVisualController visuals = PlayerController.Instance.VisualController;
			for (int i = 0; i < _targets.Count; ++i)
			{
				var platform = _targets[i];
				// The platform the last attack landed on is excluded while the player is squished.
				if (!platform.IsValid() ||
					platform.WasUsedWithin(_targetUseCooldown) ||
					(platform == _lastTargetLanded && visuals.Squished))
				{
					continue;
				}

				float distanceSqr = (platform.Platform.transform.position - playerPos).sqrMagnitude;
				distanceSqr += Random.Range(-_randomization, _randomization);
				// A strict comparison keeps the earlier platform on ties.
				if (target == null || distanceSqr < targetDistanceSqr)
				{
					target = platform;
					targetDistanceSqr = distanceSqr;
				}
			}

			if (target != null)
			{
				// Only this mode records _lastTarget, so SetLastTargetLanded refers to the most
				// recent closest-to-player pick.
				_lastTarget = target;
				target.MarkUsed();

				return target.Platform.transform;
			}

			return null;
		}

		public void NullifyLastTarget()
		{
			_lastTarget = null;
			_lastTargetLanded = null;
		}

		public void SetLastTargetLanded()
		{
			_lastTargetLanded = _lastTarget;
		}

		private Transform GetTargetByFewestNeighbors()
		{
			TargetInfo target = null;
			int numNeighbors = 0;

			for (int i = 0; i < _targets.Count; ++i)
			{
				TargetInfo platform = _targets[i];
				if (!platform.IsValid() || platform.WasUsedWithin(_targetUseCooldown))
				{
					continue;
				}

				// For example, 3 valid neighbours with _randomization 1 can score 2, 3 or 4.
				int platformNum = platform.CountValidNeighbors() + Mathf.RoundToInt(Random.Range(-_randomization, _randomization));
				if (target == null || platformNum < numNeighbors)
				{
					target = platform;
					numNeighbors = platformNum;
				}
			}

			if (target != null)
			{
				target.MarkUsed();
				return target.Platform.transform;
			}

			return null;
		}

		public override Transform GetTargetTransform()
		{
			if (_targets == null)
			{
				return null;
			}

			switch (_sortingMode)
			{
			case SortingMode.ByFewestNeighbors:
				return GetTargetByFewestNeighbors();
			case SortingMode.ByClosestToPlayer:
			// Unknown values fall back to closest-to-player. A new serialized field starts at
			// ByFewestNeighbors, the first enum value.
			default:
				return GetTargetByClosestToPlayer();
			}
		}

		private void Start()
		{
			_targets = new List<TargetInfo>(_platforms.Count);
			for (int i = 0; i < _platforms.Count; i++)
			{
				var platform = _platforms[i];
				if (platform == null)
				{
					continue;
				}

				_targets.Add(new TargetInfo(platform));
			}
		}

		public enum SortingMode
		{
			ByFewestNeighbors,
			ByClosestToPlayer
		}

		private class TargetInfo
		{
			public ButtonsBossPlatform Platform;
			/// <summary>
			/// -1 means never used, which WasUsedWithin treats as not cooling down.
			/// </summary>
			private float _lastUsed = -1;

			public TargetInfo(ButtonsBossPlatform platform)
			{
				Platform = platform;
			}

			public bool IsValid()
			{
				return Platform != null && !Platform.Invalid;
			}

			public int CountValidNeighbors()
			{
				if (Platform == null)
				{
					return 0;
				}

				int numNeighbors = 0;
				// Missing and fallen neighbours are not counted.
				for (int i = 0; i < Platform.Neighbors.Length; ++i)
				{
					var neighbor = Platform.Neighbors[i];
					if (neighbor == null || neighbor.Invalid)
					{
						continue;
					}

					numNeighbors++;
				}

				return numNeighbors;
			}

			public void MarkUsed()
			{
				_lastUsed = Time.time;
			}

			/// <summary>
			/// If the platform was used at time 10 with a duration of 2, this is true at 11.5 and
			/// false from 12 on.
			/// </summary>
			public bool WasUsedWithin(float duration)
			{
				return _lastUsed >= 0 && Time.time - _lastUsed < duration;
			}
		}
	}
}
