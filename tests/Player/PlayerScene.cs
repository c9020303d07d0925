using System;
using System.Collections.Generic;
using System.Reflection;
using InControl;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using Playful.SuperLucky.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.Player
{
    /// <summary>
    /// Plays a level scene holding the player: each time the game loads the level, the scene's objects are built
    /// (level settings, camera rig, a floor, the player with its motors and the test's extra objects), as the
    /// scene file would hold them. The game is driven by a pad attached as a device. Dispose goes back to the title.
    /// </summary>
    sealed class PlayerScene : IDisposable
    {
        public const string Level = "SC_GatheringGolems_01";
        public readonly InputDevice Pad = new InputDevice("Pad");
        public PlayerController Player { get; private set; }
        public int Builds { get; private set; }
        public GameObject Floor { get; private set; }
        readonly Action<PlayerScene> _extra;

        public PlayerScene(Action<PlayerScene> extra = null)
        {
            GameBoot.Ensure();
            _extra = extra;
            InputManager.AttachDevice(Pad);
            SceneManager.sceneLoaded += Build;
            GameHook.Instance.LoadScene(Level);
            WaitForPlayer();
        }

        public Transform P { get { return Player.transform; } }

        /// <summary>Frames until the (re)spawned player stands with its input free.</summary>
        public void WaitForPlayer()
        {
            GameBoot.RunUntil(() => Player != null && Player.MoveState == PlayerMoveState.Grounded && !Player.HasInputLock && !GameHook.ReloadingLevel, 2000);
        }

        public static T Set<T>(T target, string field, object value) { return Fields.Set(target, field, value); }

        public static GameObject Object(string name, Vector3 position, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = position;
            return go;
        }

        static LandingTargetSensor Sensor(GameObject player)
        {
            var sensor = new GameObject("Sensor");
            sensor.transform.SetParent(player.transform, false);
            return sensor.AddComponent<LandingTargetSensor>();
        }

        void Build(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != Level) return;
            Builds++;
            Object("LevelSettings", Vector3.zero).AddComponent<LevelSettings>().gameObject.SetActive(true);

            // The costume screen (the camera's tracking target looks whether it is up) and the level's camera rig.
            Set(Object("UIScreenCostume", Vector3.zero).AddComponent<UIScreenCostume>(), "_costumeUnlock", new GameObject("Unlock").AddComponent<Animator>()).gameObject.SetActive(true);
            var rig = CameraRig.Build(n => Object(n, Vector3.zero));
            rig.AddHudCamera(typeof(Camera), typeof(CameraFadeController)); // its fade closes the death screen's circle
            rig.Rig.SetActive(true);
            new GameObject("Lod").AddComponent<GlobalLod>();

            Floor = new GameObject("Floor");
            Floor.AddComponent<BoxCollider>().size = new Vector3(1000f, 1000f, 1000f);
            Floor.transform.position = new Vector3(0f, -500f, 0f);

            var go = Object("Player", Vector3.zero);
            var player = LevelPlayer.Build(go);
            var health = go.AddComponent<CharacterHealth>();
            health.MaxHealth = health.CurrentHealth = 3;
            player.Collider.center = new Vector3(0f, 1f, 0f);
            player.BodyCollider.center = player.Collider.center;
            player.TailSwipeEnabled = true;
            player.DoubleJumpEnabled = true;
            Set(go.GetComponent<PlayerDefaultMotor>(), "_defaultTargetingSensor", Sensor(go));
            var dive = go.AddComponent<PlayerDiveMotor>();
            Set(dive, "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Diving });
            Set(dive, "_inputVolatilityIntoSpeedReduction", LevelPlayer.Curve());
            Set(dive, "_diveTargetingSensor", Sensor(go));
            Set(go.AddComponent<PlayerPoleClimbingMotor>(), "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Climbing });
            Set(go.AddComponent<PlayerGlideMotor>(), "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Gliding });
            Set(go.AddComponent<PlayerPerchingMotor>(), "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Perching });
            player.ClimbAnchor = Object("ClimbAnchor", new Vector3(0f, 1.5f, 0f), go.transform).transform;
            Player = player;
            _extra?.Invoke(this);
            go.SetActive(true);
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= Build;
            InputManager.DetachDevice(Pad);
            GameHook.Instance.LoadScene("TitleScreen");
            GameBoot.RunUntil(() => SceneManager.GetActiveScene().name == "TitleScreen" && !GameHook.ReloadingLevel && !Game.IsLoadingLevel, 2000);
            CheckpointManager.Clear(); // the next visit starts fresh: no checkpoint, no kept health
        }
    }
}
