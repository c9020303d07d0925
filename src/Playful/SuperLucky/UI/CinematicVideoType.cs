/*
 * Serializable kinds of cinematic video; Undefined is the zero default.
 */
using System;

namespace Playful.SuperLucky.Ui
{
	[Serializable]
	public enum CinematicVideoType
	{
		Undefined,
		Intro,
		Outro
	}
}
