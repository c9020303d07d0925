using System.Collections.Generic;
using System.Linq;
using Playful.SuperLucky.LevelGeneration;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class LevelGenerationTests
    {
        public LevelGenerationTests()
        {
            EngineLoop.Reset();
            StaticData.Clear<DeckBasedLevelGenerator.PersistedGenerationData>();
        }

        // The level scene: a start platform whose exit edge the generator builds from, and the generator with
        // the card categories of the shipped Meadow socket.
        static DeckBasedLevelGenerator Level(int seed, int cards, float maxOpenSpace = 0f, GameObject endPiece = null)
        {
            var start = Scene.Object("Start");
            var exit = Scene.Object("StartExit", start.transform).AddComponent<SnapEdge>();
            exit.CanBeEntrance = false;
            var generator = Scene.Object("Generator").AddComponent<DeckBasedLevelGenerator>();
            var meadow = new List<string> { "Meadow" };
            Scene.Set(generator, "_platformCategories", meadow);
            Scene.Set(generator, "_jumpCategories", meadow);
            Scene.Set(generator, "_encounterCategories", meadow);
            Scene.Set(generator, "_minCardsPerLevel", cards);
            Scene.Set(generator, "_maxCardsPerLevel", cards);
            Scene.Set(generator, "_maxEncounterSpaceRatio", maxOpenSpace);
            Scene.Set(generator, "_seed", seed);
            Scene.Set(generator, "_startingEdge", exit);
            Scene.Set(generator, "_endLevelPiece", endPiece ?? Resources.Load<GameObject>("LevelGeneration/Pieces/GoalIsland"));
            start.SetActive(true);
            generator.gameObject.SetActive(true);
            return generator;
        }

        static List<Vector3> Layout(DeckBasedLevelGenerator generator)
        {
            return generator.PlacedPlatforms.Select(p => p.transform.position).ToList();
        }

        [Fact]
        public void GeneratorBuildsAChainOfPlatformsFromItsSocketDecksEndingOnTheGoal()
        {
            var generator = Level(1234, 4);
            EngineLoop.RunFrames(1);

            var platforms = generator.PlacedPlatforms.ToList();
            Assert.Equal(5, generator.PlacedPlatformCount);
            Assert.Equal(4, platforms.Count(p => p.name.StartsWith("Walkway")));
            Assert.StartsWith("GoalIsland", platforms.Last().name);
            // The one Meadow set is drawn for each type picked; every pick weights its own copy of the set's
            // single ticket afresh (at most 3 times, at a granularity of 10).
            Assert.All(Object.FindObjectsOfType<ObjectSet>().SelectMany(s => s.Items), i => Assert.InRange(i.Tickets, 1, 30));
            // Every platform enters where the piece before it (a platform or a jump) left off, straight ahead.
            var ends = Object.FindObjectsOfType<SpawnedObjectMeta>().Where(m => m.EndConnector != null).Select(m => m.EndConnector.position).ToList();
            ends.Add(Vector3.zero);
            foreach (var platform in platforms)
            {
                var meta = platform.GetComponent<SpawnedObjectMeta>();
                Assert.Contains(ends, e => (e - meta.StartConnector.position).sqrMagnitude < 1e-4f);
                Assert.True(meta.EndConnector.position.z > meta.StartConnector.position.z);
            }
            // With no open space asked for, every encounter slot gets a crate, standing on a platform cell.
            var crates = Object.FindObjectsOfType<SpawnConstraints>();
            Assert.True(crates.Length >= platforms.Count - 1);
            Assert.All(crates, c => Assert.InRange(c.transform.position.x, -2.5f, 2.5f));
        }

        [Fact]
        public void AnEndPieceWithNoWayOnIsPlacedOnceAndTheLevelIsFinished()
        {
            // A goal that the path only enters: its one other edge is no exit.
            var goal = Scene.Object("GoalRock");
            var entry = Scene.Object("Entry", goal.transform).AddComponent<SnapEdge>();
            entry.transform.localRotation = Quaternion.Euler(0, 180, 0);
            entry.CanBeExit = false;
            var lookout = Scene.Object("Lookout", goal.transform, new Vector3(0, 0, 4)).AddComponent<SnapEdge>();
            lookout.CanBeEntrance = lookout.CanBeExit = false;
            entry.gameObject.SetActive(true);
            lookout.gameObject.SetActive(true);
            goal.SetActive(true);

            var generator = Level(1234, 4, 0f, goal);
            EngineLoop.RunFrames(1);

            var platforms = generator.PlacedPlatforms.ToList();
            Assert.Equal(5, platforms.Count);
            Assert.StartsWith("GoalRock", platforms.Last().name);
            Assert.Null(platforms.Last().GetComponent<SpawnedObjectMeta>().EndConnector);
            Assert.NotEmpty(Object.FindObjectsOfType<SpawnConstraints>()); // the encounters went on after the goal
        }

        [Fact]
        public void ASeedOnceChosenIsKeptSoAReloadBuildsTheSameLevel()
        {
            var first = Level(0, 3);
            EngineLoop.RunFrames(1);
            int seed = first.Seed;
            Assert.NotEqual(0, seed);
            var layout = Layout(first);

            EngineLoop.Reset();
            var reloaded = Level(0, 3);
            EngineLoop.RunFrames(1);
            Assert.Equal(seed, reloaded.Seed);
            Assert.Equal(layout, Layout(reloaded));

            // Clearing the persisted data (as the regenerate key does) lets the next load pick its own seed.
            EngineLoop.Reset();
            StaticData.Clear<DeckBasedLevelGenerator.PersistedGenerationData>();
            var fresh = Level(77, 3);
            EngineLoop.RunFrames(1);
            Assert.Equal(77, fresh.Seed);
        }
    }
}
