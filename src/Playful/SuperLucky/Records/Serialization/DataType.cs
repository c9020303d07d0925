namespace Playful.SuperLucky.Records.Serialization
{
	/// <summary>
	/// Tag of a value in a saved table. The binary save stores the tag as one byte, so the values
	/// must not be renumbered.
	/// </summary>
	public enum DataType : byte
	{
		Null,
		Bool,
		Byte,
		Char,
		Short,
		UShort,
		Int,
		UInt,
		Long,
		ULong,
		Float,
		Double,
		String,
		Vector2,
		Vector3,
		Vector4,
		Quaternion,
		Matrix4x4,
		Color,
		Color32
	}
}
