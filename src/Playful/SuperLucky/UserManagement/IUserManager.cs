/*
 * User and device contract: it finds the current InControl input device and the primary user, and
 * it handles silent or requested login, user change checks and forced sign-out.
 */
using InControl;

namespace Playful.SuperLucky.UserManagement
{
	public interface IUserManager
	{
		InputDevice GetCurrentDevice();

		bool IsBoundDeviceRequired();

		DetermineCurrentDeviceResult DetermineCurrentDevice();

		IUser GetPrimaryUser();

		bool TrySilentUserLogin();

		void RequestUserLogin();

		void CheckIfUserActuallyChanged();

		void ForceSignOutUser();
	}
}
