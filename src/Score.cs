using Playful.SuperLucky.Records;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using TMPro;
using UnityEngine;

/// <summary>
/// The level's score: points are added to the level stats, posted to the stat tracker, and shown as
/// floating text where they were earned.
/// </summary>
public static class Score
{
	public const int MaximumCombo = 10;

	public const string ScoreFlyoffPrefab = "UI/UIScoreFlyoff";

	public static int CurrentScore
	{
		get { return SuperLuckyRecordManager.IsLevelLoaded ? SuperLuckyRecordManager.Instance.LevelStats.TotalPoints.GetIntValue() : 0; }
	}

	/// <summary>
	/// Each step of a combo adds the base value again, up to the maximum combo.
	/// </summary>
	public static int GetComboValue(int combo, int baseValue)
	{
		return baseValue * (1 + Mathf.Clamp(combo, 0, MaximumCombo));
	}

	public static void IncrementScore(int points)
	{
		if (points == 0 || !SuperLuckyRecordManager.IsLevelLoaded)
		{
			return;
		}
		SuperLuckyRecordManager.Instance.LevelStats.TotalPoints.Increment(points);
		IStatTracker tracker = TypeRegistry.Resolve<IStatTracker>();
		IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
		if (tracker != null && worldMap != null)
		{
			tracker.PostStatEvent(new ScoreStatEvent(points, worldMap.GetCurrentLevelId(), worldMap.GetCurrentRegionId()));
		}
	}

	public static void Grant(int points, Vector3 position)
	{
		IncrementScore(points);
		Show(points.ToString(), position, false);
	}

	public static GameObject Show(string text, Vector3 position, bool followPlayer)
	{
		return Show(text, position, Color.white, 1f, followPlayer);
	}

	/// <summary>
	/// Shows floating text from the flyoff prefab; null when there is no such prefab.
	/// </summary>
	public static GameObject Show(string text, Vector3 position, Color color, float scale, bool followPlayer, string prefabPath = ScoreFlyoffPrefab, bool doScale = true)
	{
		GameObject flyoff = GameDB.CreatePrefab(prefabPath, position);
		if (flyoff == null)
		{
			return null;
		}
		flyoff.transform.localScale = Vector3.one * scale;
		UICoinCount count = flyoff.GetComponentInChildren<UICoinCount>();
		if (count != null)
		{
			count.FollowPlayer = followPlayer;
			count.AssignedText = text;
			count.UpdateText(doScale);
		}
		foreach (TextMeshPro mesh in flyoff.GetComponentsInChildren<TextMeshPro>())
		{
			mesh.color = color;
		}
		return flyoff;
	}
}
