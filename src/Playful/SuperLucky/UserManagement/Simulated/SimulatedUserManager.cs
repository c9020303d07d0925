/*
 * User manager that switches the primary user through a pending "Set New User" request offering
 * the ids user_a and user_b. The constructor starts with a logged-out primary user and opens that
 * request; each answer may replace the primary user and always opens a fresh request. State
 * changes of the primary user are announced on the application event node, while those of a
 * replaced user are not. Silent login always fails, and device queries report no device and
 * success.
 */
using InControl;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.UserManagement.Simulated
{
    public class SimulatedUserManager : IUserManager
    {
        private SimulatedUser _primaryUser;
        private SimulatedRequests.PendingRequest _activeRequest;

        public SimulatedUserManager(string userName = "Profile 1", string userId = "profile_1")
        {
            this._primaryUser = new SimulatedUser(this, userName, userId, UserState.LoggedOut);
            this.CreateUserRequest();
        }

        public IUser GetPrimaryUser()
        {
            return this._primaryUser;
        }

        private void CreateUserRequest()
        {
            if (_activeRequest != null)
                _activeRequest.Cancel();

            // Any previous request is cancelled first, so at most one user request is pending.
            this._activeRequest = "Set New User".CreateRequest<string>(SetNewUser, "user_a", "user_b");
        }

        public void RequestUserLogin()
        {
            // Rebuilds the request only when there is no primary user.
            if (this._primaryUser == null)
            {
                this.CreateUserRequest();
            }
        }

        public bool TrySilentUserLogin()
        {
            return false;
        }

        private void SetNewUser(string userID)
        {
            //Try switching users
            if (_primaryUser != null && _primaryUser.GetId() != userID)
            {
                // Example: with user_a primary and user_b answered, user_a moves to None while
                // still primary, so its change is announced first; then user_b is created logged
                // in and announced as the new primary. Answering user_a only renews the request.
                this._primaryUser.SetState(UserState.None);

                SimulatedUser newPrimary = new SimulatedUser(this, userID, userID, UserState.LoggedIn);
                this._primaryUser = newPrimary;
                ApplicationEvents.Node.SendEvent(new PrimaryUserStateChangedEvent(newPrimary));
            }

            //Create New Request if nothing was successful
            this.CreateUserRequest();
        }

        public void NotifyUserStateChanged(SimulatedUser user)
        {
            // The reference check drops notifications from users that are no longer primary.
            if (user == this._primaryUser)
            {
                //Notify primary User
                ApplicationEvents.Node.SendEvent(new PrimaryUserStateChangedEvent(user));
            }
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
