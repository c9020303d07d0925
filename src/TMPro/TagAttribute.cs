namespace TMPro


{
	// Struct used to track global and local markup tag attributes
	public struct TagAttribute
	{
		/// <summary>
		/// Start index and length locate the attribute text; hashCode identifies it.
		/// </summary>
		public int startIndex;
		public int length;
		public int hashCode;
	}
}
