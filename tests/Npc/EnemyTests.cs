/*
 * Drives single enemies through a booted game scene and checks what they do, frame by frame. Each
 * test builds its enemy with the shared Scene helpers and advances the engine with
 * EngineLoop.RunFrames or GameBoot.RunUntil. It then asserts on the enemy's state, health,
 * velocity and spawned objects. The constructor sets up a fresh level and player for every test,
 * and Aggro wires a targeting enemy with a chosen controller. Dispose destroys the player, the
 * level, every trinket and every NPC, so leftovers from one test do not reach the next.
 */
using System;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Npc.Controllers;
using Playful.SuperLucky.Gameplay.Npc.Modifiers;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.StatTracking;
using Playful.Unity.Config;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Npc
{
    /// <summary>
    /// xUnit does not run classes of one collection in parallel, so these tests, which share one
    /// live scene, run one at a time alongside the other "Game Npc" classes.
    /// </summary>
    [Collection("Game Npc")]
    public class EnemyTests : IDisposable
    {
        readonly PlayerController _player;
        readonly GameObject _level;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own level settings
        /// object and player, and Dispose undoes both.
        /// </summary>
        public EnemyTests()
        {
            GameBoot.Ensure();
            _level = new GameObject("LevelSettings");
            _level.AddComponent<LevelSettings>();
            _player = Scene.Player();
        }

        public void Dispose()
        {
            // Object.Destroy only takes effect at the end of a frame, so the single frame run
            // afterwards lets the removals happen before the next test builds its scene.
            foreach (var o in new Object[] { _player.gameObject, _level }) Object.Destroy(o);
            // Dropped stars remain after their enemy dies and are found here as Trinket objects;
            // NPCs are found the same way, whichever test made them.
            foreach (var t in Object.FindObjectsOfType<Trinket>()) Object.Destroy(t.gameObject);
            foreach (var n in Object.FindObjectsOfType<NPCElement>()) Object.Destroy(n.gameObject);
            EngineLoop.RunFrames(1);
        }

        // An enemy of the given controller facing the player, with its aggro and its drop of three stars.
        static NPCElement Aggro<T>(Vector3 position, int health) where T : NPCControllerElement
        {
            var npc = Scene.Enemy("Steggie", position, health);
            // LookRotation(-position) points the enemy at the world origin, where the player
            // starts; from (0, 0, 6) it faces along -z.
            npc.transform.rotation = Quaternion.LookRotation(-position);
            npc.CaresAboutFallingWithTarget = false;
            npc.gameObject.AddComponent<GroundWaypointMotor>();
            npc.gameObject.AddComponent<NPCTargetPlayerElement>();
            npc.ActiveController = npc.gameObject.AddComponent<T>();
            // The drop is built at runtime as three copies of the star prefab, which the first
            // test later counts as three Trinket objects after the defeat.
            var drop = ScriptableObject.CreateInstance<PickupSpawnData>();
            Scene.Set(drop, "_spawnType", PickupSpawnData.SpawnType.Prefab);
            Scene.Set(drop, "_prefab", Resources.Load<GameObject>("Prefabs/Pickups/CollectableStar"));
            Scene.Set(drop, "_spawnCount", 3);
            npc._pickupSpawnData = drop;
            // The stat asset makes the defeat raise EnemyDefeated by one, which the first test
            // reads back from the stat tracker.
            var stat = ScriptableObject.CreateInstance<EnemyDefeatedStatEventAsset>();
            stat.StatEvent = new EnemyDefeatedStatEvent("Steggie", "", "", 1);
            Scene.Set(npc.gameObject.AddComponent<TriggerStatEvent>(), "_statEventScriptableObject", stat);
            // Activation comes last, once the motor, targeting, controller, drop and stat trigger
            // are all attached.
            Scene.Activate(npc.gameObject);
            return npc;
        }

        [Fact]
        public void EnemyNoticesChasesIsStunnedThenDefeatedDropsStarsAndCountsTheDefeat()
        {
            // The tracker is flushed before the baseline is read and again before the check, and
            // only the difference is asserted, so counts left from earlier runs do not matter.
            var tracker = TypeRegistry.Resolve<IStatTracker>();
            tracker.TriggerFlush();
            float defeatedBefore = tracker.GetStatValue("EnemyDefeated");
            // Health 2 means two hits: the first swipe stuns it at 1 and the second defeats it.
            var npc = Aggro<NPCChasingController>(new Vector3(0, 0, 6), 2);
            var body = npc.GetComponent<Rigidbody>();
            // On the first hit it knocks its horn off where it stands.
            var horn = Scene.Activate(Scene.Object("Horn"));
            npc.gameObject.AddComponent<NpcDropPartResponse>().NpcParts.Add(new NpcDropPartResponse.NpcPart(horn, null, 1));

            GameBoot.RunUntil(() => npc.Target == _player.gameObject, 100);
            // After noticing the player it waits before chasing, so WaitRemaining is still above
            // zero right after the target is set.
            Assert.True(npc.WaitRemaining > 0f);
            GameBoot.RunUntil(() => body.velocity.z < -4f, 200);
            // Chasing from (0, 0, 6) toward the player moves it along -z only, so its sideways
            // velocity must stay at zero to three decimal places.
            Assert.Equal(0f, body.velocity.x, 3);

            // The swipe throws it off (BounceOnSwipe, with nothing to aim at) and is one hit.
            npc.transform.position = new Vector3(0, 0, 1);
            // With the enemy moved to one unit in front, the swipe reaches it, and five frames
            // later it is moving away along +z, is stunned and has 1 health left.
            _player.TailSwipe();
            EngineLoop.RunFrames(5);
            Assert.True(body.velocity.z > 0f);
            Assert.Equal(NPCState.Stunned, npc.State);
            Assert.Equal(1, npc.Health.CurrentHealth);
            // Unity names instantiated copies with a (Clone) suffix; the dropped horn lands where
            // the enemy stood, at (0, 0, 1).
            var part = GameObject.Find("Horn(Clone)").GetComponent<Collider>();
            Assert.Equal(new Vector3(0, 0, 1), part.transform.position);

            EngineLoop.RunFrames(20);
            // The second swipe takes its last point of health.
            _player.TailSwipe();
            // Unity's overloaded == reports a destroyed object as null, so this waits for the
            // enemy to be removed.
            GameBoot.RunUntil(() => npc == null, 200);
            // Thirty frames give the three stars time to spawn before they are counted.
            EngineLoop.RunFrames(30);
            Assert.Equal(3, Object.FindObjectsOfType<Trinket>().Length);
            tracker.TriggerFlush();
            Assert.Equal(defeatedBefore + 1, tracker.GetStatValue("EnemyDefeated"));

            // The knocked-off part, which the game set to ignore the player's colliders, is no wall: the player walks through it.
            _player.Collider.Move(new Vector3(0, 0, 2));
            // Moving 2 along +z from the origin passes through the horn at z = 1; had it blocked
            // the player, z would stop short of 2.
            Assert.Equal(2f, _player.transform.position.z, 3);
            // Dispose does not look for these, so the horn template and its copy are removed here.
            foreach (var o in new Object[] { horn, part.gameObject }) Object.Destroy(o);
        }

        // Both move at their motor's speed from the scene: the fleer turns and runs off, the launcher runs for the nearest
        // safe zone.
        [Fact]
        public void FleeingEnemyHeadsAwayFromThePlayerItNoticesAndALauncherRunsForASafeZone()
        {
            // The fleer starts straight ahead of the player at z = 6, and the launcher at (-6, 0,
            // 6) stands right in front of the zone at (-6, 0, 0), so its nearest zone lies along
            // -z.
            var npc = Aggro<NPCFleeingController>(new Vector3(0, 0, 6), 1);
            var zone = Scene.Activate(Scene.Object("SafeZone", null, new Vector3(-6, 0, 0))).AddComponent<NpcSafeZone>();
            var launcher = Aggro<NpcSafeZoneLauncherController>(new Vector3(-6, 0, 6), 3);
            var keyFrames = launcher.gameObject.AddComponent<AnimationEffects>();
            // The launcher's controller gets its animation effects and animator through its
            // fields, so key frame events can later be raised on it by hand.
            Scene.Set(launcher.ActiveController, "_animEffects", keyFrames);
            Scene.Set(launcher.ActiveController, "_animator", launcher.GetComponentInChildren<Animator>());
            GameBoot.RunUntil(() => npc.Target == _player.gameObject, 100);
            GameBoot.RunUntil(() => npc.Waypoint != Vector3.zero, 100);
            // The fleeing waypoint lies two units further from the player: from (0, 0, 6) that is
            // (0, 0, 8).
            Assert.Equal(npc.transform.position + new Vector3(0, 0, 2), npc.Waypoint);
            var body = npc.GetComponent<Rigidbody>();
            // Only horizontal speed counts here, because y is dropped so that falling does not add
            // to it.
            GameBoot.RunUntil(() => new Vector3(body.velocity.x, 0, body.velocity.z).magnitude > 4f, 20);
            Assert.Equal(zone.transform.position, launcher.Waypoint);
            GameBoot.RunUntil(() => launcher.GetComponent<Rigidbody>().velocity.z < -4f, 100);

            // It reaches the zone and shelters; its animation opens the zone to kicks and a swipe throws it out, after which
            // it heads for a zone again.
            launcher.SendMessage("OnCollisionEnter", Scene.Contact(zone.gameObject.AddComponent<BoxCollider>(), launcher.transform.position));
            Assert.Equal(launcher, zone.Occupant);
            // The key frame event stands in for the animation opening the zone to kicks; the
            // player then swipes from one unit behind it, along -z.
            keyFrames.KeyFrameEvent("EnableKickFromZone");
            _player.transform.position = launcher.transform.position + Vector3.back;
            _player.TailSwipe();
            EngineLoop.RunFrames(5);
            Assert.Null(zone.Occupant);
            GameBoot.RunUntil(() => launcher.Target == zone.gameObject, 300);
            // Dispose does not find the zone, so it is destroyed here.
            Object.Destroy(zone.gameObject);
        }

        [Fact]
        public void AmbusherStaysBuriedUntilThePlayerComesThenJumpsOut()
        {
            var npc = Aggro<NPCAmbushController>(new Vector3(0, 0, 6), 1);
            // The ambusher starts stunned while buried, so without this it would not look for a
            // target in that state.
            npc.GetComponent<NPCTargetPlayerElement>().ChecksForTargetWhileStunned = true;
            var body = npc.GetComponent<Rigidbody>();
            EngineLoop.RunFrames(1);
            Assert.Equal(NPCState.Stunned, npc.State);
            // After one frame it is buried: stunned, with a kinematic body.
            Assert.True(body.isKinematic);

            GameBoot.RunUntil(() => npc.Target == _player.gameObject, 100);
            Assert.Equal(NPCState.Idle, npc.State);
            Assert.False(body.isKinematic);
            // Its upward speed must match sqrt(2 * 2 * 9.81), about 6.26, to two decimal places.
            Assert.Equal(Mathf.Sqrt(2f * 2f * 9.81f), body.velocity.y, 2);
            Assert.True(npc.WaitRemaining > 0f);
        }

        // Two burrow bots that run into each other are knocked apart, each taking one hit.
        [Fact]
        public void BurrowBotsThatMeetTakeOneHitEach()
        {
            var bots = new NPCElement[2];
            for (int i = 0; i < 2; i++)
            {
                // The bots start one unit apart at (-10, 0, 10) and (-9, 0, 10), well away from
                // the player.
                bots[i] = Scene.Enemy("BurrowBot", new Vector3(-10 + i, 0, 10), 3);
                bots[i].tag = "BurrowBot";
                bots[i].ActiveController = bots[i].gameObject.AddComponent<Playful.SuperLucky.Gameplay.Npc.NpcBurrowBotController>();
                Scene.Activate(bots[i].gameObject);
            }
            EngineLoop.RunFrames(2);

            // The engine tells each of them of the other's collider.
            bots[0].SendMessage("OnTriggerEnter", bots[1].GetComponent<Collider>());
            bots[1].SendMessage("OnTriggerEnter", bots[0].GetComponent<Collider>());
            // Each bot was told of the other once and each lost exactly one point of health, going
            // from 3 to 2.
            Assert.Equal(2, bots[0].Health.CurrentHealth);
            Assert.Equal(2, bots[1].Health.CurrentHealth);
        }

        // A helmet takes the first landing on the enemy's head: it comes off and the enemy lives. Past the short window after
        // the break, the next landing squishes it.
        [Fact]
        public void AHelmetTakesTheFirstLandingOnTheHeadAndTheNextSquishesTheEnemy()
        {
            var npc = Scene.Enemy("Helmeted", new Vector3(0, 0, 3), 1);
            var helmet = Scene.Object("Helmet", npc.transform);
            npc.gameObject.AddComponent<NPCDoubleTapModifier>().Helmet = helmet;
            npc.gameObject.AddComponent<ResponseDiesBySquishingElement>().CanDamagePlayer = false;
            Scene.Activate(npc.gameObject);
            EngineLoop.RunFrames(2);

            // Placing the player one unit above the enemy makes the contact a landing on its head.
            _player.transform.position = npc.transform.position + Vector3.up;
            npc.SendMessage("OnCollisionEnter", Scene.Contact(_player.Collider, npc.transform.position));
            EngineLoop.RunFrames(1);
            // The helmet has been destroyed after the frame, which Unity's == reports as null, and
            // health is untouched.
            Assert.True(helmet == null);
            Assert.Equal(1, npc.Health.CurrentHealth);

            EngineLoop.RunFrames(20);
            _player.transform.position = npc.transform.position + Vector3.up;
            npc.SendMessage("OnCollisionEnter", Scene.Contact(_player.Collider, npc.transform.position));
            // After the twenty frames the window has passed, so this landing takes the last point
            // at once, without another frame.
            Assert.Equal(0, npc.Health.CurrentHealth);
        }

        // Only a hit type its damage responses take changes its health: a swipe does nothing, a kick hurts and stuns.
        [Fact]
        public void EnemyShrugsOffHitsItsResponsesDoNotTake()
        {
            // It stands one unit in front of the player, within swipe reach.
            var npc = Scene.Enemy("Kickable", new Vector3(0, 0, 1), 3);
            npc.BounceOnSwipe = false;
            // Every damage response is limited to kicks, so only a kick can change its health.
            foreach (var response in npc.GetComponents<Playful.SuperLucky.Gameplay.Npc.Modifiers.NpcDamageResponse>())
                response.DamageMask = (int)Playful.SuperLucky.Interactions.DamageType.Kicked;
            Scene.Activate(npc.gameObject);
            EngineLoop.RunFrames(2);

            _player.TailSwipe();
            EngineLoop.RunFrames(5);
            Assert.Equal(3, npc.Health.CurrentHealth);
            Assert.Equal(NPCState.Idle, npc.State);

            _player.AttackController.KickEnabled = true;
            // Kick returns true when the kick lands; the enemy then goes from 3 health to 2 and is
            // stunned.
            Assert.True(_player.AttackController.Kick(npc, Vector3.forward));
            Assert.Equal(2, npc.Health.CurrentHealth);
            Assert.Equal(NPCState.Stunned, npc.State);
        }
    }
}
