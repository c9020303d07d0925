/*
 * Serializable level categories: standard, arena, boss or hub.
 */
using System;

namespace Playful.SuperLucky.Ui
{
	[Serializable]
	public enum LevelType
	{
		Standard,
		Arena,
		Boss,
		Hub,
	}
}
