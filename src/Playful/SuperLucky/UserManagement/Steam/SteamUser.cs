/*
 * Reports the local Steam user through Steamworks while SteamManager is initialized, and a fixed
 * fallback text with LoggedOut otherwise.
 */
using Steamworks;

namespace Playful.SuperLucky.UserManagement.Steam
{
  class SteamUser : IUser
  {
    public SteamUser()
    {
    }

    public string GetDisplayName()
    {
      if (SteamManager.Initialized)
      {
        return SteamFriends.GetPersonaName();
      }
      return "Not logged in";
    }

    public string GetId()
    {
      if (SteamManager.Initialized)
      {
        // The id is the Steam ID converted to text.
        return Steamworks.SteamUser.GetSteamID().ToString();
      }
      return "Not logged in";
    }

    public UserState GetState()
    {
      return SteamManager.Initialized ? UserState.LoggedIn : UserState.LoggedOut;
    }
  }
}
