using I2.Loc;
using InControl;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.UI;
using Playful.SuperLucky.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tests.UiMenus
{
    // Plays the engine's part for the menu and HUD tests: scene objects, frames and the player's keyboard.
    static class Ui
    {
        // An object as a loaded scene holds it: inactive until its components have their fields.
        public static GameObject Object(string name, Transform parent = null, params System.Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        public static T Set<T>(T target, string field, object value) { return Fields.Set(target, field, value); }

        // Frames until no load runs, the level is ready and the loading screen and the fade are gone.
        public static void Settle()
        {
            for (int i = 0; i < 2000; i++)
            {
                if (!GameHook.ReloadingLevel && !global::Game.IsLoadingLevel && GameConfiguration.Instance.IsSceneActiveAndReady
                    && !UiLoadingScreen.Instance.gameObject.activeSelf && !GlobalFadeController.IsPartiallyFadedOut) return;
                EngineLoop.RunFrames(1);
            }
            throw new System.TimeoutException(string.Format("{0} did not settle: loading {1}, ready {2}, loading screen {3}, faded {4}", SceneManager.GetActiveScene().name,
                global::Game.IsLoadingLevel, GameConfiguration.Instance.IsSceneActiveAndReady, UiLoadingScreen.Instance.gameObject.activeSelf, GlobalFadeController.IsPartiallyFadedOut));
        }

        // Loads a scene through GameHook, as the game's menus do, and waits until it is loaded and ready.
        public static void Load(string scene)
        {
            bool loaded = false;
            System.Action<Scene, LoadSceneMode> onLoaded = (s, mode) => loaded |= s.name == scene;
            SceneManager.sceneLoaded += onLoaded;
            GameHook.Instance.LoadScene(scene, GameHook.LoadType.Start);
            GameBoot.RunUntil(() => loaded, 2000);
            SceneManager.sceneLoaded -= onLoaded;
            Settle();
        }

        // Builds what a loaded scene holds (scenes are not written): a level, things that reset at its checkpoints;
        // a hub, its region's door manager.
        static void BuildScene(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "TitleScreen") return;
            if (!GameConfiguration.IsHubScene(scene.name))
            {
                Object("Crate", null, typeof(Playful.SuperLucky._Old.Checkpoint.Resettable)).SetActive(true);
                return;
            }
            var doors = Object("HubDoors", null, typeof(HubDoorsManager)).GetComponent<HubDoorsManager>();
            Set(doors, "_regionName", "chapter_a");
            Set(doors, "Doors", new GameObject[0]);
            doors.gameObject.SetActive(true);
        }

        // While a test runs, each scene the game loads gets its objects.
        public static void BuildScenes(bool on)
        {
            SceneManager.sceneLoaded -= BuildScene;
            if (on) SceneManager.sceneLoaded += BuildScene;
        }

        // Leaves the shared game as the boot left it: settled on the title screen.
        public static void BackToTitle()
        {
            Settle();
            if (SceneManager.GetActiveScene().name != "TitleScreen") Load("TitleScreen");
        }

        // A hint bar as the menus hold it: a hidden cell (label and key icon) that each hint copies.
        public static UIActionBar ActionBar(Transform parent)
        {
            var bar = Object("ActionBar", parent, typeof(RectTransform), typeof(UIActionBar)).GetComponent<UIActionBar>();
            var cell = Object("Cell", bar.transform, typeof(RectTransform), typeof(UIActionBarCell)).GetComponent<UIActionBarCell>();
            var icon = Object("Icon", cell.transform, typeof(RectTransform), typeof(RawImage));
            Object("Key", icon.transform, typeof(RectTransform), typeof(TextMeshProUGUI));
            var label = Object("Label", cell.transform, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Localize));
            Set(cell, "_actionText", label.GetComponent<Localize>());
            Set(cell, "_actionIcon", icon.GetComponent<RawImage>());
            return Set(bar, "_actionBarCell", cell);
        }

        // The menus' camera as the UI scene holds it, ten units in front of what it looks at.
        public static Camera UiCamera(Vector3 lookAt)
        {
            var camera = Object("UICamera", null, typeof(Camera), typeof(Playful.SuperLucky.Camera.UICamera));
            camera.transform.position = lookAt - new Vector3(0f, 0f, 10f);
            camera.SetActive(true);
            return camera.GetComponent<Camera>();
        }

        // A mouse click as the player makes it on a point that the camera sees: moved over it, then pressed as a key is.
        public static void Click(Camera camera, Vector3 point)
        {
            Pointer.MoveTo(camera.WorldToScreenPoint(point));
            Pointer.Press(Mouse.LeftButton);
            EngineLoop.RunFrames(2);
            Pointer.Release(Mouse.LeftButton);
            EngineLoop.RunFrames(15);
        }

        // A key press as the player makes it: down for a few frames, then up, and a pause before the next.
        public static void Press(Key key)
        {
            Keyboard.Press(key);
            EngineLoop.RunFrames(2);
            Keyboard.Release(key);
            EngineLoop.RunFrames(15);
        }
    }
}
