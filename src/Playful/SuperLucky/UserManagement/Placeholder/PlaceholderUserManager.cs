/*
 * User manager without device handling: it has no primary user until RequestUserLogin creates a
 * logged-in one and announces it on the application event node. Silent login always fails, and
 * device queries report no device and success.
 */
using InControl;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.UserManagement.Placeholder
{
    public class PlaceholderUserManager : IUserManager
    {
        private PlaceholderUser _primaryUser;

        public PlaceholderUserManager(string userName = "Profile 1", string userId = "profile_1", UserState state = UserState.LoggedIn)
        {

        }

        /// <summary>
        /// Returns null until RequestUserLogin has run.
        /// </summary>
        public IUser GetPrimaryUser()
        {
            return this._primaryUser;
        }

        public bool TrySilentUserLogin()
        {
            return false;
        }

        public void RequestUserLogin()
        {
            // Each call builds a fresh user and sends a new PrimaryUserStateChangedEvent, so
            // repeated calls announce again.
            this._primaryUser = new PlaceholderUser("Profile 1", "profile_1", UserState.LoggedIn);
            this._primaryUser.SetState(UserState.LoggedIn);

            //Notify Primary User Creation
            ApplicationEvents.Node.SendEvent(new PrimaryUserStateChangedEvent(this._primaryUser));
        }

        public InputDevice GetCurrentDevice()
        {
            return null;
        }

        public bool IsBoundDeviceRequired()
        {
            return false;
        }

        public DetermineCurrentDeviceResult DetermineCurrentDevice()
        {
            return DetermineCurrentDeviceResult.Succeeded;
        }

        public void CheckIfUserActuallyChanged()
        {
        }

        public void ForceSignOutUser()
        {
        }
    }
}
