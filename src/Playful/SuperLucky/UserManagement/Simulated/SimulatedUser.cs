/*
 * User whose login state flips through pending requests from SimulatedRequests. While logged in it
 * holds a request built with LoggedOut, and while logged out one built with LoggedIn, both with
 * SetState as the callback, so each state change sets up the way back. Moving to None drops the
 * request, and every real change is reported to the manager, which passes it on only for the
 * primary user.
 */
using Playful.SuperLucky.Global;

namespace Playful.SuperLucky.UserManagement.Simulated
{
    public class SimulatedUser : IUser
    {
        private string _name;
        private string _id;
        private UserState _state;
        private SimulatedRequests.PendingRequest _activeRequest;
        private SimulatedUserManager _manager;

        public SimulatedUser(SimulatedUserManager manager, string name, string id, UserState state)
        {
            _manager = manager;

            _name = id;
            _id = id;
            _state = state;

            // The starting state chooses the first request; the constructor does not notify the
            // manager.
            if (_state == UserState.LoggedIn)
            {
                this.CreateLogoutRequest();
            }
            else
            {
                this.CreateLoginRequest();
            }
        }

        public string GetDisplayName()
        {
            return _name;
        }

        public string GetId()
        {
            return _id;
        }

        /// <summary>
        /// Does nothing when no request is active.
        /// </summary>
        public void CancelRequest()
        {
            if (this._activeRequest != null)
            {
                this._activeRequest.Cancel();
                this._activeRequest = null;
            }
        }

        public UserState GetState()
        {
            return this._state;
        }

        public void SetState(UserState state)
        {
            // Setting the current state again is ignored, so no request is rebuilt and no
            // notification is sent.
            if (this._state != state)
            {
                this._state = state;
                if (this._state == UserState.LoggedIn)
                {
                    this.CreateLogoutRequest();
                }
                else if (this._state == UserState.LoggedOut)
                {
                    this.CreateLoginRequest();
                }
                else if (this._state == UserState.None)
                { 
                    this.CancelRequest();
                }

                // Sent after the request has been swapped, for any of the three states.
                this._manager.NotifyUserStateChanged(this);
            }
        }

        private void CreateLogoutRequest()
        {
            // The old request is cancelled first, so a user never holds two live requests.
            CancelRequest();
            this._activeRequest = string.Format("{0} login state", _name).CreateRequest<UserState>(SetState, UserState.LoggedOut);
        }

        private void CreateLoginRequest()
        {
            this.CancelRequest();
            this._activeRequest = string.Format("{0} login state", _name).CreateRequest<UserState>(SetState, UserState.LoggedIn);
        }
    }
}
