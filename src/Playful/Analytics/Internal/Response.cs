namespace Playful.Analytics.Internal
{
	/// <summary>
	/// The finished reply to an analytics request, handed to an OnComplete callback.
	/// </summary>
	public class Response
	{
	}
}
