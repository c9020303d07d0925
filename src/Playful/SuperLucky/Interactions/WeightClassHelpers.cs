using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	public static class WeightClassHelpers
	{
		/// <summary>
		/// Light is 0.5, Heavy is 2, and any other value is 1.
		/// </summary>
		public static float GetWeightRatio(this WeightClass.Value value)
		{
			switch (value)
			{
				case WeightClass.Value.Light:
					return 0.5f;
				case WeightClass.Value.Heavy:
					return 2.0f;
			}

			return 1f;
		}

		/// <summary>
		/// The inverse of GetWeightRatio: Light is 2, Heavy is 0.5, and anything else is 1.
		/// </summary>
		public static float GetWeightScalar(this WeightClass.Value value)
		{
			switch (value)
			{
				// light weights take more hits, hence some logical scalar reverse may be good
				case WeightClass.Value.Light:
					return 2.0f;
				case WeightClass.Value.Heavy:
					return 0.5f;
			}

			return 1f;
		}
	}
}
