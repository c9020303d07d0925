/*
 * Minimal user contract that exposes a display name, an id and a login state.
 */
namespace Playful.SuperLucky.UserManagement
{
	public interface IUser
	{
		string GetDisplayName();

		string GetId();

		UserState GetState();
	}
}
