/*
 * Plays level objects against a booted game. Each test builds a World, which attaches a virtual
 * pad and enters the level scene. Through the Build callback it adds the camera rig, a floor and a
 * player carrying a burrow motor. Its Dispose detaches the pad and loads the title screen. Tests
 * then place mines, treasure, switches, buttons and balloons near the player. They drive these
 * through events, SharedTrigger messages or pad input, and run frames to check timing and
 * positions. The numeric ranges read a frame as a fiftieth of a second.
 */
using System.Collections.Generic;
using InControl;
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Events;
using Cinemachine;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    // The level objects that answer the burrowing player, the buttons it presses and bonks, and the balloons it rides
    // on the world-select and meta maps.
    [Collection("Game World")]
    public class BurrowAndBalloonTests
    {
        // The level as its scene holds it: the camera rig (built as the camera part's tests build it), a floor and the
        // player, which also carries its burrow motor (entered from burrow mounds: environment activation); a pad drives
        // the game.
        sealed class World : System.IDisposable
        {
            /// <summary>
            /// A virtual pad attached for the World's lifetime; tests drive the player with it and
            /// read its rumble.
            /// </summary>
            public readonly InputDevice Pad = new InputDevice("Pad");
            public PlayerController Player;
            public Transform P { get { return Player.transform; } }
            readonly List<GameObject> _built = new List<GameObject>();

            /// <summary>
            /// Chosen per test and copied into the active level settings in Build, before any
            /// object is activated.
            /// </summary>
            readonly bool _cinemachine;

            public World(bool cinemachine = true)
            {
                _cinemachine = cinemachine;
                GameBoot.Ensure();
                InputManager.AttachDevice(Pad);
                // Enters the level with Build as its callback; ten frames then run before the test
                // uses the World.
                Scene.Enter(Scene.Level, GameHook.LoadType.Start, Build);
                EngineLoop.RunFrames(10);
            }

            /// <summary>
            /// Children are activated at once, while roots stay inactive until Build has finished
            /// and activates them all.
            /// </summary>
            GameObject Add(string name, Transform parent = null)
            {
                var go = Scene.Object(name, parent);
                if (parent == null) _built.Add(go);
                else go.SetActive(true);
                return go;
            }

            void Build()
            {
                // Written on the level's active settings rather than on a new LevelSettings
                // object, and before the rig and player are built.
                GameConfiguration.Instance.ActiveLevelSettings.UseCinemachineCamera = _cinemachine;
                Scene.Set(Add("UIScreenCostume").AddComponent<UIScreenCostume>(), "_costumeUnlock", new GameObject("Unlock").AddComponent<Animator>());
                Add("GlobalLod").AddComponent<GlobalLod>();
                CameraRig.Build(n => Add(n));

                var floor = Add("Floor");
                floor.AddComponent<BoxCollider>().size = new Vector3(100f, 100f, 100f);
                floor.transform.position = new Vector3(0f, -50f, 0f);
                var player = Add("Player");
                Player = LevelPlayer.Build(player);
                Player.Collider.center = new Vector3(0f, 1f, 0f);
                // The burrow motor runs only in the Burrowing state and is started by the
                // environment, so Burrow below enters it with a BurrowStateEvent, as a mound
                // would.
                var burrow = player.AddComponent<PlayerBurrowMotor>();
                Scene.Set(burrow, "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Burrowing });
                Scene.Set(burrow, "_activationMode", PlayerBurrowMotor.BurrowActivationMode.Environment);
                // Just above the floor's top face at y = 0.
                player.transform.position = new Vector3(0f, 0.01f, 0f);
                foreach (var go in _built) go.SetActive(true);
            }

            // Back to the title: the level's objects (the player among them) go with the scene.
            public void Dispose()
            {
                InputManager.DetachDevice(Pad);
                // The level's objects are not destroyed one by one; the scene change takes them,
                // and the wait bounds how long the title load may take.
                GameHook.Instance.LoadScene("TitleScreen");
                GameBoot.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "TitleScreen" && !GameHook.ReloadingLevel && !Game.IsLoadingLevel, 2000);
            }
        }

        // A burrow mound under the player sends it underground, as the mound's trigger does on contact.
        static void Burrow(World s)
        {
            // The mound component is only the event's source; sending the event straight to the
            // player's collider needs no physics contact.
            var mound = Scene.Object("Mound", null, s.P.position).AddComponent<Playful.SuperLucky.Gameplay.Burrow.BurrowStateChanger>();
            s.Player.Collider.SendEvent(new BurrowStateEvent(mound, true));
            EngineLoop.RunFrames(1);
            Assert.True(s.Player.IsBurrowing);
        }

        /// <summary>
        /// The mine's shell is a child with a kinematic body and a disabled collider, so a blast
        /// shows as the shell being unparented, non-kinematic and colliding.
        /// </summary>
        static LandMine Mine(string name, Vector3 position, bool onlyOnBump)
        {
            var go = Scene.Object(name, null, position);
            go.AddComponent<Animator>();
            go.AddComponent<SelfDestruct>().enabled = false; // the prefab's, switched on by the blast
            var mine = go.AddComponent<LandMine>();
            // A warning distance of 6 and a blast distance of 1.5 leave a warning ring 4.5 units
            // wide.
            Scene.Set(mine, "_warningDistance", 6f);
            Scene.Set(mine, "_explodeDistance", 1.5f);
            Scene.Set(mine, "_onlyExplodeOnBump", onlyOnBump);
            var piece = Scene.Object("Shell", go.transform, position);
            piece.AddComponent<Rigidbody>().isKinematic = true;
            piece.AddComponent<BoxCollider>().enabled = false;
            piece.SetActive(true);
            go.SetActive(true);
            return mine;
        }

        [Fact]
        public void LandMinesArmAndBlinkFasterAsTheBurrowingPlayerNearsAndABumpSetsOffABumpMine()
        {
            using (var s = new World())
            {
                var p = s.P.position;
                // Distances from the player: Near at 3 (in the ring), Close at 1 (in blast range),
                // BumpOnly at 1 but bump-only, Far at 10 (outside).
                var near = Mine("Near", p + new Vector3(3f, 0f, 0f), false);
                var close = Mine("Close", p + new Vector3(0f, 0f, 1f), false);
                var bumpMine = Mine("BumpOnly", p + new Vector3(0f, 0f, -1f), true);
                var far = Mine("Far", p + new Vector3(10f, 0f, 0f), false);
                EngineLoop.RunFrames(5);
                Animator A(LandMine m) { return m.GetComponent<Animator>(); }
                Assert.False(A(close).GetBool("Armed")); // a walking player sets nothing off

                Burrow(s);
                EngineLoop.RunFrames(50);
                Assert.False(A(far).GetBool("Armed"));
                // Far stays unarmed, with its animator at normal speed 1.
                Assert.Equal(1f, A(far).speed);
                Assert.True(A(near).GetBool("Armed"));
                Assert.False(A(near).GetBool("Explode"));
                // The blink eases (one a second) toward how far into the warning ring the player is: 3 of 4.5 units.
                Assert.InRange(A(near).speed, 5f * 0.6f, 5f * (2f / 3f) + 0.01f);
                Assert.True(A(close).GetBool("Explode"));
                Assert.False(A(bumpMine).GetBool("Explode")); // only a bump sets this one off
                // A destroyed Unity object compares equal to null, so this checks the bump mine
                // still exists.
                Assert.True(bumpMine != null);

                var shell = bumpMine.transform.GetChild(0).gameObject;
                var motor = s.Player.GetComponent<PlayerBurrowMotor>();
                // The mine reacts within this call, before any frame runs.
                bumpMine.SendEvent(new BurrowStateEvent(motor, bumpMine.transform.position, Vector3.back)); // the burrow runs into it
                Assert.Null(shell.transform.parent); // the shell is blown free
                Assert.False(shell.GetComponent<Rigidbody>().isKinematic);
                Assert.True(shell.GetComponent<BoxCollider>().enabled);
                // Within 25 frames the mine object is gone while the freed shell outlives it; the
                // shell is gone 100 frames later.
                EngineLoop.RunFrames(25);
                Assert.True(bumpMine == null);
                Assert.True(shell != null);
                EngineLoop.RunFrames(100);
                Assert.True(shell == null);
                near.SendEvent(new BurrowStateEvent(motor, near.transform.position, Vector3.back));
                // The bump leaves Near's one child, the shell, where it was.
                Assert.True(near != null && near.transform.childCount == 1); // a mine set off by distance ignores bumps
            }
        }

        [Fact]
        public void BuriedTreasureComesUpWhereThePlayerBurrowsAndItsRewardTriggerBringsOutOneReward()
        {
            using (var s = new World())
            {
                // Half a unit from the player, so it is near from the start.
                var go = Scene.Object("Treasure", null, s.P.position + new Vector3(0.5f, 0f, 0f));
                var chest = Scene.Object("Chest", go.transform);
                chest.AddComponent<BoxCollider>().enabled = false;
                var rewards = new[] { Scene.Object("RewardA", go.transform), Scene.Object("RewardB", go.transform) };
                var treasure = go.AddComponent<BuriedTreasure>();
                Scene.Set(treasure, "_treasure", chest);
                Scene.Set(treasure, "_rewards", rewards);
                Scene.Set(treasure, "_rewardTrigger", "treasure_opened");
                s.Pad.GetControl(InputControlType.Action4).SetValue(1f); // the player plays on the pad: rumble goes there
                EngineLoop.RunFrames(1);
                s.Pad.GetControl(InputControlType.Action4).SetValue(0f);
                go.SetActive(true);
                // Samples 40 frames and records the vibration on each frame where it changed to a
                // positive value, so a held rumble counts once and the fall back to zero is not
                // counted.
                List<float> Pulses()
                {
                    var pulses = new List<float>();
                    for (int i = 0; i < 40; i++)
                    {
                        float before = s.Pad.Vibration;
                        EngineLoop.RunFrames(1);
                        if (s.Pad.Vibration != before && s.Pad.Vibration > 0f) pulses.Add(s.Pad.Vibration);
                    }
                    return pulses;
                }
                // Standing near it only hints: three ever weaker rumbles, once each time the player comes near.
                Assert.Equal(new[] { 0.25f, 0.125f, 0.0625f }, Pulses());
                // A second sample while still near gets nothing; the hints do not repeat while the
                // player stays.
                Assert.Empty(Pulses());
                // Moving the treasure 10 units away for a frame and back counts as leaving and
                // coming near again, so the three rumbles start over.
                go.transform.position += new Vector3(10f, 0f, 0f);
                EngineLoop.RunFrames(1);
                go.transform.position -= new Vector3(10f, 0f, 0f);
                Assert.Equal(new[] { 0.25f, 0.125f, 0.0625f }, Pulses());
                Assert.False(chest.activeSelf);

                Burrow(s);
                EngineLoop.RunFrames(1);
                Assert.True(chest.activeSelf);
                Assert.True(s.Player.IsBurrowBumping); // the player is bumped back up
                // The chest's collider is still off just after it comes up, and is on within 30
                // frames.
                Assert.False(chest.GetComponent<BoxCollider>().enabled);
                EngineLoop.RunFrames(30);
                Assert.True(chest.GetComponent<BoxCollider>().enabled);

                Assert.All(rewards, r => Assert.False(r.activeSelf));
                // The reward trigger sent to the treasure activates exactly one of the two
                // rewards.
                SharedTrigger.Send(treasure, "treasure_opened");
                EngineLoop.RunFrames(30);
                Assert.Single(rewards, r => r.activeSelf);
            }
        }

        [Fact]
        public void ABurrowBumpSwitchSendsItsTriggerWhenThePlayerComesUnderItAndNothingElseSetsItOff()
        {
            using (var s = new World())
            {
                var go = Scene.Object("BumpSwitch", null, s.P.position + new Vector3(5f, 0f, 0f));
                var box = go.AddComponent<BoxCollider>();
                box.isTrigger = true;
                // A 2 × 4 × 2 trigger box, 5 units from the player.
                box.size = new Vector3(2f, 4f, 2f);
                var bumpSwitch = go.AddComponent<BurrowBumpSwitch>();
                Scene.Set(bumpSwitch, "_triggerToSend", "gate_open");
                go.SetActive(true);
                int sent = 0;
                SharedTrigger.Listen(bumpSwitch, () => sent++, "gate_open");
                var critter = Scene.Object("Critter", null, go.transform.position + new Vector3(0f, 0f, -3f)).AddComponent<CharacterController>();
                critter.gameObject.SetActive(true);
                EngineLoop.RunFrames(2);
                // The critter starts 3 units in front of the box and moves 3 units through it.
                critter.Move(new Vector3(0f, 0f, 3f)); // anything else going through leaves it be
                EngineLoop.RunFrames(2);
                Assert.Equal(0, sent);

                Burrow(s);
                // A zero Move after the warp runs the controller's collision step at its new
                // position without moving it.
                s.Player.Warp(go.transform.position, false); // the player burrows in under it
                s.Player.Collider.Move(Vector3.zero);
                EngineLoop.RunFrames(2);
                Assert.Equal(1, sent);
            }
        }

        [Fact]
        public void AButtonThePlayerStepsOnSinksThenSendsItsTriggerRisesAgainAndWaitsOutItsDelay()
        {
            using (var s = new World())
            {
                // Buttons at height 2; the latching one has RemainsPressed set.
                ButtonTriggered Button(string name, float x, bool latching)
                {
                    var go = Scene.Object(name, null, new Vector3(x, 2f, 0f));
                    var button = go.AddComponent<ButtonTriggered>();
                    button.SharedTriggerName = name + "_pressed";
                    button.RemainsPressed = latching;
                    button.TriggerEffect = "";
                    go.SetActive(true);
                    return button;
                }
                var button = Button("Button", 0f, false);
                var latch = Button("Latch", 5f, true);
                EngineLoop.RunFrames(1);
                int sent = 0, latched = 0, notified = 0;
                SharedTrigger.Listen(button, () => sent++, "Button_pressed");
                SharedTrigger.Listen(latch, () => latched++, "Latch_pressed");
                button.Notify = () => notified++;
                // A downward PlayerCollisionEvent from the player is what stepping onto the button
                // sends.
                void Step(ButtonTriggered b) { b.SendEvent(new PlayerCollisionEvent(s.Player, s.Player.Collider, Vector3.down)); }

                Step(button);
                Step(latch);
                EngineLoop.RunFrames(4);
                // After 4 frames nothing has been sent, and by 9 frames it has: the button sinks
                // 0.25, from y = 2 to 1.75, before the trigger and Notify go out.
                Assert.Equal(0, sent); // the trigger goes once the button is down
                EngineLoop.RunFrames(5);
                Assert.Equal(1.75f, button.transform.position.y, 3);
                Assert.Equal(1, sent);
                Assert.Equal(1, notified);
                Step(button); // within its second: ignored
                EngineLoop.RunFrames(30);
                // Within the 30 frames after the ignored step, the button rises back to 2.
                Assert.Equal(2f, button.transform.position.y, 3);
                Assert.Equal(1, sent);
                EngineLoop.RunFrames(15); // a second on: pressed again
                Step(button);
                EngineLoop.RunFrames(10);
                Assert.Equal(2, sent);

                // A latching button stays down and is never pressed again.
                Step(latch);
                // Two more steps 60 frames apart still leave the latch down at 1.75 with one
                // trigger sent.
                EngineLoop.RunFrames(60);
                Step(latch);
                EngineLoop.RunFrames(10);
                Assert.Equal(1.75f, latch.transform.position.y, 3);
                Assert.Equal(1, latched);
            }
        }

        [Fact]
        public void ABonkedButtonBobsAndLightsUpAndOnlyAToggleButtonGoesOffAgain()
        {
            using (var s = new World())
            {
                // Each button has a child face with its own Standard-shader material, whose colour
                // shows whether the button is on.
                BonkableButton Button(string name, float x, bool toggles)
                {
                    var go = Scene.Object(name, null, new Vector3(x, 3f, 0f));
                    var face = Scene.Object("Face", go.transform);
                    face.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                    face.SetActive(true);
                    var button = go.AddComponent<BonkableButton>();
                    button.CanToggleOff = toggles;
                    go.SetActive(true);
                    return button;
                }
                var plain = Button("Plain", 0f, false);
                var toggle = Button("Toggle", 4f, true);
                EngineLoop.RunFrames(1);
                Color Light(BonkableButton b) { return b.GetComponentInChildren<MeshRenderer>().sharedMaterial.color; }

                // Both buttons turn on and light green within the call, with no frames run.
                plain.SendExplicitEvent(new PlayerBonkEvent(s.Player)); // the player's head hits it from below
                toggle.SendExplicitEvent(new PlayerBonkEvent(s.Player));
                Assert.True(plain.On && toggle.On);
                Assert.Equal(Color.green, Light(plain));
                EngineLoop.RunFrames(12); // up a quarter unit, then back down
                // After 12 frames the plain button is near the top of its quarter-unit bob (3.2 to
                // 3.25); 14 frames later it is back at 3.
                Assert.InRange(plain.transform.position.y, 3.2f, 3.25f);
                EngineLoop.RunFrames(14);
                Assert.Equal(3f, plain.transform.position.y, 3);

                // A second bonk leaves the plain button on but turns the toggle off, lit red.
                plain.SendExplicitEvent(new PlayerBonkEvent(s.Player));
                toggle.SendExplicitEvent(new PlayerBonkEvent(s.Player));
                Assert.True(plain.On);
                Assert.False(toggle.On);
                Assert.Equal(Color.red, Light(toggle));
                Assert.Equal(Color.green, Light(plain)); // each button lights its own copy of the material
            }
        }

        /// <summary>
        /// A map diorama with an inactive halo and a balloon waypoint 8 units above it; Neighbors
        /// starts empty for the test to link.
        /// </summary>
        static SelectableDiorama Diorama(string name, Vector3 position, string scene)
        {
            var go = Scene.Object(name, null, position);
            var diorama = go.AddComponent<SelectableDiorama>();
            diorama.Halo = Scene.Object("Halo", go.transform);
            diorama.BalloonWaypoint = Scene.Object("Waypoint", go.transform, position + new Vector3(0f, 8f, 0f)).transform;
            diorama.SceneNameToLoad = scene;
            diorama.Neighbors = new List<SelectableDiorama>();
            go.SetActive(true);
            return diorama;
        }

        [Fact]
        public void TheWorldSelectBalloonCarriesThePlayerToTheWorldTheStickPointsAtAndEntersItOnAction()
        {
            using (var s = new World(false)) // the map's fixed camera (not the free look), facing the dioramas
            {
                // Home links to East at +20 x and West at -20 x; each diorama names the scene it
                // would load.
                var home = Diorama("Home", new Vector3(0f, 0f, 30f), GameHook.MetaMapLevel);
                var east = Diorama("East", new Vector3(20f, 0f, 30f), Scene.Hub);
                var west = Diorama("West", new Vector3(-20f, 0f, 30f), Scene.Level);
                home.Neighbors.AddRange(new[] { east, west });
                home.Halo.SetActive(true);
                var go = Scene.Object("Balloon", null, home.BalloonWaypoint.position);
                var balloon = go.AddComponent<WorldSelectBalloonController>();
                // Set by reflection before activation so that the balloon starts at Home.
                Scene.Set(balloon, "_currentWorld", home);
                var view = Scene.Object("FixedCamera", go.transform, new Vector3(0f, 30f, -20f));
                var zone = view.AddComponent<CameraZone>();
                zone.FixedPoint = true;
                view.SetActive(true);
                // The fixed camera point the balloon uses; the test expects its zone to become the
                // camera motor's active zone.
                balloon.FixedCameraLocation = view.transform;
                go.SetActive(true);
                EngineLoop.RunFrames(3);
                Assert.Same(go.transform, s.P.parent); // the player rides in the basket, its own control and moves off
                Assert.NotNull(s.Player.GetControlOverride<WorldSelectBalloonController>());
                Assert.False(s.Player.MovementEnabled);
                Assert.Same(zone, CameraMotor.Instance.ActiveZone);
                Assert.Equal(new Vector3(36f, 36f, 36f), CameraMotor.Instance.transform.localScale);

                // A flick of the stick to the right selects the neighbour to the east: its halo
                // turns on and the others stay off.
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                EngineLoop.RunFrames(2);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                Assert.True(east.Halo.activeSelf);
                Assert.False(home.Halo.activeSelf || west.Halo.activeSelf);
                EngineLoop.RunFrames(100);
                Vector3 stop = go.transform.position;
                // It stops short, within the last step (20 units a second) of sqrt(10) units of the waypoint.
                Assert.InRange((stop - east.BalloonWaypoint.position).sqrMagnitude, Mathf.Pow(Mathf.Sqrt(10f) - 0.4f, 2f), 10f);
                // 8 is the waypoint's height above the diorama.
                Assert.Equal(8f, stop.y, 3);

                // Action1 enters the selected world; the test then enters the hub and checks the
                // last load type was a hub transition.
                s.Pad.Action1.SetValue(1f);
                EngineLoop.RunFrames(2);
                s.Pad.Action1.SetValue(0f);
                Scene.Enter(Scene.Hub, GameHook.LoadType.HubTransition);
                Assert.Equal(GameHook.LoadType.HubTransition, GameHook.Instance.LastLoadType);
            }
        }

        [Fact]
        public void AFreeFlyingWorldSelectBalloonFliesWithTheStickAndEntersTheWorldItFloatsOver()
        {
            using (var s = new World(false))
            {
                var north = Diorama("North", new Vector3(0f, 0f, 30f), Scene.Hub);
                // A trigger volume on the diorama, passed to the balloon's trigger messages below.
                var volume = north.gameObject.AddComponent<BoxCollider>();
                volume.isTrigger = true;
                // Starts at height 8 over the origin, 30 units in z from the diorama.
                var go = Scene.Object("Balloon", null, new Vector3(0f, 8f, 0f));
                var bob = go.AddComponent<PlatformSineBobbing>();
                bob.BobHeight = 0.5f;
                bob.Interval = Mathf.PI; // a bob every two seconds
                var balloon = go.AddComponent<WorldSelectBalloonController>();
                // FreeMove lets the stick fly the balloon instead of choosing between dioramas.
                Scene.Set(balloon, "_moveType", WorldSelectBalloonController.BalloonMoveType.FreeMove);
                var view = Scene.Object("FixedCamera", go.transform, new Vector3(0f, 30f, -20f));
                view.AddComponent<CameraZone>();
                view.SetActive(true);
                balloon.FixedCameraLocation = view.transform;
                go.SetActive(true);
                EngineLoop.RunFrames(3);

                var right = s.Pad.GetControl(InputControlType.LeftStickRight);
                right.SetValue(0.5f); // any tilt flies at full speed
                EngineLoop.RunFrames(25);
                right.SetValue(0f);
                // 25 frames, half a second, carry it 5 units along x: ten units a second.
                Assert.Equal(5f, go.transform.position.x, 0);
                // Seeded the wrong way round so that the first samples replace both bounds.
                float lowest = 9f, highest = 7f;
                // 100 frames cover a whole two-second bob.
                for (int i = 0; i < 100; i++)
                {
                    EngineLoop.RunFrames(1);
                    lowest = Mathf.Min(lowest, go.transform.position.y);
                    highest = Mathf.Max(highest, go.transform.position.y);
                }
                Assert.InRange(lowest, 7.45f, 7.55f); // bobbing half a unit about where it started, never drifting
                Assert.InRange(highest, 8.45f, 8.55f);

                s.Pad.Action1.SetValue(1f); // over no world: nothing happens
                EngineLoop.RunFrames(2);
                s.Pad.Action1.SetValue(0f);
                EngineLoop.RunFrames(2);
                Assert.False(GameHook.ReloadingLevel || Game.IsLoadingLevel);

                // The engine's trigger messages as its physics sends them when the balloon's volume meets the diorama's
                // (the stand-in reports trigger contacts for character controllers only).
                balloon.SendMessage("OnTriggerEnter", volume);
                // Entering shows North's halo and leaving hides it; entering again and pressing
                // Action1 loads the hub.
                Assert.True(north.Halo.activeSelf);
                balloon.SendMessage("OnTriggerExit", volume);
                Assert.False(north.Halo.activeSelf);
                balloon.SendMessage("OnTriggerEnter", volume);
                s.Pad.Action1.SetValue(1f);
                EngineLoop.RunFrames(2);
                s.Pad.Action1.SetValue(0f);
                Scene.Enter(Scene.Hub, GameHook.LoadType.HubTransition);
            }
        }

        [Fact]
        public void TheMetamapBalloonSpeedsUpAwayFromTheCameraWhileTheStickIsUpTiltsIntoItsFlightAndSlowsToAStop()
        {
            using (var s = new World())
            {
                var go = Scene.Object("MetamapBalloon", null, new Vector3(0f, 5f, 20f));
                var balloon = go.AddComponent<MetamapBalloonController>();
                go.SetActive(true);
                // The direction away from the camera, flattened onto the ground and normalized,
                // which a push of the stick up should fly along.
                Vector3 away = go.transform.position - Camera.main.transform.position;
                away.y = 0f;
                away.Normalize();
                var up = s.Pad.GetControl(InputControlType.LeftStickUp);
                up.SetValue(0.25f); // within the dead zone: drift is ignored
                EngineLoop.RunFrames(20);
                Assert.Equal(new Vector3(0f, 5f, 20f), go.transform.position);

                up.SetValue(1f);
                EngineLoop.RunFrames(50); // two units a second, reached after a second at two a second squared
                Vector3 moved = go.transform.position - new Vector3(0f, 5f, 20f);
                // Speed grows 0.04 a second each frame, and each frame moves at its new speed:
                // 0.02 × 0.04 × (1 + 2 + … + 50) = 0.0008 × 1275 = 1.02 units.
                Assert.Equal(1.02f, moved.magnitude, 2);
                // It moves straight away from the camera, within half a degree.
                Assert.True(Vector3.Angle(away, moved) < 0.5f);
                EngineLoop.RunFrames(100);
                // Nose along the flight, leaning 2 degrees a unit of speed into it.
                Assert.True(Vector3.Angle(away, Vector3.ProjectOnPlane(go.transform.forward, Vector3.up)) < 0.5f);
                // At the top speed of 2 units a second, the lean is 2 × 2 = 4 degrees off the flat
                // away direction.
                Assert.Equal(4f, Vector3.Angle(away, go.transform.forward), 1);

                up.SetValue(0f);
                Vector3 before = go.transform.position;
                EngineLoop.RunFrames(60);
                // With the stick released it covers about a unit over 60 frames, as a one-second
                // slowdown from 2 units a second would; the next 10 frames move it not at all.
                Assert.Equal(1f, Vector3.Distance(before, go.transform.position), 1);
                before = go.transform.position;
                EngineLoop.RunFrames(10);
                Assert.Equal(before, go.transform.position);
            }
        }
    }
}
