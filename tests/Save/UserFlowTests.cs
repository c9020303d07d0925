using Playful.SuperLucky.Records;
using Playful.SuperLucky.Storage;
using Playful.SuperLucky.UserManagement;
using Playful.SuperLucky.UserManagement.Simulated;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Save
{
    // What the game does when the primary user changes: UserStateManager drops the save and goes back to the title
    // screen when the user signs out, and GameConfiguration loads the user's save when they sign in again.
    [Collection("Game Save")]
    public class UserFlowTests
    {
        [Fact]
        public void SigningOutReturnsToTheTitleAndSigningInLoadsTheSave()
        {
            var records = Play.FreshSave();
            records.ProfileStats.TotalCoins.SetValue(30);
            records.Save();
            Play.Load(Play.Level, GameHook.LoadType.Start);

            var user = (SimulatedUser)new SimulatedUserManager().GetPrimaryUser();
            user.SetState(UserState.LoggedIn);
            user.SetState(UserState.LoggedOut);
            Assert.Equal(InitializationState.None, SuperLuckyRecordManager.GetState());
            GameBoot.RunUntil(() => SceneManager.GetActiveScene().name == "TitleScreen" && !Game.IsLoadingLevel, 1000);

            user.SetState(UserState.LoggedIn);
            GameBoot.RunUntil(() => SuperLuckyRecordManager.GetState() == InitializationState.Initialized, 100);
            Assert.Equal(30, records.ProfileStats.TotalCoins.GetIntValue());
        }
    }
}
