/*
 * Checks three user managers and the PrimaryUserStateChangedEvent they raise. The constructor
 * resets the engine loop and registers a handler that records each announced user in _announced,
 * so the tests can count announcements. The Steam manager signs in silently as the Steam account
 * with the machine's user name. The placeholder manager has no user until a login request, and a
 * simulated user announces only changes of state, and only as the manager's primary user.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.UserManagement;
using Playful.SuperLucky.UserManagement.Placeholder;
using Playful.SuperLucky.UserManagement.Simulated;
using Playful.SuperLucky.UserManagement.Steam;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    // Sign-in through the platform user managers and the primary-user events they send.
    public class UsersTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test counts only its own
        /// announcements.
        /// </summary>
        readonly List<IUser> _announced = new List<IUser>();

        public UsersTests()
        {
            EngineLoop.Reset();
            ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>(e => _announced.Add(e.User));
        }

        [Fact]
        public void SteamUserIsSignedInSilentlyAsTheSteamAccount()
        {
            IUserManager users = new SteamUserManager();
            // A silent login succeeds without any request.
            Assert.True(users.TrySilentUserLogin());
            IUser user = users.GetPrimaryUser();
            Assert.Equal(UserState.LoggedIn, user.GetState());
            Assert.Equal(System.Environment.UserName, user.GetDisplayName());
            Assert.Equal(Steamworks.SteamUser.GetSteamID().ToString(), user.GetId());
            Assert.Equal(DetermineCurrentDeviceResult.Succeeded, users.DetermineCurrentDevice());
        }

        [Fact]
        public void PlaceholderUserExistsOnlyAfterALoginRequest()
        {
            IUserManager users = new PlaceholderUserManager();
            // The placeholder manager has no silent login and no user before a request.
            Assert.False(users.TrySilentUserLogin());
            Assert.Null(users.GetPrimaryUser());

            users.RequestUserLogin();
            // The login request announces exactly one user, the one the manager then returns.
            IUser user = Assert.Single(_announced);
            Assert.Same(user, users.GetPrimaryUser());
            Assert.Equal(UserState.LoggedIn, user.GetState());
            Assert.Equal("profile_1", user.GetDisplayName());
        }

        [Fact]
        public void SimulatedPrimaryUserAnnouncesEachChangeOfItsState()
        {
            var users = new SimulatedUserManager();
            var user = (SimulatedUser)users.GetPrimaryUser();
            Assert.Equal(UserState.LoggedOut, user.GetState());
            Assert.Equal("profile_1", user.GetDisplayName());

            user.SetState(UserState.LoggedIn);
            // Setting the same state again announces nothing, so three calls give two events:
            // LoggedIn and LoggedOut.
            user.SetState(UserState.LoggedIn);
            user.SetState(UserState.LoggedOut);
            Assert.Equal(2, _announced.Count);
            Assert.All(_announced, u => Assert.Same(user, u));

            // A user that is not the manager's primary user changes state without any
            // announcement.
            new SimulatedUser(users, "Other", "other", UserState.LoggedIn).SetState(UserState.LoggedOut);
            Assert.Equal(2, _announced.Count);
        }
    }
}
