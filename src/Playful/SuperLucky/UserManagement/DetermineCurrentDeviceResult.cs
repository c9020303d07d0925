/*
 * Outcome of finding the current device; success can also report that the user changed.
 */
namespace Playful.SuperLucky.UserManagement
{
	public enum DetermineCurrentDeviceResult
	{
		Failed,
		Succeeded,
		Succeeded_UserChanged
	}
}
