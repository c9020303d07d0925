using System.Reflection;
using Playful.SuperLucky._Old.Checkpoint;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.UserManagement;
using Playful.Unity.Config;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.Save
{
    // Plays the player and the scene around the booted game: its own ways to wipe the save, sign in again and load a
    // level, and scene objects with the fields a scene would set.
    static class Play
    {
        public const string Hub = GameConfiguration.DefaultHubScene, Level = GameConfiguration.StartingLevelScene;

        // The hub table's "delete save": the game deletes the file and loads an empty profile.
        public static SuperLuckyRecordManager FreshSave()
        {
            GameBoot.Ensure();
            ApplicationEvents.Node.SendEvent(new UiHubTable.SaveDeleted());
            return Loaded();
        }

        // The next session: Steam announces its signed-in user and the game reads the save file again.
        public static SuperLuckyRecordManager NextSession()
        {
            TypeRegistry.Resolve<IUserManager>().TrySilentUserLogin();
            return Loaded();
        }

        static SuperLuckyRecordManager Loaded()
        {
            GameBoot.RunUntil(() => !GameConfiguration.Instance.IsLoadStorageInProgress(), 100);
            return SuperLuckyRecordManager.Instance;
        }

        // Loads a scene the game's way; its objects (a resettable barrel, as levels hold, and what build adds) come
        // into being as it loads.
        public static void Load(string scene, GameHook.LoadType type, System.Action build = null)
        {
            bool loaded = false;
            System.Action<Scene, LoadSceneMode> onLoaded = null;
            onLoaded = (s, m) =>
            {
                if (s.name != scene) return;
                SceneManager.sceneLoaded -= onLoaded;
                loaded = true;
                Add<Resettable>("Barrel");
                build?.Invoke();
            };
            SceneManager.sceneLoaded += onLoaded;
            GameHook.Instance.LoadScene(scene, type);
            GameBoot.RunUntil(() => loaded && !GameHook.ReloadingLevel && !Game.IsLoadingLevel && GameConfiguration.Instance.IsSceneActiveAndReady, 3000);
        }

        // Leaves the level for the hub, which saves the level's progress; the hub scene holds its door manager.
        public static void LeaveToHub(System.Action build = null)
        {
            Load(Hub, GameHook.LoadType.HubTransition, () =>
            {
                Set(Add<HubDoorsManager>("HubDoors"), "Doors", new GameObject[0]);
                build?.Invoke();
            });
        }

        public static T Add<T>(string name, Vector3 position = default(Vector3)) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go.AddComponent<T>();
        }

        public static T Set<T>(T target, string field, object value) { return Fields.Set(target, field, value); }
    }
}
