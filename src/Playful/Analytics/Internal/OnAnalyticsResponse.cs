/*
 * Callback type that receives a Response when an operation completes.
 */
namespace Playful.Analytics.Internal
{
	public delegate void OnComplete(Response response);
}
