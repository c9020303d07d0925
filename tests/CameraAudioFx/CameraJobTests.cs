using System;
using System.Collections.Generic;
using Cinemachine;
using InControl;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using Xunit;

namespace Tests.CameraAudioFx
{
    [Collection("Game CameraAudioFx")]
    public class CameraJobTests : IDisposable
    {
        const string LevelName = "SC_GatheringGolems_01";

        CameraManager _manager;
        Camera _camera;
        GameObject _listener;
        CinemachineFreeLook _freeLook;
        CameraTrackingTargetPositioner _target;
        NoiseSettings _defaultShake;
        CharacterController _player;
        readonly List<GameObject> _built = new List<GameObject>();

        public CameraJobTests()
        {
            GameBoot.Ensure();
        }

        GameObject Add(string name, Transform parent = null)
        {
            var go = Scene.Object(name, parent);
            if (parent == null) _built.Add(go);
            return go;
        }

        // The level scene's camera rig (flat-screen camera with the brain, listener, motor template, free look
        // with its hint controller, tracking target), the level's settings and the player, as the scene holds them.
        void BuildLevel()
        {
            var settings = Add("LevelSettings").AddComponent<LevelSettings>();
            settings.UseCinemachineCamera = true;
            settings.ListenerFollowDistancePercentage = 50f;
            settings.MinListenerFollowDistance = 3f;
            var costume = Add("UIScreenCostume");
            Scene.Set(costume.AddComponent<UIScreenCostume>(), "_costumeUnlock", new GameObject("Unlock").AddComponent<Animator>());
            Add("GlobalLod").AddComponent<GlobalLod>();

            var rig = CameraRig.Build(n => Add(n));
            _manager = rig.Manager;
            _camera = rig.Camera;
            _listener = rig.Listener;
            _freeLook = rig.FreeLook;
            _target = rig.Target;
            rig.ResetHint.YSplineValue = 0.5f;
            _defaultShake = ScriptableObject.CreateInstance<NoiseSettings>();
            _defaultShake.PositionNoise = new[] { new NoiseSettings.NoiseParams { Frequency = 3f, Amplitude = 0.5f } };
            Scene.Set(_manager, "_defaultShake", _defaultShake);
            Scene.Set(_manager, "_defaultShakeDuration", 0.5f);

            var floor = Add("Floor");
            floor.AddComponent<BoxCollider>().size = new Vector3(100f, 100f, 100f);
            floor.transform.position = new Vector3(0f, -50f, 0f);
            var player = Add("Player");
            _player = LevelPlayer.Build(player).Collider;
            _player.center = new Vector3(0f, 1f, 0f);
            player.transform.position = new Vector3(0f, 0.01f, 0f);

            foreach (var go in _built) go.SetActive(true);
        }

        // The game loads the level; the scene's objects are there when it reports the load.
        void LoadLevel(Action alsoInScene = null)
        {
            Scene.LoadLevel(LevelName, () =>
            {
                BuildLevel();
                alsoInScene?.Invoke();
            });
            EngineLoop.RunFrames(10);
            // The player stands where the test puts it (its own motion, which would turn the free look behind it, is switched
            // off); a test that walks it switches it back on.
            PlayerController.Instance.enabled = false;
        }

