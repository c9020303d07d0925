using Playful.SuperLucky.Storage;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.Ui;
using Playful.Unity;
using Playful.Unity.Config;
using UnityEngine;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;

namespace Playful.SuperLucky.UserManagement
{
    public class UserControllerDisconnected
    {
    }

    /// <summary>
    /// Returns to the title screen and unloads the save when the primary user signs out or goes
    /// away.
    /// </summary>
    public class UserStateManager : MonoBehaviour
    {
        public static bool IsUserLoggedIn()
        {
            // Throws if no IUserManager is registered.
            var userManager = TypeRegistry.Resolve<IUserManager>();
            var user = userManager.GetPrimaryUser();

            return user != null && user.GetState() == UserState.LoggedIn;
        }

        void OnUserChanged(PrimaryUserStateChangedEvent e)
        {
            // React only when there is no signed-in primary user, and either the hub table is not shown or a level is loading.
            if ((e.User == null || e.User.GetState() != UserState.LoggedIn) && (UiHubTable.Instance == null || Game.IsLoadingLevel))
            {
                // Stop costumize and prepare to return when logged back in
                if (UIScreenCostume.Instance != null)
                {
                    UIScreenCostume.Instance.Hide(applyChanges: false, isForcedSceneChange: true);
                }

                // Unload the storage first so we won't receive a dummy user logout notification in case the user preferences fails
                var storageManager = TypeRegistry.Resolve<IStorageManager>();
                if (storageManager != null)
                {
                    storageManager.Unload();
                }

                // Clear the cached checkpoint info
                CheckpointManager.Clear();

                // Records are unloaded after storage so nothing writes the old user's data to the
                // new storage.
                SuperLuckyRecordManager.Instance.Unload();
                GameHook.Instance.CancelLevelLoad();

                IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
                statTracker.OnAllLivesLost();

                // A load in progress is told of the change; otherwise the title scene is loaded.
                if (Game.IsLoadingLevel)
                    Game.UserChangedDuringLoading();
                else
                    StartCoroutine(Game.LoadLevelAsync(TitleScreen.SceneName));
            }
        }

        void Awake()
        {
            ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>(OnUserChanged);
        }

        void OnDestroy()
        {
            ApplicationEvents.RemoveEventHandler<PrimaryUserStateChangedEvent>(OnUserChanged);
        }
    }
}
