/*
 * Runs three minigames through the engine loop. Each test builds its scene in code, sets private
 * fields with Scene.Set, and steps frames with EngineLoop. Physics contacts are not simulated:
 * gallery hits send a DamageInteractionEvent to the target's collider, and waypoints and the
 * marble socket get OnTriggerEnter through SendMessage. Outcomes are read back from a global
 * MinigameOverEvent handler or from SharedTrigger listeners that record trigger names in the order
 * they fire. The constructor calls EngineLoop.Reset() before each test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Playful.SuperLucky.Gameplay.Minigames;
using Playful.SuperLucky.Gameplay.Minigames.CarnivalRace;
using Playful.SuperLucky.Gameplay.Minigames.Marble;
using SuperLucky.Gameplay.Minigames.Marble;
using Playful.SuperLucky.Gameplay.Minigames.ShootingGallery;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Utilities;
using Playful.Events;
using Playful.Unity.Events;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class MinigameTests
    {
        public MinigameTests()
        {
            EngineLoop.Reset();
        }

        // A gallery target as its prefab holds it (a collider to hit, spark and flash particles), kept out of the way.
        static GameObject TargetPrefab(bool penalty)
        {
            var prefab = new GameObject(penalty ? "Penalty" : "Target");
            prefab.transform.position = new Vector3(0f, -1000f, 0f);
            prefab.AddComponent<BoxCollider>();
            var target = prefab.AddComponent<ShootingGalleryTarget>();
            Scene.Set(target, "_spark", Scene.Object("Spark", prefab.transform).AddComponent<ParticleSystem>());
            Scene.Set(target, "_flash", Scene.Object("Flash", prefab.transform).AddComponent<ParticleSystem>());
            target.IsPenalty = penalty;
            return prefab;
        }

        static void Pool(RandomPrefabPool pool, GameObject prefab)
        {
            // PoolItem is a private nested type of RandomPrefabPool, so the entry is created
            // through reflection. The one-element array with weight 1 leaves this prefab as the
            // only one the pool holds.
            Type itemType = typeof(RandomPrefabPool).GetNestedType("PoolItem", BindingFlags.NonPublic);
            var item = Activator.CreateInstance(itemType, true);
            Scene.Set(item, "_prefab", prefab);
            Scene.Set(item, "_weight", 1f);
            var items = Array.CreateInstance(itemType, 1);
            items.SetValue(item, 0);
            Scene.Set(pool, "_prefabPool", items);
        }

        static ShootingGalleryTarget[] LiveTargets(Transform row)
        {
            var targets = new List<ShootingGalleryTarget>();
            // Enumerating a Transform visits only its direct children, so only targets parented
            // straight to the row are listed. Children without a ShootingGalleryTarget are
            // skipped.
            foreach (Transform child in row)
            {
                var target = child.GetComponent<ShootingGalleryTarget>();
                if (target != null) targets.Add(target);
            }
            return targets.ToArray();
        }

        // A ball hit: the damage the ball's collision sends to the collider it struck.
        static void Hit(ShootingGalleryTarget target, Component ball)
        {
            target.GetComponent<Collider>().SendEvent(new DamageInteractionEvent(ball));
        }

        [Fact]
        public void ShootingGalleryRunsItsRoundsScoresHitsAndIsWonOnPoints()
        {
            GlobalEvents.Node.ToString(); // the scene's global event host
            var minigame = Scene.Object("Minigame").AddComponent<MinigameManager>();
            Scene.Set(minigame, "_endMinigameTriggerToSend", "");
            Scene.Set(minigame, "_minigameDuration", 6f); // a round clock that outlasts the gallery
            var gallery = Scene.Object("Gallery").AddComponent<ShootingGalleryManager>();
            Scene.Set(gallery, "_numRounds", 2);
            Scene.Set(gallery, "_roundDuration", 5f);
            Scene.Set(gallery, "_timeBetweenRounds", 1f);
            Scene.Set(gallery, "_pointsToWin", 20);
            var ammo = Scene.Object("Ammo").AddComponent<ShootingGalleryAmmoManager>();
            Scene.Set(ammo, "_startingAmmo", 5);
            var row = Scene.Object("Row");
            Pool(row.AddComponent<RandomPrefabPool>(), TargetPrefab(false));
            var spawner = row.AddComponent<ShootingGalleryTargetRowSpawner>();
            // Two empty slots make each round hold two targets, which the check after the
            // countdown confirms.
            Scene.Set(spawner, "_targetSlots", new[] { new ShootingGalleryTargetRowSpawner.TargetSlot(), new ShootingGalleryTargetRowSpawner.TargetSlot() });
            var ball = new GameObject("Ball").AddComponent<Rigidbody>();
            // Stays null until a MinigameOverEvent arrives, so the later asserts can tell whether
            // the gallery ended and with which result.
            MinigameManager.MinigameEndResult? result = null;
            GlobalEvents.Node.RegisterEventHandler<MinigameManager.MinigameOverEvent>(e => result = e.Result);
            foreach (var go in new[] { minigame.gameObject, gallery.gameObject, ammo.gameObject, row }) go.SetActive(true);

            EngineLoop.RunFrames(60); // the countdown, then round 1 with two targets
            Assert.Equal(1, gallery.RoundNumber);
            var targets = LiveTargets(row.transform);
            Assert.Equal(2, targets.Length);

            Hit(targets[0], ball);
            Hit(targets[0], ball); // a second hit on a dying target does not count
            // Only the first of the two hits counted, for 5 points.
            Assert.Equal(5, gallery.GetPointTotal());
            // Ammo started at 5 and now reads 6, so the counted hit gave one shot back and the
            // ignored second hit gave none.
            Assert.Equal(6, ammo.GetAmmoCount());

            Hit(targets[1], ball);
            EngineLoop.RunFrames(110); // both targets gone (a second after their hits): round 1 ends early, round 2 starts after the countdown
            Assert.Equal(2, gallery.RoundNumber);
            foreach (var target in LiveTargets(row.transform)) Hit(target, ball);
            EngineLoop.RunFrames(60); // the last round ends once its targets are gone, and with it the gallery

            // Two rounds of two slots give four counted hits. At the 5 points the first hit
            // scored, that makes 20, exactly _pointsToWin.
            Assert.Equal(20, gallery.GetPointTotal());
            Assert.Equal(MinigameManager.MinigameEndResult.Win, result);
            EngineLoop.RunFrames(100); // the clock running out afterwards does not end it again as a loss
            Assert.Equal(MinigameManager.MinigameEndResult.Win, result);
        }
    
        // A racer crossing a waypoint's trigger volume.
        static void Cross(CarnivalRaceWaypoint waypoint, Component racer)
        {
            // SendMessage calls the waypoint's OnTriggerEnter directly with the racer's collider,
            // so no physics step is needed.
            waypoint.SendMessage("OnTriggerEnter", racer.GetComponent<Collider>());
        }

        [Fact]
        public void CarnivalRaceCountsLapsOnlyThroughTheWaypointsInOrderAndNamesTheWinner()
        {
            var player = Scene.Player();
            var race = Scene.Object("Race").AddComponent<CarnivalRaceManager>();
            race.NumberOfLaps = 1;
            var waypoints = new CarnivalRaceWaypoint[3];
            // Waypoints sit 10 units apart along x, all parented to the race.
            for (int i = 0; i < 3; i++) waypoints[i] = Scene.Object("Waypoint" + i, race.transform, new Vector3(10f * i, 0f, 0f)).AddComponent<CarnivalRaceWaypoint>();
            for (int i = 0; i < 3; i++)
            {
                Scene.Set(waypoints[i], "_raceManager", race);
                // Each waypoint accepts only the one before it in the loop: 0 after 2, 1 after 0,
                // 2 after 1. From 2, crossing 0 (the finish line) counts. Crossing 2 straight
                // after 0 is refused, and the next crossing of 0 then no longer follows 2, so it
                // is refused too.
                Scene.Set(waypoints[i], "_acceptablePreviousWaypoints", new[] { waypoints[(i + 2) % 3] });
            }
            Scene.Set(waypoints[0], "_finishLine", true);
            var rivalGo = Scene.Object("Rival");
            rivalGo.AddComponent<SphereCollider>();
            var rival = rivalGo.AddComponent<CarnivalRacer>();
            rival.MyManager = race;
            Scene.Set(race, "_waypoints", waypoints);
            // The player is not in this list; its CarnivalRacer is read from the player object
            // after the first frame.
            Scene.Set(race, "_racers", new List<CarnivalRacer> { rival });
            Scene.Set(race, "_startTrigger", "race_start");
            Scene.Set(race, "_triggerToSendPlayer", "race_won");
            Scene.Set(race, "_triggerToSendOpponent", "race_lost");
            Scene.Set(race, "_lapEvents", new[] { new CarnivalRaceLapEvent { LapCount = 1, TriggerToSend = "final_lap" } });
            var sent = new List<string>();
            var listener = new GameObject("Listener").AddComponent<MonoBehaviourProbe>();
            // Each listener appends its own trigger name, so sent keeps the order in which the
            // race fires them.
            foreach (var name in new[] { "race_won", "race_lost", "final_lap" }) SharedTrigger.Listen(listener, () => sent.Add(name), name);
            foreach (var go in new[] { race.gameObject, rivalGo }) go.SetActive(true);
            foreach (var w in waypoints) w.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);
            var racer = player.GetComponent<CarnivalRacer>();
            Assert.Equal(2, racer.CurrentWaypointIndex); // parked on the last waypoint: the finish is next

            Cross(waypoints[0], player); // before the start nothing counts
            Assert.Equal(0, racer.CurrentLap);
            SharedTrigger.Send(race, "race_start");
            Cross(waypoints[0], player);
            Assert.Equal(1, racer.CurrentLap);
            Cross(waypoints[2], player); // a shortcut back to the line is not taken
            Cross(waypoints[0], player);
            Assert.Equal(1, racer.CurrentLap);
            // The rival's crossing sends nothing, as the two-name list checked below shows.
            Cross(waypoints[0], rival);
            Cross(waypoints[1], player);
            Cross(waypoints[2], player);
            Cross(waypoints[0], player);
            // With NumberOfLaps at 1, the player's pass of the line after the full 0, 1, 2 loop
            // wins. The lap event with LapCount 1 sends "final_lap" before "race_won".
            Assert.Equal(new[] { "final_lap", "race_won" }, sent);
            Assert.Same(racer, race.Winner);
            // Once won, the race stops and laps are reset, so the next race_start begins a new
            // race from the grid.
            Assert.False(race.RaceStarted);
            Assert.Equal(0, rival.CurrentLap); // everyone is back on the grid

            SharedTrigger.Send(race, "race_start");
            // The rival now runs the loop alone (line, 1, 2, line), which is enough to win and
            // sends race_lost.
            foreach (var i in new[] { 0, 1, 2, 0 }) Cross(waypoints[i], rival);
            Assert.Same(rival, race.Winner);
            Assert.Equal("race_lost", sent[sent.Count - 1]);
        }
    
        [Fact]
        public void MarbleSocketDrawsTheMarbleInHoldsItThenFiresItOutAndAOneUseSocketStaysSpent()
        {
            // Starts 0.6 past the cup on z and 0.3 off to the side. The draw-in brings it onto the
            // cup's axis.
            var player = Scene.Player(new Vector3(0.3f, 0f, 5.6f)); // the player rolls as the marble
            player.gameObject.AddComponent<SphereCollider>();
            var marble = player.gameObject.AddComponent<MarbleController>();
            var socket = Scene.Object("Socket").AddComponent<MarbleSocket>();
            var cup = Scene.Object("Cup", socket.transform, new Vector3(0f, 0f, 5f));
            var unused = Scene.Object("Unused", socket.transform);
            var used = Scene.Object("Used", socket.transform);
            unused.SetActive(true);
            Scene.Set(socket, "_socketPosition", cup.transform);
            // One-use: after firing, the used visual replaces the unused one and the socket takes
            // no further marble.
            Scene.Set(socket, "_onlyOneUse", true);
            Scene.Set(socket, "_unusedVisual", unused);
            Scene.Set(socket, "_usedVisual", used);
            Scene.Set(socket, "_marbleEnterTrigger", "marble_in");
            Scene.Set(socket, "_marbleExitTrigger", "marble_out");
            Scene.Set(socket, "_activationTrigger", "socket_fired");
            var sent = new List<string>();
            var listener = new GameObject("Listener").AddComponent<MonoBehaviourProbe>();
            foreach (var name in new[] { "marble_in", "marble_out", "socket_fired" }) SharedTrigger.Listen(listener, () => sent.Add(name), name);
            socket.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);

            // The cast passes a Collider, the parameter type OnTriggerEnter takes.
            socket.SendMessage("OnTriggerEnter", (Collider)player.GetComponent<SphereCollider>());
            EngineLoop.RunFrames(10); // drawn in at ten units a second to one radius in front of the cup, and held
            // The stop point is the cup at z 5 plus the default SphereCollider radius of 0.5,
            // giving 5.5.
            Assert.Equal(new Vector3(0f, 0f, 5.5f), player.transform.position);
            Assert.Equal(new[] { "marble_in" }, sent);
            // Kinematic while held, so physics does not move the marble out of the socket.
            Assert.True(marble.Body.isKinematic);

            GameBoot.RunUntil(() => sent.Count > 1, 30); // held for half a second, then fired along the cup's facing
            // The exit and activation triggers fire together, in that order, when the hold ends.
            Assert.Equal(new[] { "marble_in", "marble_out", "socket_fired" }, sent);
            Assert.False(marble.Body.isKinematic);
            // The speed is 10 along z, the cup's facing, since the cup has no rotation.
            Assert.Equal(10f, marble.Body.velocity.z, 3);
            Assert.True(used.activeSelf && !unused.activeSelf);

            // The marble is put back at the held position and given frames to settle, so the next
            // call tests a fresh entry into the spent socket.
            player.transform.position = new Vector3(0f, 0f, 5.5f);
            EngineLoop.RunFrames(20);
            socket.SendMessage("OnTriggerEnter", (Collider)player.GetComponent<SphereCollider>());
            EngineLoop.RunFrames(20);
            Assert.Equal(3, sent.Count); // a spent one-use socket takes no marble
        }
    }
}
