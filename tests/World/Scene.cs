using System.Collections.Generic;
using System.Reflection;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.World
{
    // Plays the scene's part: objects with the serialized fields a scene or asset would hold.
    static class Scene
    {
        public const string Level = "SC_GatheringGolems_01";
        public const string Hub = "Chapter01_Hub_Skyworld";

        // The player enters a scene through the game's own load; the scene's objects are built as it loads (its level
        // settings; a level holds things that reset at checkpoints, a hub its region's door manager).
        public static void Enter(string name, GameHook.LoadType type = GameHook.LoadType.Start, System.Action alsoInScene = null)
        {
            bool loaded = false;
            System.Action<UnityEngine.SceneManagement.Scene, LoadSceneMode> build = (scene, mode) =>
            {
                if (scene.name != name) return;
                loaded = true;
                Activate(Object("LevelSettings").AddComponent<Playful.SuperLucky.Config.LevelSettings>().gameObject);
                if (name.Contains("_Hub_"))
                {
                    var doors = Object("HubDoors").AddComponent<Playful.SuperLucky.Ui.HubDoorsManager>();
                    Set(doors, "_regionName", "chapter_a");
                    Set(doors, "Doors", new GameObject[0]);
                    doors.gameObject.SetActive(true);
                }
                else
                {
                    Object("Crate").AddComponent<Playful.SuperLucky._Old.Checkpoint.Resettable>().gameObject.SetActive(true);
                }
                alsoInScene?.Invoke();
            };
            SceneManager.sceneLoaded += build;
            if (type != GameHook.LoadType.HubTransition) GameHook.Instance.LoadScene(name, type);
            GameBoot.RunUntil(() => loaded && SceneManager.GetActiveScene().name == name && !GameHook.ReloadingLevel && !Game.IsLoadingLevel
                && GameConfiguration.Instance.IsSceneActiveAndReady && !GlobalFadeController.IsPartiallyFadedOut, 2000);
            SceneManager.sceneLoaded -= build;
        }

        // A trinket as the level holds it, with its reward asset; active unless under an inactive parent.
        public static Trinket Trinket(string name, TrinketType type, int value, RecordPermanence permanence = RecordPermanence.Level, Transform parent = null, Vector3 position = default(Vector3))
        {
            var go = Object(name, parent, position);
            var reward = ScriptableObject.CreateInstance<TrinketRewardData>();
            reward.Init(type, value);
            go.AddComponent<Playful.Unity.Events.LocalEvents>(); // its own events, as a pickup prefab holds them
            var trinket = go.AddComponent<Trinket>();
            trinket.SetRewardData(reward);
            Set(trinket, "_destroyOnTrigger", true);
            Set(trinket, "_initialPermanence", permanence);
            go.SetActive(true);
            return trinket;
        }

        // The player's tail swipe reaching a trinket.
        public static void Swipe(Component trinket)
        {
            trinket.SendEvent(new SwipeInteractionEvent(trinket, null, 1, 0, Vector3.forward, 1f, 1f, null, null, false));
        }

        // The player as a level holds it: body, controller with its default motor, tail swipe and visual rig.
        public static PlayerController Player(Vector3 position = default(Vector3))
        {
            var go = Object("Player", null, position);
            var player = LevelPlayer.Build(go);
            player.TailSwipeEnabled = true;
            Activate(go);
            return player;
        }

        // Activates an object built with Object, its unset serialized strings, arrays and lists first given what a
        // scene holds in place of null.
        public static GameObject Activate(GameObject go)
        {
            Fields.FillNulls(go);
            go.SetActive(true);
            return go;
        }

        public static T Set<T>(T target, string field, object value) { return Fields.Set(target, field, value); }

        public static object Get(object target, string field) { return Fields.Get(target, field); }

        // An inactive object, so that components get their fields before Awake and OnEnable, as in a loaded scene.
        public static GameObject Object(string name, Transform parent = null, Vector3 position = default(Vector3))
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = position;
            return go;
        }
    }
}
