/*
 * One parsed tag attribute: a name hash, a value type, and a value span given by start and length,
 * with its own hash.
 */
namespace TMPro
{
	public struct XML_TagAttribute
	{
		public int nameHashCode;
		public TagType valueType;
		public int valueStartIndex;
		public int valueLength;
		public int valueHashCode;
	}
}
