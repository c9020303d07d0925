/*
 * Serializable choice of how a spawned object is faced, or whether it is left unmodified.
 */
using System;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
	[Serializable]
	public enum SpawnFaceType
	{
		Unmodified,
		Back,
		Forward,
		PlatformRotation,
		RegionLengthwise,
		RegionCrosswise
	}
}
