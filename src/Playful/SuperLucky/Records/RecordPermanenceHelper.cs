namespace Playful.SuperLucky.Records
{
	/// <summary>Names the TableBucket that holds each permanence's data in a record.</summary>
	public static class RecordPermanenceHelper
	{
		public static string GetBucketID(RecordPermanence permanence)
		{
			return permanence.ToString();
		}
	}
}
