/*
 * Links a sprite index to the index of its character and of its vertex.
 */
namespace TMPro
{
	public struct TMP_SpriteInfo
	{
		public int spriteIndex;
		public int characterIndex;
		public int vertexIndex;
	}
}
