/*
 * Serializable list of tip images, with PostmanPete as its only value.
 */
using System;

namespace Playful.SuperLucky.Data
{
	[Serializable]
	public enum eTipImage
	{
		PostmanPete
	}
}
