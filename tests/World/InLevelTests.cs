using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Minigames.Tesla;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using Playful.Unity.Animation;
using Playful.Unity.Events;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    [Collection("Game World")]
    public class InLevelTests
    {
        public InLevelTests()
        {
            GameBoot.Ensure();
        }

        static List<GameObject> Items(TimedSequenceChallenge challenge)
        {
            return (List<GameObject>)Scene.Get(challenge, "SequenceItems");
        }

        [Fact]
        public void TimedSequenceStartsWhenItsBerryIsTakenFailsWhenTimeRunsOutAndRewardsACompleteRun()
        {
            Scene.Enter(Scene.Level);
            var start = Scene.Trinket("Foxberry", TrinketType.Coin, 1);
            start.IgnorePermanence = true; // the berry that starts the run is put back after a failed run, never remembered
            var reward = Scene.Object("Reward");
            var challenge = Scene.Object("Challenge").AddComponent<TimedSequenceChallenge>();
            for (int i = 1; i <= 3; i++) Scene.Trinket("Berry" + i, TrinketType.Coin, 1, RecordPermanence.Level, challenge.transform, new Vector3(0f, 0f, 2f * i));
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
            Assert.All(Items(challenge), b => Assert.False(b.activeSelf));

            Scene.Swipe(start);
            EngineLoop.RunFrames(2);
            Assert.Equal(1, started);
            Assert.True(Items(challenge)[0].activeSelf);
            Assert.False(Items(challenge)[2].activeSelf);
            EngineLoop.RunFrames(30);
            Assert.All(Items(challenge), b => Assert.True(b.activeSelf));
            Scene.Swipe(Items(challenge)[0].GetComponent<Trinket>());

            EngineLoop.RunFrames(60); // time runs out: the berries are put back hidden and a new foxberry waits
            Assert.Equal(1, ended);
            Assert.False(reward.activeSelf);
            Assert.Equal(3, Items(challenge).FindAll(b => b != null && !b.activeSelf).Count);
            Assert.True(challenge.TriggeringObject != null && challenge.TriggeringObject.activeSelf);

            EngineLoop.RunFrames(1);
            Scene.Swipe(challenge.TriggeringObject.GetComponent<Trinket>());
            EngineLoop.RunFrames(45);
            Assert.Equal(2, started);
            foreach (var berry in Items(challenge)) Scene.Swipe(berry.GetComponent<Trinket>());
            EngineLoop.RunFrames(10);
            Assert.Equal(2, ended);
            Assert.True(reward.activeSelf);
            Assert.True(challenge == null);
        }

        // A Tesla grid as its scene holds it: a row of nodes running north (grid -X), each with its tile, the goal at
        // the far end, and the spline prefab the grid lays along each row.
        static TeslaGridNode[] TeslaRow(TeslaGrid grid, int count)
        {
            var nodes = new TeslaGridNode[count];
            for (int i = 0; i < count; i++)
            {
                nodes[i] = Scene.Object("Node" + i, grid.transform, new Vector3(-5f * i, 0f, 0f)).AddComponent<TeslaGridNode>();
                nodes[i].MyGrid = grid;
                Scene.Object("Tile", nodes[i].transform).AddComponent<MeshRenderer>().gameObject.SetActive(true);
            }
            for (int i = 1; i < count; i++)
            {
                nodes[i].SouthNeighbor = nodes[i - 1];
                nodes[i - 1].NorthNeighbor = nodes[i];
            }
            var splinePrefab = new GameObject("SplinePrefab");
            splinePrefab.AddComponent<Spline>();
            splinePrefab.AddComponent<SplineMesh>();
            splinePrefab.SetActive(false);
            Scene.Set(grid, "_splinePrefab", splinePrefab);
            grid.AllNodes = new List<TeslaGridNode>(nodes);
            return nodes;
        }

        static TeslaGridPawn TeslaPawn(TeslaGrid grid, TeslaGridNode node)
        {
            var go = Scene.Object("Pawn", null, node.transform.position);
            go.AddComponent<LocalEvents>();
            Scene.Set(go.AddComponent<TeslaObstruction>(), "_obstructWhenEnabled", false);
            go.AddComponent<PlayfulSplineAnimator>().Speed = 10f;
            var pawn = go.AddComponent<TeslaGridPawn>();
            Scene.Set(pawn, "_myGrid", grid);
            Scene.Set(pawn, "_myNode", node);
            return pawn;
        }

        static void SwipeTowards(Component target, Vector3 direction)
        {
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
            Scene.Set(gate, "_obstructedNode", nodes[3]);
            int solved = 0;
            var listener = new GameObject("Listener").AddComponent<MonoBehaviourProbe>();
            SharedTrigger.Listen(listener, () => solved++, "tesla_solved");
            foreach (var node in nodes) node.gameObject.SetActive(true);
            foreach (var go in new[] { grid.gameObject, pawn.gameObject, gate.gameObject }) go.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Same(nodes[0].NorthSouthSpline, nodes[3].NorthSouthSpline); // one spline runs along the row

            SwipeTowards(pawn, new Vector3(-1f, 0f, 0.3f)); // nearest to north: slides on until the gated goal
            EngineLoop.RunFrames(60);
            Assert.Equal(-10f, pawn.transform.position.x, 1);
            Assert.True(nodes[2].Obstructed && !nodes[0].Obstructed);
            SwipeTowards(pawn, Vector3.forward); // east: no track runs that way
            EngineLoop.RunFrames(20);
            Assert.Equal(-10f, pawn.transform.position.x, 1);
            Assert.False(grid.IsComplete());

            gate.gameObject.SetActive(false);
            SwipeTowards(pawn, Vector3.left);
            EngineLoop.RunFrames(30);
            Assert.Equal(-15f, pawn.transform.position.x, 1);
            Assert.True(nodes[3].IsSatisfied);
            Assert.True(grid.IsComplete());
            Assert.Equal(1, solved);

            SwipeTowards(pawn, Vector3.right); // a solved grid takes no more moves
            EngineLoop.RunFrames(30);
            Assert.Equal(-15f, pawn.transform.position.x, 1);
            Assert.Equal(1, solved);
        }
    }
}
