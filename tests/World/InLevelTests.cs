/*
 * Puts level gameplay pieces through their paces in the shared game. Each test enters the level,
 * builds the objects it needs while they are inactive, sets their serialized fields by reflection
 * and then activates them. It then feeds in what the engine or the player would send, such as
 * swipes, trigger contacts, collisions, damage and shared triggers, and runs frames before
 * checking positions, active states, triggers and stats. In the balloon test, 55 frames take a
 * 10.5 s game down to 9.4 s, which is 0.02 s a frame, and the other frame counts are read at that
 * rate. Where progress outlives a test (stat values, collection status, coin totals), a test reads
 * it first and checks the change.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Minigames;
using Playful.SuperLucky.Gameplay.Minigames.BalloonDash;
using Playful.SuperLucky.Gameplay.Minigames.Tesla;
using Playful.SuperLucky.Gameplay.Motors;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.StatTracking;
using Playful.Unity.Animation;
using Playful.Unity.Config;
using Playful.Unity.Events;
using SuperLucky.Gameplay.Pickups;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, so they can share the single booted
    /// game.
    /// </summary>
    [Collection("Game World")]
    public class InLevelTests
    {
        public InLevelTests()
        {
            GameBoot.Ensure();
        }

        /// <summary>
        /// Read by reflection; the test sets the list empty, and the challenge then fills it with
        /// its fairies, as the later index reads show.
        /// </summary>
        static List<GameObject> Items(TimedSequenceChallenge challenge)
        {
            return (List<GameObject>)Scene.Get(challenge, "SequenceItems");
        }

        // A fairy as the challenge holds it: its own events, and the stat its collection posts.
        static void Fairy(string name, Transform parent, Vector3 position, StatEventScriptableObject stat)
        {
            // Placed under the challenge so that it is one of the challenge's children.
            var go = Scene.Object(name, parent, position);
            go.AddComponent<LocalEvents>();
            go.AddComponent<FairyCollectable>();
            var trigger = go.AddComponent<TriggerStatEvent>();
            // Posts the given stat when the fairy is collected, which the stat total at the end
            // relies on.
            Scene.Set(trigger, "_triggerType", TriggerStatEvent.TriggerType.CollectableCollected);
            Scene.Set(trigger, "_statEventScriptableObject", stat);
            go.SetActive(true);
        }

        [Fact]
        public void TimedSequenceStartsWhenItsBerryIsTakenFailsWhenTimeRunsOutAndRewardsACompleteRun()
        {
            Scene.Enter(Scene.Level);
            var player = Scene.Player(new Vector3(0f, 0f, -3f));
            // Does what the engine would do when the player's body overlaps a fairy.
            System.Action<GameObject> touch = fairy => fairy.SendMessage("OnTriggerEnter", player.BodyCollider);
            var tracker = TypeRegistry.Resolve<IStatTracker>();
            // Flushes first so that the baseline read below already includes earlier tests' stats.
            tracker.TriggerFlush();
            float taken = tracker.GetStatValue("SequencedCollectible.Lucky.0");
            var stat = ScriptableObject.CreateInstance<SequencedCollectibleStatEventAsset>();
            stat.SequencedStatEvent = new SequencedCollectibleStatEvent(SequencedCollectibleStatEvent.SequencedType.Lucky, 0, 1, "", "");
            var start = Scene.Trinket("Foxberry", TrinketType.Coin, 1);
            start.IgnorePermanence = true; // the berry that starts the run is put back after a failed run, never remembered
            var reward = Scene.Object("Reward");
            var challenge = Scene.Object("Challenge").AddComponent<TimedSequenceChallenge>();
            // The fairies sit at z = 2, 4 and 6, two units apart along the challenge.
            for (int i = 1; i <= 3; i++) Fairy("Fairy" + i, challenge.transform, new Vector3(0f, 0f, 2f * i), stat);
            challenge.TriggeringObject = start.gameObject;
            challenge.Reward = reward;
            Scene.Set(challenge, "SequenceItems", new List<GameObject>());
            Scene.Set(challenge, "_triggerToSendOnStart", "berries_start");
            Scene.Set(challenge, "_triggerToSendOnEnd", "berries_end");
            var listener = Scene.Object("Listener").AddComponent<MonoBehaviourProbe>();
            listener.gameObject.SetActive(true);
            int started = 0, ended = 0;
            SharedTrigger.Listen(listener, () => started++, "berries_start");
            SharedTrigger.Listen(listener, () => ended++, "berries_end");
            challenge.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            // Three berries 2 apart: they show a quarter second apart, then a second of grace (a quarter per unit).
            Assert.Equal(0.75f, challenge.ActivationDuration, 3);
            Assert.Equal(1f, challenge.GracePeriodAfterActivationComplete, 3);
            Assert.False(reward.activeSelf);
            // Nothing is shown before the berry is taken.
            Assert.All(Items(challenge), b => Assert.False(b.activeSelf));

            Scene.Swipe(start);
            EngineLoop.RunFrames(2);
            Assert.Equal(1, started);
            // After two frames (0.04 s) only the first fairy is up; they appear at 0, 0.25 and 0.5
            // s.
            Assert.True(Items(challenge)[0].activeSelf);
            Assert.False(Items(challenge)[2].activeSelf);
            EngineLoop.RunFrames(30);
            // Thirty-two frames is 0.64 s, which is past the third fairy's 0.5 s.
            Assert.All(Items(challenge), b => Assert.True(b.activeSelf));
            touch(Items(challenge)[0]);
            EngineLoop.RunFrames(1);
            // The Unity equality check is true for a destroyed object.
            Assert.True(Items(challenge)[0] == null, "a touched fairy is collected");

            // Sixty frames is 1.2 s, which is past the 0.75 s of showing plus the 1 s of grace
            // counted from the swipe.
            EngineLoop.RunFrames(60); // time runs out: the berries are put back hidden and a new foxberry waits
            Assert.Equal(1, ended);
            Assert.False(reward.activeSelf);
            Assert.Equal(3, Items(challenge).FindAll(b => b != null && !b.activeSelf).Count);
            Assert.True(challenge.TriggeringObject != null && challenge.TriggeringObject.activeSelf);

            // One more frame, so the new berry is ready before it is swiped.
            EngineLoop.RunFrames(1);
            Scene.Swipe(challenge.TriggeringObject.GetComponent<Trinket>());
            // Forty-five frames is 0.9 s, so all three fairies are up before they are touched.
            EngineLoop.RunFrames(45);
            Assert.Equal(2, started);
            Items(challenge).ForEach(touch);
            EngineLoop.RunFrames(10);
            Assert.Equal(2, ended);
            Assert.True(reward.activeSelf);
            // The Unity null check shows that the challenge is destroyed once a run is complete.
            Assert.True(challenge == null);
            tracker.TriggerFlush();
            // One fairy from the failed run plus three from the full run give four.
            Assert.Equal(taken + 4, tracker.GetStatValue("SequencedCollectible.Lucky.0")); // each fairy taken posts its stat
            Object.Destroy(player.gameObject);
            EngineLoop.RunFrames(1);
        }

        // A Tesla grid as its scene holds it: a row of nodes running north (grid -X), each with its tile, the goal at
        // the far end, and the spline prefab the grid lays along each row.
        static TeslaGridNode[] TeslaRow(TeslaGrid grid, int count)
        {
            var nodes = new TeslaGridNode[count];
            for (int i = 0; i < count; i++)
            {
                // Nodes sit at x = 0, −5, −10 and −15, so each step north is five units along −X.
                nodes[i] = Scene.Object("Node" + i, grid.transform, new Vector3(-5f * i, 0f, 0f)).AddComponent<TeslaGridNode>();
                nodes[i].MyGrid = grid;
                Scene.Object("Tile", nodes[i].transform).AddComponent<MeshRenderer>().gameObject.SetActive(true);
            }
            // Each pair is linked both ways: a node's north neighbour has it as its south
            // neighbour.
            for (int i = 1; i < count; i++)
            {
                nodes[i].SouthNeighbor = nodes[i - 1];
                nodes[i - 1].NorthNeighbor = nodes[i];
            }
            var splinePrefab = new GameObject("SplinePrefab");
            splinePrefab.AddComponent<Spline>();
            splinePrefab.AddComponent<SplineMesh>();
            // Kept inactive, so that it is only a template for the grid to copy.
            splinePrefab.SetActive(false);
            Scene.Set(grid, "_splinePrefab", splinePrefab);
            // Set after the neighbours are linked, as a list of all the nodes in row order.
            grid.AllNodes = new List<TeslaGridNode>(nodes);
            return nodes;
        }

        static TeslaGridPawn TeslaPawn(TeslaGrid grid, TeslaGridNode node)
        {
            var go = Scene.Object("Pawn", null, node.transform.position);
            go.AddComponent<LocalEvents>();
            // The pawn's own obstruction; the test expects the node under the pawn to count as
            // obstructed while the node it left does not.
            Scene.Set(go.AddComponent<TeslaObstruction>(), "_obstructWhenEnabled", false);
            // How fast the pawn moves along the row's spline.
            go.AddComponent<PlayfulSplineAnimator>().Speed = 10f;
            var pawn = go.AddComponent<TeslaGridPawn>();
            Scene.Set(pawn, "_myGrid", grid);
            Scene.Set(pawn, "_myNode", node);
            return pawn;
        }

        static void SwipeTowards(Component target, Vector3 direction)
        {
            // Sends the swipe straight to the target's events with the given direction; the other
            // arguments stay fixed for every swipe in this file.
            target.SendEvent(new SwipeInteractionEvent(target, null, 1, 0, direction, 1f, 1f, null, null, false));
        }

        [Fact]
        public void TeslaPawnSlidesToTheLastFreeNodeAndTheGridIsSolvedOnceEveryGoalIsHeld()
        {
            Scene.Enter(Scene.Level);
            var grid = Scene.Object("Grid").AddComponent<TeslaGrid>();
            Scene.Set(grid, "_completionTrigger", "tesla_solved");
            var nodes = TeslaRow(grid, 4);
            nodes[3].IsGoalNode = true;
            grid.Goals.Add(nodes[3]);
            var pawn = TeslaPawn(grid, nodes[0]);
            var gate = Scene.Object("Gate").AddComponent<TeslaObstruction>();
            // The gate blocks the goal node while it is active.
            Scene.Set(gate, "_obstructedNode", nodes[3]);
            int solved = 0;
            var listener = new GameObject("Listener").AddComponent<MonoBehaviourProbe>();
            SharedTrigger.Listen(listener, () => solved++, "tesla_solved");
            foreach (var node in nodes) node.gameObject.SetActive(true);
            // The nodes are activated first, then the grid, the pawn and the gate.
            foreach (var go in new[] { grid.gameObject, pawn.gameObject, gate.gameObject }) go.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Same(nodes[0].NorthSouthSpline, nodes[3].NorthSouthSpline); // one spline runs along the row

            // −X is north; the 0.3 sideways part is ignored, and the pawn slides from node 0
            // through node 1 and stops at node 2 (x = −10), because node 3 is gated.
            SwipeTowards(pawn, new Vector3(-1f, 0f, 0.3f)); // nearest to north: slides on until the gated goal
            EngineLoop.RunFrames(60);
            Assert.Equal(-10f, pawn.transform.position.x, 1);
            Assert.True(nodes[2].Obstructed && !nodes[0].Obstructed);
            SwipeTowards(pawn, Vector3.forward); // east: no track runs that way
            EngineLoop.RunFrames(20);
            Assert.Equal(-10f, pawn.transform.position.x, 1);
            // The goal is still empty, so the grid is not complete.
            Assert.False(grid.IsComplete());

            // Turning the gate off frees node 3 for the next swipe.
            gate.gameObject.SetActive(false);
            SwipeTowards(pawn, Vector3.left);
            EngineLoop.RunFrames(30);
            // The pawn reaches node 3 at x = −15, which is the only goal, so the grid is complete.
            Assert.Equal(-15f, pawn.transform.position.x, 1);
            Assert.True(nodes[3].IsSatisfied);
            Assert.True(grid.IsComplete());
            // The completion trigger is sent once.
            Assert.Equal(1, solved);

            SwipeTowards(pawn, Vector3.right); // a solved grid takes no more moves
            EngineLoop.RunFrames(30);
            Assert.Equal(-15f, pawn.transform.position.x, 1);
            Assert.Equal(1, solved);
        }

        [Fact]
        public void BalloonDashTakesThePlayerAboardAndAHitInTheLastTenSecondsStillWins()
        {
            Scene.Enter(Scene.Level);
            var player = Scene.Player(new Vector3(6f, 0f, 4f));
            var minigame = Scene.Object("Minigame").AddComponent<MinigameManager>();
            // With 10.5 s, the timer is under ten seconds at the moment of the hit.
            Scene.Set(minigame, "_minigameDuration", 10.5f);
            // An empty end trigger; the result is read from the global event instead.
            Scene.Set(minigame, "_endMinigameTriggerToSend", "");
            minigame.gameObject.SetActive(true);
            var balloon = Scene.Object("Balloon", null, new Vector3(0f, 20f, 0f));
            var basket = Scene.Object("Basket", balloon.transform);
            basket.SetActive(true);
            balloon.AddComponent<BalloonDashMotor>();
            var dash = balloon.AddComponent<BalloonDashController>();
            Scene.Set(dash, "_basketLuckyTransform", basket.transform);
            // Null until the minigame-over event arrives, so a game that has not ended fails the
            // check.
            MinigameManager.MinigameEndResult? result = null;
            GlobalEvents.Node.RegisterEventHandler<MinigameManager.MinigameOverEvent>(e => result = e.Result);
            balloon.SetActive(true);
            EngineLoop.RunFrames(5);
            Assert.Same(basket.transform, player.transform.parent); // the player rides in the basket
            Assert.Equal(new Vector3(6f, 20f, 4f), balloon.transform.position); // the balloon takes off where the player spawned

            EngineLoop.RunFrames(50); // 9.4 s left
            // A hit with about 9.4 s left is still counted as a win.
            dash.SendEvent(new DamageInteractionEvent(minigame));
            Assert.Equal(MinigameManager.MinigameEndResult.Win, result);
            Object.Destroy(player.gameObject);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void ABrokenCrateSpillsItsRingOfShimmersWhichCountAsCoinsWhenTaken()
        {
            Scene.Enter(Scene.Level);
            var spill = ScriptableObject.CreateInstance<PickupSpawnData>();
            Scene.Set(spill, "_spawnType", PickupSpawnData.SpawnType.Prefab);
            Scene.Set(spill, "_prefab", Resources.Load<GameObject>("Prefabs/Pickups/CollectableStar"));
            Scene.Set(spill, "_pattern", PickupSpawnData.SpawnPattern.Ring);
            // Four pickups in a ring, delivered over 0.2 s.
            Scene.Set(spill, "_spawnCount", 4);
            Scene.Set(spill, "_deliveryDuration", 0.2f);
            var crate = Scene.Object("Crate", null, new Vector3(0f, 0f, 10f)).AddComponent<SpawnPickupOnDestroy>();
            Scene.Set(crate, "_pickupSpawnData", spill);
            Scene.Set(crate, "_randomizeRotation", false);
            crate.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);
            // No pickups exist before the crate is destroyed.
            Assert.Empty(Object.FindObjectsOfType<Trinket>());

            Object.Destroy(crate.gameObject); // smashed
            // Fifteen frames is 0.3 s, which is past the 0.2 s delivery.
            EngineLoop.RunFrames(15); // the shimmers bloop in one after another
            var shimmers = Object.FindObjectsOfType<Trinket>();
            Assert.Equal(4, shimmers.Length);
            // Each shimmer lands two units from the crate's spot.
            Assert.All(shimmers, s => Assert.Equal(2f, Vector3.Distance(s.transform.position, new Vector3(0f, 0f, 10f)), 3));
            // Spawned shimmers are not remembered between visits.
            Assert.All(shimmers, s => Assert.True(s.IgnorePermanence));

            var coins = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins;
            int before = coins.GetIntValue();
            foreach (var shimmer in shimmers) Scene.Swipe(shimmer);
            EngineLoop.RunFrames(1);
            // Four shimmers taken add four to the level's coin total.
            Assert.Equal(before + 4, coins.GetIntValue());
            Assert.Empty(Object.FindObjectsOfType<Trinket>());
        }

        [Fact]
        public void TeleportBlockPullsThePlayerInThenWarpsItToTheTargetWithItsCollidersOffMeanwhile()
        {
            Scene.Enter(Scene.Level);
            var player = Scene.Player(new Vector3(1f, 0f, 0f));
            var target = Scene.Object("Target", null, new Vector3(30f, 5f, 0f));
            target.AddComponent<BoxCollider>();
            var block = Scene.Object("Block", null, new Vector3(0f, 0f, 0f));
            var blockCollider = block.AddComponent<BoxCollider>();
            block.AddComponent<LocalEvents>();
            var teleport = block.AddComponent<TeleportBlock>();
            Scene.Set(teleport, "_target", target.transform);
            foreach (var go in new[] { target, block }) go.SetActive(true);
            EngineLoop.RunFrames(2);

            // The up normal means the player landed on top of the block.
            teleport.SendEvent(new PlayerCollisionEvent(player, blockCollider, Vector3.up)); // the player lands on it
            EngineLoop.RunFrames(30); // pulled onto the block while the screen goes dark
            // Both the block's and the target's colliders are off during the teleport.
            Assert.False(blockCollider.enabled || target.GetComponent<BoxCollider>().enabled);
            // After thirty frames (0.6 s), the player has been pulled to the block's x of 0.
            Assert.Equal(0f, player.transform.position.x, 1);
            EngineLoop.RunFrames(50);
            // The target is at (30, 5, 0), and the ranges allow for where the player lands.
            Assert.InRange(player.transform.position.x, 29f, 31f);
            Assert.InRange(player.transform.position.y, 4f, 8f);
            EngineLoop.RunFrames(60); // a short while after landing the blocks take the player again, in full light
            // Both colliders come back on and the fade has cleared.
            Assert.True(blockCollider.enabled && target.GetComponent<BoxCollider>().enabled);
            Assert.False(GlobalFadeController.IsPartiallyFadedOut);
            Object.Destroy(player.gameObject);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void ATeleportPlatformWithNoTargetEndsItsTeleportInFullLight()
        {
            Scene.Enter(Scene.Level);
            var player = Scene.Player();
            var pad = Scene.Object("TeleportPad");
            pad.AddComponent<BoxCollider>().isTrigger = true;
            pad.AddComponent<TeleportPlatform>();
            Scene.Activate(pad);
            EngineLoop.RunFrames(2);

            pad.SendMessage("OnTriggerEnter", player.BodyCollider);
            // Teleporting starts on the very frame of the contact.
            Assert.True(global::Game.Teleporting);
            // One hundred fifty frames is 3 s, and with no target the teleport still ends and the
            // fade clears.
            EngineLoop.RunFrames(150);
            Assert.False(global::Game.Teleporting || GlobalFadeController.IsPartiallyFadedOut);
            Object.Destroy(player.gameObject);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void AVolumeInsideAnotherStillSwitchesOnWhenThePlayerEntersBothInOneFrame()
        {
            Scene.Enter(Scene.Level);
            var player = Scene.Player();
            var cave = Scene.Object("Cave");
            cave.AddComponent<LocalEvents>(); // one event node for the cave and what it holds, as its prefab has
            var lantern = Scene.Object("LanternVolume", cave.transform);
            var volumes = new[] { cave, lantern };
            foreach (var go in volumes)
            {
                go.AddComponent<BoxCollider>().isTrigger = true;
                // Each volume gets its own light under the cave, which starts inactive.
                go.AddComponent<ToggleOnPlayerPresence>().ToActivate = Scene.Object(go.name + "Light", cave.transform);
            }
            // The lantern is active on its own, so it is enabled together with the cave when the
            // cave is activated.
            lantern.SetActive(true);
            Scene.Activate(cave);
            EngineLoop.RunFrames(2);

            // The player drops into the cave right by the lantern: the engine reports both contacts, each to both sides.
            foreach (var go in volumes)
            {
                player.SendMessage("OnTriggerEnter", go.GetComponent<Collider>());
                go.SendMessage("OnTriggerEnter", player.BodyCollider);
            }
            foreach (var go in volumes)
                Assert.True(go.GetComponent<ToggleOnPlayerPresence>().ToActivate.activeSelf);
            Object.Destroy(cave);
            Object.Destroy(player.gameObject);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void APlayerFallingOffTheLevelComesBackAtTheWaypointNearestWhereItLastStood()
        {
            Scene.Enter(Scene.Level);
            var player = Scene.Player();
            foreach (var x in new[] { 45f, 60f })
            {
                var waypoint = Scene.Object("Waypoint", null, new Vector3(x, 0f, 0f));
                waypoint.AddComponent<RespawnWaypoint>();
                waypoint.SetActive(true);
            }
            EngineLoop.RunFrames(2);
            // Warped to x = 40, which the test treats as the place the player last stood.
            player.Warp(new Vector3(40f, 0f, 0f), true, false); // last stood here
            EngineLoop.RunFrames(2);
            // Three hearts, so the loss of one can be counted.
            player.Health.MaxHealth = player.Health.CurrentHealth = 3;

            // Five units below the level's death height.
            player.transform.position = new Vector3(40f, GameConfiguration.Instance.ActiveLevelSettings.DeathY - 5f, 0f);
            EngineLoop.RunFrames(120);
            // The waypoint at x = 45 is 5 away from x = 40, while the one at x = 60 is 20 away, so
            // the player comes back at 45.
            Assert.Equal(new Vector3(45f, 0f, 0f), player.transform.position);
            Assert.Equal(2, player.Health.CurrentHealth); // the fall costs a heart
            Object.Destroy(player.gameObject);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void AllFiveLuckyLettersAndThreeHundredCoinsEachEarnTheLevelsCloverOnce()
        {
            Scene.Enter(Scene.Level);
            var listener = Scene.Object("Listener").AddComponent<MonoBehaviourProbe>();
            listener.gameObject.SetActive(true);
            int letterClovers = 0, coinClovers = 0;
            SharedTrigger.Listen(listener, () => letterClovers++, TrinketRewardManager.LuckyLettersCloverCollectTrigger);
            SharedTrigger.Listen(listener, () => coinClovers++, TrinketRewardManager.CoinCloverCollectTrigger);
            // Earlier tests may already have earned these clovers, so each check below compares
            // against the state read here.
            bool hadLetters = TrinketRewardManager.HasCollected(CollectionStatusType.AllLettersClover);
            bool hadCoins = TrinketRewardManager.HasCollected(CollectionStatusType.CoinCountClover);
            var letters = new Trinket[5];
            for (int i = 0; i < 5; i++) letters[i] = Scene.Trinket("Letter" + i, TrinketType.LuckLetter, i);
            // Brings the level's coins to 299; for example, with 120 already collected, the purse
            // is worth 179, and the one coin after it makes 300.
            var purse = Scene.Trinket("Purse", TrinketType.Coin, 299 - SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue());
            var coin = Scene.Trinket("Coin", TrinketType.Coin, 1);
            EngineLoop.RunFrames(1);

            for (int i = 0; i < 4; i++) Scene.Swipe(letters[i]);
            Assert.True(TrinketRewardManager.HasCollected(CollectionStatusType.LuckyLetterK));
            // Four letters leave the all-letters clover as it was.
            Assert.Equal(hadLetters, TrinketRewardManager.HasCollected(CollectionStatusType.AllLettersClover));
            Scene.Swipe(letters[4]);
            Assert.True(TrinketRewardManager.HasCollected(CollectionStatusType.AllLettersClover));
            // The clover trigger is sent once, and only if the clover had not been earned before.
            Assert.Equal(hadLetters ? 0 : 1, letterClovers);

            Scene.Swipe(purse);
            // 299 coins leave the coin clover as it was.
            Assert.Equal(hadCoins, TrinketRewardManager.HasCollected(CollectionStatusType.CoinCountClover));
            Scene.Swipe(coin);
            Assert.True(TrinketRewardManager.HasCollected(CollectionStatusType.CoinCountClover));
            Assert.Equal(hadCoins ? 0 : 1, coinClovers);
            var more = Scene.Trinket("Coin2", TrinketType.Coin, 1);
            EngineLoop.RunFrames(1);
            Scene.Swipe(more); // past the mark the clover is not given again
            Assert.Equal(hadCoins ? 0 : 1, coinClovers);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void OrbitingShimmersAppearOneByOneCircleTheirCentreAndTheRingGoesOutWhenAllAreTaken()
        {
            Scene.Enter(Scene.Level);
            var player = Scene.Player(new Vector3(0f, 0f, 3f)); // close by
            var ring = Scene.Object("Ring", null, new Vector3(0f, 1f, 0f)).AddComponent<OrbitingPickups>();
            ring.SpawnPrefab = Resources.Load<GameObject>("Prefabs/Pickups/CollectableStar");
            ring.Speed = 90f;
            // The ring's default count is four shimmers.
            Assert.Equal(4, ring.ShimmerSpawnCount);
            ring.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            var shimmers = ring.GetComponentsInChildren<Trinket>(true);
            Assert.Equal(4, shimmers.Length);
            // Only the first shimmer is shown at the start.
            Assert.Equal(1, System.Array.FindAll(shimmers, s => s.gameObject.activeSelf).Length);
            // Every shimmer sits two units from the ring's centre, including the hidden ones.
            Assert.All(shimmers, s => Assert.Equal(2f, Vector3.Distance(s.transform.position, ring.transform.position), 3));
            var first = shimmers[0].transform.position;
            EngineLoop.RunFrames(80); // all four shown, each a quarter turn on
            Assert.All(shimmers, s => Assert.True(s.gameObject.activeSelf));
            Assert.All(shimmers, s => Assert.Equal(2f, Vector3.Distance(s.transform.position, ring.transform.position), 2));
            // After 1.64 s at a speed of 90, the first shimmer has moved more than one unit around
            // the circle.
            Assert.True(Vector3.Distance(first, shimmers[0].transform.position) > 1f);

            foreach (var shimmer in shimmers) Scene.Swipe(shimmer);
            EngineLoop.RunFrames(3);
            // The ring turns itself off once its last shimmer is taken.
            Assert.False(ring.gameObject.activeSelf);
            Object.Destroy(player.gameObject);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void RespawnControllerBringsItsObjectBackHomeAfterItIsBrokenOrLeftAwayTooLong()
        {
            Scene.Enter(Scene.Level);
            var player = Scene.Player(new Vector3(50f, 0f, 0f));
            var egg = Scene.Object("Egg", null, new Vector3(5f, 0f, 0f));
            egg.AddComponent<Rigidbody>();
            var respawn = egg.AddComponent<Playful.SuperLucky.Gameplay.Interactables.RespawnController>();
            // Not a prefab, so the egg in the scene is what the controller respawns.
            Scene.Set(respawn, "_isPrefab", false);
            Scene.Set(respawn, "_gameObjectReference", egg);
            Scene.Set(respawn, "_respawnInterval", 1f);
            Scene.Set(respawn, "_respawnDelay", 0.5f);
            Scene.Set(respawn, "_lifetimeAwayFromHome", 2f);
            Scene.Set(respawn, "_sendTriggerOnRespawn", "egg_respawned");
            // Each time, the controller makes a copy named Sparkle(Clone), which the counter below
            // looks for.
            Scene.Set(respawn, "_spawnEffectPrefab", Scene.Object("Sparkle")); // shown at home before the egg comes back
            // Counts the copies, including inactive ones.
            int Sparkles() { int n = 0; foreach (var go in Object.FindObjectsOfType<GameObject>(true)) if (go.name == "Sparkle(Clone)") n++; return n; }
            Scene.Activate(egg);
            var listener = Scene.Object("Listener").AddComponent<MonoBehaviourProbe>();
            listener.gameObject.SetActive(true);
            int respawned = 0;
            SharedTrigger.Listen(listener, () => respawned++, "egg_respawned");
            EngineLoop.RunFrames(2);
            var home = egg.transform.parent; // the egg now sits in a controller of its own
            // The controller moves the egg under a parent named after it.
            Assert.Equal("Egg Respawn Controller", home.name);

            Object.Destroy(egg); // broken
            EngineLoop.RunFrames(50);
            // Fifty frames (1 s) after the break, the home parent is still empty.
            Assert.Equal(0, home.childCount);
            EngineLoop.RunFrames(10);
            // By 1.2 s the sparkle is shown at home.
            Assert.Equal(1, Sparkles());
            EngineLoop.RunFrames(20); // an interval and a delay later, a new egg scales in at home
            // At 1.6 s, which is past 1 s of interval plus 0.5 s of delay, a new egg is home and
            // the sparkle is gone.
            Assert.Equal(1, home.childCount);
            Assert.Equal(0, Sparkles());
            var second = home.GetChild(0);
            Assert.Equal(new Vector3(5f, 0f, 0f), second.position);

            second.position = new Vector3(15f, 0f, 0f); // knocked away and left there
            // Ninety frames is 1.8 s, which is still under the two seconds the egg may stay away.
            EngineLoop.RunFrames(90);
            Assert.True(second != null);
            Assert.Equal(0, respawned);
            EngineLoop.RunFrames(40); // two seconds away: it goes, and the next comes back home
            // At 2.6 s the egg has been away too long, and the respawn trigger has been sent.
            Assert.True(respawned > 0);
            EngineLoop.RunFrames(120);
            Assert.True(second == null);
            // After 2.4 s more, the moved egg is destroyed and its replacement sits at (5, 0, 0).
            Assert.Equal(1, home.childCount);
            Assert.Equal(new Vector3(5f, 0f, 0f), home.GetChild(0).position);
            Object.Destroy(player.gameObject);
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void ASwitchThrownBeforeALostLifeIsThrownAgainOnTheRestartButAFreshStartForgetsIt()
        {
            int opened = 0;
            // Runs on every load of the level, building a new lever and door each time, and each
            // door adds to the same count.
            System.Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> level = (scene, mode) =>
            {
                if (scene.name != Scene.Level) return;
                var lever = Scene.Object("Lever");
                lever.AddComponent<Playful.SuperLucky._Old.Checkpoint.Resettable>();
                var sw = lever.AddComponent<ResettableTriggerSwitch>();
                sw.TriggerNameSwitchOn = "lever_on";
                sw.TriggerToSendSwitchOn = "door_open";
                Scene.Activate(lever);
                var door = Scene.Object("Door").AddComponent<MonoBehaviourProbe>();
                door.gameObject.SetActive(true);
                SharedTrigger.Listen(door, () => opened++, "door_open");
            };
            // Hooked before entering the level, so the first load builds the lever too.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += level;
            try
            {
                Scene.Enter(Scene.Level);
                EngineLoop.RunFrames(2);
                Assert.Equal(0, opened);
                // The switch itself is passed as the trigger's context.
                SharedTrigger.Send(Object.FindObjectOfType<ResettableTriggerSwitch>(), "lever_on");
                EngineLoop.RunFrames(1);
                Assert.Equal(1, opened);

                Scene.Enter(Scene.Level, GameHook.LoadType.LifeLost); // the player dies and the level restarts
                EngineLoop.RunFrames(2);
                // After a lost life, the new switch is thrown again, so the new door opens and the
                // count reaches two.
                Assert.Equal(2, opened); // the restarted switch is thrown again, opening the new door

                Scene.Enter(Scene.Level); // a fresh start of the level
                EngineLoop.RunFrames(2);
                // A fresh start forgets the switch, so the count stays at two.
                Assert.Equal(2, opened);
            }
            finally
            {
                // Removed in finally, so later loads of the level never build these objects.
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= level;
            }
        }

        [Fact]
        public void ATreeDropsAShimmerOnTheFirstSwipeThenEveryThirdUntilItsTwoAreGiven()
        {
            Scene.Enter(Scene.Level);
            var drop = ScriptableObject.CreateInstance<PickupSpawnData>();
            Scene.Set(drop, "_spawnType", PickupSpawnData.SpawnType.Prefab);
            Scene.Set(drop, "_prefab", Resources.Load<GameObject>("Prefabs/Pickups/CollectableStar"));
            var tree = Scene.Object("Tree");
            tree.AddComponent<Rigidbody>();
            var shake = tree.AddComponent<SpawnPickupOnTailSwipe>();
            Scene.Set(shake, "_pickupSpawnData", drop);
            Scene.Set(shake, "_timesToSpawn", 2);
            Scene.Set(shake, "_spawnEveryXSwipes", 3);
            // With the first-swipe override on, the first swipe drops a shimmer even though it is
            // not a third swipe.
            Scene.Set(shake, "_spawnFirstOverride", true);
            Scene.Activate(tree);
            EngineLoop.RunFrames(1);

            var shimmers = new List<int>();
            // Eight swipes, counting the shimmers after each one.
            for (int i = 0; i < 8; i++)
            {
                Scene.Swipe(shake);
                EngineLoop.RunFrames(2);
                shimmers.Add(Object.FindObjectsOfType<Trinket>().Length);
            }
            // Swipe 1 drops one shimmer (the override), swipe 4 is the third after it and drops
            // the second, and then the limit of two stops any more.
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 2, 2, 2 }, shimmers);
        }
    }
}
