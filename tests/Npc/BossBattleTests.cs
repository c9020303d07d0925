using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.BossBattle;
using UnityEngine;
using Xunit;

namespace Tests.Npc
{
    public class BossBattleTests
    {
        public BossBattleTests()
        {
            EngineLoop.Reset();
        }

        // The boss's manager as its scene holds it: the state names of the boss's enum and the first state.
        static BossBattleManager Manager(params string[] states)
        {
            var go = Scene.Object("BossBattle");
            var manager = go.AddComponent<BossBattleManager>();
            Scene.Set(manager, "_validStates", states);
            Scene.Set(manager, "_initialState", states[0]);
            go.SetActive(true);
            return manager;
        }

        [Fact]
        public void StatesChangeOnlyToTheBossesOwnStateNames()
        {
            var manager = Manager("SafeZone", "BattleZone");
            var changes = new List<string>();
            manager.Events.RegisterEventHandler<BossBattleManager.BossStateChangedEvent>(e => changes.Add(e.PreviousState + ">" + e.NextState));

            manager.GoToState("BattleZone");
            manager.GoToState("NoSuchState");

            Assert.Equal(new[] { "SafeZone>BattleZone" }, changes);
            Assert.True(manager.IsInState("BattleZone"));
        }

        [Fact]
        public void PhasesAdvanceInOrderAndDefeatIsAnnounced()
        {
            var manager = Manager("SafeZone");
            var phases = new List<BossBattleManager.BossPhase>();
            bool defeated = false;
            manager.Events.RegisterEventHandler<BossBattleManager.BossPhaseChangedEvent>(e => phases.Add(e.NextPhase));
            manager.Events.RegisterEventHandler<BossBattleManager.BossDefeatedEvent>(e => defeated = true);

            manager.GoToNextPhase();
            manager.GoToNextPhase();
            manager.OnBossDefeated();

            Assert.Equal(new[] { BossBattleManager.BossPhase.Phase2, BossBattleManager.BossPhase.Phase3 }, phases);
            Assert.Equal(BossBattleManager.BossPhase.Phase3, manager.GetCurrentPhase());
            Assert.True(defeated);
        }
    }
}