        public void Dispose()
        {
            foreach (var go in _built) if (go != null) UnityEngine.Object.Destroy(go);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void TheCameraManagerSetsUpTheFlatScreenMotorAndTheCameraAndListenerFollowThePlayer()
        {
            LoadLevel();
            Assert.True(_manager.IsCinemachineActive);
            var motor = Assert.IsType<FramingCamera>(CameraMotor.Instance);
            Assert.Same(_manager.gameObject, motor.gameObject);
            Assert.Same(_camera, motor.MyCamera);
            Assert.Same(_listener, motor.MyListener);
            Assert.Null(_listener.transform.parent);
            Assert.NotNull(_listener.GetComponent<AkGameObj>());
            Assert.True(_manager.VRCamera == null);
            Assert.Same(_freeLook, _manager.CinemachineBrain.ActiveVirtualCamera);
            // The free look orbits the tracking target: behind it and above it, facing along +z, once it has eased up to
            // the target at the standing player's head height.
            EngineLoop.RunFrames(30);
            Vector3 offset = _camera.transform.position - _target.transform.position;
            Assert.Equal(0f, offset.x, 3);
            Assert.True(offset.y > 0f && offset.z < 0f);

            Walk(new Vector3(10f, 0f, 0f));
            EngineLoop.RunFrames(2);
            Assert.Equal(10f, _target.transform.position.x, 3);
            EngineLoop.RunFrames(400);
            Assert.Equal(10f, _camera.transform.position.x, 1);

            // The listener stands toward the camera from the player (at the target's height): the level's 50 percent of
            // the way, but never nearer than its 3 units.
            Vector3 cameraBefore = _camera.transform.position;
            Vector3 lookAt = _player.transform.position;
            lookAt.y = _target.transform.position.y;
            Quaternion rotationBefore = _camera.transform.rotation;
            EngineLoop.RunFrames(1);
            Vector3 expected = lookAt + (cameraBefore - lookAt).normalized * Mathf.Max(3f, 0.5f * Vector3.Distance(cameraBefore, lookAt));
            Assert.True(Vector3.Distance(expected, _listener.transform.position) < 0.01f);
            Assert.True(Quaternion.Angle(rotationBefore, _listener.transform.rotation) < 0.01f);
        }

        // The player is put elsewhere by the game's own teleport (the camera left to follow); a standing move of its
        // character controller reports the trigger volumes it now overlaps.
        void Walk(Vector3 delta)
        {
            PlayerController.Instance.Warp(_player.transform.position + delta, warpCamera: false);
            _player.Move(Vector3.zero);
        }

        CinemachineCameraZone Zone(string name, Vector3 position, CinemachineVirtualCamera vcam, CameraHint hint, int effects)
        {
            var go = Add(name);
            go.transform.position = position;
            CinemachineCameraZoneTriggerVolume Volume(string n, float size)
            {
                var v = new GameObject(n);
                v.transform.SetParent(go.transform, false);
                var box = v.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(size, 10f, size);
                return Scene.Set(v.AddComponent<CinemachineCameraZoneTriggerVolume>(), "_trigger", box);
            }
            var zone = go.AddComponent<CinemachineCameraZone>();
            Scene.Set(zone, "_virtualCamera", vcam);
            Scene.Set(zone, "_zoneActivePriority", 100);
            Scene.Set(zone, "_cameraHint", hint);
            Scene.Set(zone, "_zoneEffects", effects);
            Scene.Set(zone, "_innerVolume", Volume("Inner", 4f));
            Scene.Set(zone, "_outerVolume", Volume("Outer", 8f));
            return zone;
        }

        // The ninja cat's treasure cutscene as a level holds it: the cat prefab, where the cat and the player stand, the
        // cutscene camera and the trigger; it parks itself once it has spawned its cat.
        NinjaCatTreasureSequence Treasure()
        {
            var spot = Add("NinjaCatTreasure");
            spot.transform.position = new Vector3(0f, 0f, 30f);
            GameObject Child(string n, float x) { var c = new GameObject(n); c.transform.SetParent(spot.transform, false); c.transform.localPosition = new Vector3(x, 0f, 0f); return c; }
            var cat = new GameObject("NinjaCatPrefab");
            cat.transform.position = new Vector3(0f, -1000f, 0f);
            _built.Add(cat);
            cat.AddComponent<Animator>();
            cat.AddComponent<AnimationEffects>();
            var go = Child("Sequence", 0f);
            var sequence = go.AddComponent<NinjaCatTreasureSequence>();
            Scene.Set(sequence, "_ninjaCatPrefab", cat);
            Scene.Set(sequence, "_ninjaCatVisual", Child("NinjaCatVisual", 2f));
            Scene.Set(sequence, "_ninjaCatCam", Child("NinjaCatCam", 0f).AddComponent<Camera>());
            Scene.Set(sequence, "_luckyVisual", Child("LuckyVisual", -2f));
            Scene.Set(sequence, "_luckyVisualMeshParent", Child("LuckyMesh", -2f));
            Scene.Set(sequence, "_interactTrigger", go.AddComponent<BoxCollider>());
            Scene.Set(sequence, "_catTotalAnimTime", 0.5f);
            Scene.Set(sequence, "_chestViewTimeAfterOpen", 0.5f);
            spot.SetActive(true);
            return sequence;
        }

        [Fact]
        public void CameraZonesRaiseTheirVirtualCameraOrSendTheirHintWhileThePlayerIsInside()
        {
            NinjaCatTreasureSequence treasure = null;
            CinemachineVirtualCamera overlook = null;
            CinemachineVirtualCamera ledge = null;
            var hint = ScriptableObject.CreateInstance<CameraHint>();
            hint.name = "HighPitch";
            hint.YSplineValue = 0.9f;
            hint.YDirection = CameraHint.HintYDirection.Either;
            hint.YSplineTransitionDuration = 0f;
            hint.FirstValidCheckDelay = 0f;
            hint.HintSurvivesLosingPriority = true;
            LoadLevel(() =>
            {
                overlook = new GameObject("Overlook").AddComponent<CinemachineVirtualCamera>();
                overlook.Priority = 5;
                var zone = Zone("OverlookZone", new Vector3(0f, 0f, 20f), overlook, null, CinemachineCameraZone.ZoneEffectsVirtualCameraPriority);
                overlook.transform.SetParent(zone.transform, false);
                overlook.transform.localPosition = new Vector3(0f, 10f, -10f);
                Zone("PitchZone", new Vector3(-20f, 0f, 0f), null, hint, CinemachineCameraZone.ZoneEffectsCameraHint).gameObject.SetActive(true);
                zone.gameObject.SetActive(true);
                // A zone that switches its (live) camera off while the player is deep inside it.
                ledge = new GameObject("Ledge").AddComponent<CinemachineVirtualCamera>();
                ledge.Priority = 0;
                var ledgeZone = Zone("LedgeZone", new Vector3(-10f, 0f, -6f), ledge, null, CinemachineCameraZone.ZoneEffectsModifyEnabledState);
                Scene.Set(ledgeZone, "_enableType", CinemachineCameraZone.EnableType.Disable);
                ledge.transform.SetParent(ledgeZone.transform, false);
                ledgeZone.gameObject.SetActive(true);
                treasure = Treasure();
            });
            // The zone binds its camera to the tracking target once the camera manager exists.
            Assert.Same(_target.transform, overlook.Follow);
            Assert.Same(_freeLook, _manager.CinemachineBrain.ActiveVirtualCamera);

            // Only the player's layers count: an enemy on its own layer moving into the zone leaves the camera as it is.
            var enemy = Add("Enemy");
            enemy.layer = LayerMask.NameToLayer("Enemy");
            enemy.transform.position = new Vector3(1.5f, 0.01f, 0f);
            var body = enemy.AddComponent<CharacterController>();
            body.center = new Vector3(0f, 1f, 0f);
            enemy.SetActive(true);
            body.Move(new Vector3(0f, 0f, 20f));
            EngineLoop.RunFrames(2);
            Assert.Equal(5, overlook.Priority);

            // The player walks into the zone ahead of it on its own, a pad's stick held forward.
            var pad = new InputDevice("Pad");
            InputManager.AttachDevice(pad);
            PlayerController.Instance.enabled = true;
            pad.GetControl(InputControlType.LeftStickUp).SetValue(1f);
            GameBoot.RunUntil(() => overlook.Priority == 100, 300);
            pad.GetControl(InputControlType.LeftStickUp).SetValue(0f);
            InputManager.DetachDevice(pad);
            PlayerController.Instance.enabled = false;
            Assert.InRange(_player.transform.position.z, 15f, 20f);
            EngineLoop.RunFrames(2);
            Assert.Equal(100, overlook.Priority);
            Assert.Same(overlook, _manager.CinemachineBrain.ActiveVirtualCamera);
            GameBoot.RunUntil(() => !_manager.CinemachineBrain.IsBlending, 500);
            Assert.True(Vector3.Distance(overlook.transform.position, _camera.transform.position) < 0.001f);

            // Leaving the outer volume gives the free look back; the hint zone then pitches it.
            Walk(new Vector3(-20f - _player.transform.position.x, 0f, -_player.transform.position.z));
            EngineLoop.RunFrames(2);
            Assert.Equal(5, overlook.Priority);
            Assert.Same(_freeLook, _manager.CinemachineBrain.ActiveVirtualCamera);
            Assert.Equal(0.9f, _freeLook.m_YAxis.Value, 3);
            Assert.True(_freeLook.GetComponent<CameraHintController>().IsCameraHintActive());

            Walk(new Vector3(10f, 0f, 0f));
            EngineLoop.RunFrames(2);
            Assert.False(_freeLook.GetComponent<CameraHintController>().IsCameraHintActive());

            // Crossing only the ledge zone's edge leaves its camera as it was; going in turns it off, and leaving gives
            // it back, even after stepping deeper in twice.
            Walk(new Vector3(0f, 0f, -2.5f));
            Walk(new Vector3(0f, 0f, 2.5f));
            Assert.True(ledge.enabled);
            Walk(new Vector3(0f, 0f, -6f));
            Assert.False(ledge.enabled);
            Walk(new Vector3(0f, 0f, 3.5f));
            Walk(new Vector3(0f, 0f, -3.5f));
            Walk(new Vector3(0f, 0f, 6f));
            Assert.True(ledge.enabled);

            // The level turns the treasure cutscene on: it takes the player behind a fade and gives it back with the
            // screen clear, no fade held.
            treasure.gameObject.SetActive(true);
            GameBoot.RunUntil(() => treasure.IsControllingPlayer, 100);
            Assert.Equal(new Vector3(-2f, 0f, 30f), _player.transform.position);
            GameBoot.RunUntil(() => !treasure.IsControllingPlayer, 300);
            GameBoot.RunUntil(() => !GlobalFadeController.IsPartiallyFadedOut, 100);
        }

        [Fact]
        public void GlobalLodHidesSmallRenderersFarFromTheCameraAndShowsThemWhenTheCameraComesNear()
        {
            Renderer near = null, far = null;
            Renderer Rock(string name, float x)
            {
                var rock = Add(name);
                rock.transform.position = new Vector3(x, 0f, 0f);
                var renderer = rock.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = new Material(Shader.Find("SuperLucky/Rock"));
                rock.SetActive(true);
                return renderer;
            }
            LoadLevel(() =>
            {
                near = Rock("NearRock", 5f);
                far = Rock("FarRock", 150f);
            });
            // A rock smaller than a unit shows within 60 units of the camera.
            Assert.True(near.enabled);
            Assert.False(far.enabled);

            PlayerController.Instance.Warp(new Vector3(150f, 0f, 0f));
            EngineLoop.RunFrames(60);
            Assert.True(far.enabled);
            Assert.False(near.enabled);
        }

        static NoiseSettings NoiseOn(CinemachineFreeLook freeLook, int rig)
        {
            return freeLook.GetRig(rig).GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_NoiseProfile;
        }

        [Fact]
        public void ShakeAndTraumaPutNoiseOnTheLiveCameraForTheirDurationWithinRangeOfThePlayer()
        {
            LoadLevel();
            _manager.SetCameraShake();
            for (int rig = 0; rig < 3; rig++) Assert.Same(_defaultShake, NoiseOn(_freeLook, rig));
            EngineLoop.RunFrames(5);
            Assert.NotEqual(Vector3.zero, _freeLook.State.PositionCorrection);
            Assert.True(Vector3.Distance(_freeLook.State.FinalPosition, _camera.transform.position) < 1e-4f);
            EngineLoop.RunFrames(30);
            Assert.Null(NoiseOn(_freeLook, 1));
            Assert.Equal(Vector3.zero, _freeLook.State.PositionCorrection);

            var quake = ScriptableObject.CreateInstance<TraumaProfile>();
            quake.ShakeProfile = ScriptableObject.CreateInstance<NoiseSettings>();
            var far = new GameObject("FarRockfall");
            far.transform.position = new Vector3(50f, 0f, 0f);
            _built.Add(far);
            TraumaUtility.ApplyTraumaNoSound(quake, 1f, far.transform, 10f);
            EngineLoop.RunFrames(5);
            Assert.Null(NoiseOn(_freeLook, 1));

            var near = new GameObject("NearRockfall");
            near.transform.position = new Vector3(5f, 0f, 0f);
            _built.Add(near);
            TraumaUtility.ApplyTraumaNoSound(quake, 1f, near.transform, 10f);
            EngineLoop.RunFrames(5);
            Assert.Same(quake.ShakeProfile, NoiseOn(_freeLook, 1));
            // The player walks out of range: the shake stops before the trauma ends.
            Walk(new Vector3(30f, 0f, 0f));
            EngineLoop.RunFrames(2);
            Assert.Null(NoiseOn(_freeLook, 1));
            EngineLoop.RunFrames(60);
            Assert.Null(near.GetComponent<TraumaObject>());

            // Shake turned off in the player's settings: nothing shakes.
            PersistentSettings.Instance.ScreenShakeEnabled = false;
            try
            {
                _manager.SetCameraShake();
                Assert.Null(NoiseOn(_freeLook, 1));
            }
            finally
            {
                PersistentSettings.Instance.ScreenShakeEnabled = true;
            }
        }
    }
}
