/*
 * Page data: the first and last character indexes, plus the ascender, baseline and descender
 * values.
 */
using System;

namespace TMPro
{
	public struct TMP_PageInfo
	{
		public Int32 firstCharacterIndex;
		public Int32 lastCharacterIndex;

		public Single ascender;
		public Single baseLine;
		public Single descender;
	}
}
