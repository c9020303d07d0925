/*
 * Sets up two DLC packs through SteamApps, asks for the signed-in user's packs again, and checks
 * what DownloadableContentStateManager and UnlockableContentManager report. Packs that are not
 * installed read as not licensed and keep their content locked, while content tied to no pack is
 * unlocked. Installing only the first pack licenses only Dlc1, so the test expects First to map to
 * Dlc1.
 */
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.UnlockTracking;
using Steamworks;
using UnityEngine;
using Xunit;
using Dlc = Playful.SuperLucky.DownloadableContent.DownloadableContentStateManager.DlcPackageId;
using Unlock = Playful.SuperLucky.UnlockTracking.UnlockableContentManager.UnlockResultType;

namespace Tests.Save
{
    // DLC ownership through the game's DownloadableContentStateManager and the Steam manager GameConfiguration registers.
    [Collection("Game Save")]
    public class DlcTests
    {
        static readonly AppId_t First = new AppId_t(849930), Second = new AppId_t(849931);

        public DlcTests()
        {
            GameBoot.Ensure();
            SteamApps.StandInSetDlc(First, "First pack", false); // the store lists the app's packs
            SteamApps.StandInSetDlc(Second, "Second pack", false);
            // Both packs start uninstalled for every test, and the new session makes the game ask
            // again instead of keeping what an earlier test left.
            Play.NextSession(); // the signed-in user's packs are asked for again
        }

        [Fact]
        public void PacksReadAsNotLicensedAndTheirContentStaysLocked()
        {
            var dlc = DownloadableContentStateManager.Instance;
            Assert.False(dlc.IsUserEntitledToDlc(Dlc.Dlc1));
            Assert.False(dlc.IsUserEntitledToDlc(Dlc.Dlc2));
            Assert.Equal(Unlock.DlcNotAvailable, UnlockableContentManager.Instance.GetUnlockStatus(Dlc.Dlc1).Result);
            Assert.Equal(Unlock.Unlocked, UnlockableContentManager.Instance.GetUnlockStatus(Dlc.None).Result);
        }

        [Fact]
        public void OnlyAPackTheTestOwnsIsLicensed()
        {
            try
            {
                SteamApps.StandInSetDlc(First, "First pack", true);
                EngineLoop.RunFrames(2); // Steam reports the install through its callbacks
                var dlc = DownloadableContentStateManager.Instance;
                Assert.True(dlc.IsUserEntitledToDlc(Dlc.Dlc1));
                Assert.False(dlc.IsUserEntitledToDlc(Dlc.Dlc2));
                Assert.Equal(Unlock.Unlocked, UnlockableContentManager.Instance.GetUnlockStatus(Dlc.Dlc1).Result);
            }
            finally
            {
                // The pack is uninstalled again even when an assert fails, because tests in the
                // same xunit collection share the game and its Steam state.
                SteamApps.StandInSetDlc(First, "First pack", false);
            }
        }
    }
}
