/*
 * Drives one unlockable from locked to unlocked with clover pickup events. It checks where the
 * result shows up: UnlockTracker, the content manager's status, a stand's three visuals, a single
 * notice over the player and the saved profile in a new session. Stand builds the displayed
 * unlockable each time the PlayerScene is built, and Clover makes pickup events for chapter_a. The
 * test posts three distinct clovers and a repeat, then the fourth, reloads the level, leaves to
 * the hub to save, and finally starts a fresh save to show the progress was held in the profile.
 */
using System.Linq;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.UnlockTracking;
using Playful.Unity.Config;
using Tests.Player;
using UnityEngine;
using Xunit;
using Collectible = Playful.SuperLucky.StatTracking.CollectiblePickedUpStatEvent.CollectibleType;
using Unlock = Playful.SuperLucky.UnlockTracking.UnlockableContentManager.UnlockResultType;

namespace Tests.Save
{
    // The game's UnlockTracker (on the setup object) with the Unlockable under Resources/UnlockableData: it asks for
    // all four clovers of the first chapter, which the clover pickups count in the profile's disk stats.
    [Collection("Game Save")]
    public class UnlockTests
    {
        [Fact]
        public void TheLastCloverUnlocksTheUnlockableWhichIsAnnouncedOverThePlayerShownAsNewAndKeptInTheProfile()
        {
            Play.FreshSave();
            var unlockable = Resources.Load<Unlockable>("UnlockableData/Unlockable");
            UnlockableAttachment stand = null;
            using (var scene = new PlayerScene(s => stand = Stand(unlockable)))
            {
                var stats = TypeRegistry.Resolve<IStatTracker>();
                // Clovers 1 to 3 of the four required.
                for (int i = 1; i <= 3; i++) stats.ForcePostStatEvent(Clover(i));
                stats.ForcePostStatEvent(Clover(1)); // a clover picked up again counts once
                // Frames for the tracker to process the posted events.
                EngineLoop.RunFrames(2);
                Assert.False(UnlockTracker.Instance.IsItemUnlocked(unlockable));
                // Three distinct clovers plus a repeat still leave the requirement unmet.
                Assert.Equal(Unlock.GameProgressRequired, UnlockableContentManager.Instance.GetUnlockStatus(unlockable.UnlockRequirements).Result);
                Assert.True(stand.LockedVisuals.activeSelf);

                stats.ForcePostStatEvent(Clover(4));
                EngineLoop.RunFrames(1);
                Assert.True(UnlockTracker.Instance.IsItemUnlocked(unlockable));
                // Single demands exactly one notice carrying the unlock string.
                var notice = Object.FindObjectsOfType<UICoinCount>().Single(c => c.AssignedText == unlockable.UnlockString);
                // The notice sits about two units above the player, within 0.5.
                Assert.True(Vector3.Distance(scene.P.position + 2f * Vector3.up, notice.transform.position) < 0.5f, "over the player");

                // The reload rebuilds the scene, and the scene callback assigns a new stand, whose
                // visuals then come from the tracker's state.
                GameHook.Instance.LoadScene(PlayerScene.Level, GameHook.LoadType.Reload);
                GameBoot.RunUntil(() => Game.IsLoadingLevel, 500);
                scene.WaitForPlayer();
                Assert.True(stand.ReadyToUnlockVisuals.activeSelf, "unlocked, not opened yet");
                Assert.False(stand.LockedVisuals.activeSelf || stand.UnlockedVisuals.activeSelf);
                // Posting the fourth clover again must not produce a second notice.
                stats.ForcePostStatEvent(Clover(4));
                EngineLoop.RunFrames(1);
                Assert.DoesNotContain(Object.FindObjectsOfType<UICoinCount>(), c => c.AssignedText == unlockable.UnlockString); // announced once
                Play.LeaveToHub(); // leaving the level saves the profile
            }
            // A new session reads the profile that leaving the level saved.
            Play.NextSession();
            Assert.Equal(Unlock.Unlocked, UnlockableContentManager.Instance.GetUnlockStatus(unlockable.UnlockRequirements).Result);
            // A fresh save drops the unlock again.
            Play.FreshSave();
            Assert.Equal(Unlock.GameProgressRequired, UnlockableContentManager.Instance.GetUnlockStatus(unlockable.UnlockRequirements).Result);
        }

        /// <summary>
        /// The index tells the clovers of chapter_a apart; the same index posted twice counts once.
        /// </summary>
        static CollectiblePickedUpStatEvent Clover(int index)
        {
            return new CollectiblePickedUpStatEvent(Collectible.Shamrock, PlayerScene.Level, "chapter_a", index);
        }

        // An unlockable on display in the level, as a scene holds it.
        static UnlockableAttachment Stand(Unlockable unlockable)
        {
            var go = PlayerScene.Object("UnlockStand", new Vector3(3f, 0f, 0f));
            var stand = go.AddComponent<UnlockableAttachment>();
            stand.Unlockable = unlockable;
            stand.LockedVisuals = PlayerScene.Object("Locked", Vector3.zero, go.transform);
            stand.UnlockedVisuals = PlayerScene.Object("Unlocked", Vector3.zero, go.transform);
            stand.ReadyToUnlockVisuals = PlayerScene.Object("Ready", Vector3.zero, go.transform);
            // Activated last, once the unlockable and all three visuals are assigned.
            go.SetActive(true);
            return stand;
        }
    }
}
