/*
 * User manager for Steam that keeps one SteamUser for its whole lifetime; login is silent only and
 * succeeds when SteamManager is initialized. Interactive login and sign-out do nothing, and device
 * queries report no device and success.
 */
using InControl;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.UserManagement.Steam
{
  public class SteamUserManager : IUserManager
  {
    private readonly SteamUser _primaryUser = new SteamUser();

    public SteamUserManager()
    {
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

    public IUser GetPrimaryUser()
    {
      return _primaryUser;
    }

    public bool TrySilentUserLogin()
    {
      // Each successful call sends the event again; without Steam initialized it returns false and
      // sends nothing.
      if (SteamManager.Initialized)
      {
        // Announced as the other user managers announce theirs, so the game loads the user's storage.
        ApplicationEvents.Node.SendEvent(new PrimaryUserStateChangedEvent(_primaryUser));
        return true;
      }

      return false;
    }

    public void RequestUserLogin()
    {
    }

    public void CheckIfUserActuallyChanged()
    {
    }

    public void ForceSignOutUser()
    {
    }
  }
}
