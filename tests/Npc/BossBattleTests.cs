using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.BossBattle;
using Playful.SuperLucky.Sequences;
using UnityEngine.Events;
using UnityEngine;
using Xunit;

namespace Tests.Npc
{
    public class BossBattleTests
    {
        public BossBattleTests()
        {
            // Each test starts from a reset frame loop.
            EngineLoop.Reset();
        }

        // The boss's manager as its scene holds it: the state names of the boss's enum and the first state.
        static BossBattleManager Manager(params string[] states)
        {
            var go = Scene.Object("BossBattle");
            var manager = go.AddComponent<BossBattleManager>();
            Scene.Set(manager, "_validStates", states);
            Scene.Set(manager, "_initialState", states[0]);
            // The object is activated only after its fields are set, so it wakes with the states
            // in place.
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
            // A name outside the valid states changes nothing and raises no event.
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

            // Each step reports the phase it moves to, Phase2 then Phase3, and defeat leaves the
            // phase as it is.
            Assert.Equal(new[] { BossBattleManager.BossPhase.Phase2, BossBattleManager.BossPhase.Phase3 }, phases);
            Assert.Equal(BossBattleManager.BossPhase.Phase3, manager.GetCurrentPhase());
            Assert.True(defeated);
        }

        // A response of the boss's action controller: the animation trigger it sets and the call the scene wires to it.
        static AnimationAction.ActionTrigger Response(string trigger, UnityAction call)
        {
            var action = new UnityEvent();
            action.AddListener(call);
            var response = new AnimationAction.ActionTrigger();
            Scene.Set(response, "_responseTrigger", trigger);
            // The animation trigger is the response's name with "Anim_" in front.
            Scene.Set(response, "_animationTrigger", "Anim_" + trigger);
            Scene.Set(response, "_action", action);
            return response;
        }

        [Fact]
        public void HitsTakeTheBossThroughItsRoundsToDefeat()
        {
            var manager = Manager("SafeZone");
            var boss = Scene.Object("Boss");
            var animator = boss.AddComponent<Animator>();
            var actions = boss.AddComponent<AnimationActionController>();
            boss.AddComponent<AnimationActionSequenceController>();
            var rounds = boss.AddComponent<BossRoundManager>();
            var damage = boss.AddComponent<BossDamageController>();
            // Three of the hits below land: the first makes progress, the second reaches 2 and
            // ends a round, and the third reaches 3, the last total, and defeats the boss.
            Scene.Set(rounds, "_hitTotalsToEndEachRound", new List<int> { 2, 3 });
            var heard = new List<string>();
            Scene.Set(actions, "_animator", animator);
            Scene.Set(actions, "_triggers", new[]
            {
                Response("on_damage", rounds.TakeDamage),
                Response("round_progress", () => heard.Add("progress")),
                Response("round_complete", () => { heard.Add("round"); manager.GoToNextPhase(); }),
                Response("boss_defeated", () => { heard.Add("defeated"); manager.OnBossDefeated(); }),
            });
            bool defeated = false;
            manager.Events.RegisterEventHandler<BossBattleManager.BossDefeatedEvent>(e => defeated = true);
            Scene.Activate(boss);
            EngineLoop.RunFrames(1);

            damage.TryDamage();
            // A hit while damage is off is ignored until OnDamageReady.
            damage.SetCanTakeDamage(false);
            damage.TryDamage();
            damage.OnDamageReady();
            damage.TryDamage();
            damage.TryDamage();
            EngineLoop.RunFrames(1);

            // A round's end moves the boss one phase on; defeat comes with no second
            // round_complete.
            Assert.Equal(new[] { "progress", "round", "defeated" }, heard);
            Assert.Equal(BossBattleManager.BossPhase.Phase2, manager.GetCurrentPhase());
            Assert.True(defeated);
        }
    }
}
