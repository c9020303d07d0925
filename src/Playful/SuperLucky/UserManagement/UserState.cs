/*
 * Login state of a user; None is zero and is separate from LoggedOut.
 */
namespace Playful.SuperLucky.UserManagement
{
	public enum UserState
	{
		None,
		LoggedOut,
		LoggedIn
	}
}
