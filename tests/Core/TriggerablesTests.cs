using System;
using System.Collections.Generic;
using System.Reflection;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.StateMachine;
using Playful.SuperLucky.Triggerable;
using Playful.Unity.Events;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// Switches, signal counters, shared triggerables and state machines as a level holds them, in the running game
    /// (the state machine keeps its state in the game's records).
    /// </summary>
    [Collection("Game")]
    public class TriggerablesTests : IDisposable
    {
        /// <summary>
        /// This holds everything a test builds, destroyed in Dispose, which xUnit calls after each
        /// test.
        /// </summary>
        readonly List<GameObject> _made = new List<GameObject>();

        public TriggerablesTests()
        {
            GameBoot.Ensure();
        }

        public void Dispose()
        {
            foreach (var go in _made) UnityEngine.Object.Destroy(go);
            // A frame lets the deferred destroys finish before the next test.
            EngineLoop.RunFrames(1);
        }

        // An object as a loaded scene holds it: its components get their fields (strings empty, not null) before they wake.
        GameObject Scene(string name, Action<GameObject> build)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            build(go);
            // The object is activated only now, so Awake and OnEnable see the fields that build
            // set.
            go.SetActive(true);
            _made.Add(go);
            return go;
        }

        static object Set(object target, string field, object value)
        {
            return Fields.Set(target, field, value);
        }

        static object Make(Type owner, string nested, params object[] fieldsAndValues)
        {
            // The nested type may be private and its constructor non-public, hence the flags and
            // true.
            object item = Activator.CreateInstance(owner.GetNestedType(nested, BindingFlags.NonPublic | BindingFlags.Public), true);
            // Arguments alternate field name and value; an odd count throws on the missing value.
            for (int i = 0; i < fieldsAndValues.Length; i += 2) Set(item, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
            return item;
        }

        static Array ArrayOf(Type owner, string nested, params object[] items)
        {
            // The array is typed on the nested type rather than object, so it can be assigned to a
            // field of that array type.
            var array = Array.CreateInstance(owner.GetNestedType(nested, BindingFlags.NonPublic | BindingFlags.Public), items.Length);
            for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
            return array;
        }

        static void Swipe(SignalSwitch lever)
        {
            lever.Events.SendEvent(new SwipeInteractionEvent(lever, null, 1, 0, Vector3.forward, 1f, 1f, null, null, false));
        }

        [Fact]
        public void SwipedSwitchesCountTheirSignalsOpenTheGateAndMoveTheStateMachineForwardOnly()
        {
            SignalSwitch a = null, b = null;
            Scene("LeverA", go => { a = go.AddComponent<SignalSwitch>(); a.SignalName = "core_gate_a"; a.OnTrigger = "core_a_on"; a.OffTrigger = ""; });
            Scene("LeverB", go => { b = go.AddComponent<SignalSwitch>(); b.SignalName = "core_gate_b"; b.OnTrigger = b.OffTrigger = ""; });
            Scene("Counter", go =>
            {
                var counter = go.AddComponent<SignalStateManager>();
                Set(counter, "_states", new List<SharedTriggerable.SignalState>
                {
                    new SharedTriggerable.SignalState { Name = "core_gate_a", State = true },
                    new SharedTriggerable.SignalState { Name = "core_gate_b", State = true },
                });
                // The gates-open trigger fires once both signals are on.
                Set(counter, "_triggers", ArrayOf(typeof(SignalStateManager), "MultiStateTrigger",
                    Make(typeof(SignalStateManager), "MultiStateTrigger", "_numberOfStatesRequired", 2, "_sendTrigger", "core_gates_open")));
            });
            var gate = new GameObject("Gate");
            // The gate starts inactive so the receiver's SetEnabled shows.
            gate.SetActive(false);
            _made.Add(gate);
            Scene("GateStem", go =>
            {
                var stem = go.AddComponent<SharedTriggerable>();
                Set(stem, "_role", SharedTriggerable.Role.Receiver);
                Set(stem, "_receiveTrigger", "core_gates_open");
                Set(stem, "_reaction", SharedTriggerable.ReactionType.SetEnabled);
                Set(stem, "_enabled", true);
                Set(stem, "_objectToEnable", gate);
            });
            TriggerStateMachine machine = null;
            Scene("Machine", go =>
            {
                machine = go.AddComponent<TriggerStateMachine>();
                var enterOpen = Make(typeof(TriggerStateMachine), "StateAction", "_outputTrigger", "core_machine_open");
                // Each state is entered on its transition trigger: core_a_on enters closed, and
                // core_gates_open enters open and sends core_machine_open.
                Set(machine, "_states", MakeStates(
                    Make(typeof(TriggerStateMachine), "State", "_id", "closed", "_transitionTrigger", "core_a_on"),
                    Make(typeof(TriggerStateMachine), "State", "_id", "open", "_transitionTrigger", "core_gates_open", "_stateEnterTransition", enterOpen)));
            });
            var heard = new List<string>();
            var listener = Scene("Listener", go => go.AddComponent<LocalEvents>());
            SharedTrigger.Listen(listener.GetComponent<LocalEvents>(), () => heard.Add("open"), "core_machine_open");
            EngineLoop.RunFrames(2);

            Swipe(a);
            Assert.True(a.On);
            Assert.False(gate.activeSelf);
            Assert.Equal("closed", ActiveState(machine));

            // Turned off and on again, the lever still counts once: the gate waits for the other lever.
            Cooldown();
            Swipe(a);
            Cooldown();
            Swipe(a);
            Assert.True(a.On);
            Assert.False(gate.activeSelf);

            // The second lever brings both signals on, opening the gate and moving the machine at
            // once.
            Swipe(b);
            Assert.True(gate.activeSelf);
            Assert.Equal("open", ActiveState(machine));
            Assert.Equal(new[] { "open" }, heard);

            // A second swipe within the switch's cooldown is ignored; after it, the switch turns off and back on,
            // but the machine does not go back to an earlier state.
            Swipe(a);
            Assert.True(a.On);
            Cooldown();
            Swipe(a);
            Assert.False(a.On);
            Swipe(a);
            Cooldown();
            Swipe(a);
            Assert.True(a.On);
            Assert.Equal("open", ActiveState(machine));
        }

        static void Cooldown()
        {
            // The int cast drops the fraction, and two more frames pass the cooldown: 0.5 over a
            // step of 0.25 gives 2 + 2 = 4 frames.
            EngineLoop.RunFrames((int)(SignalSwitch.TriggerCooldown / EngineLoop.FrameStep) + 2);
        }

        static System.Collections.IList MakeStates(params object[] states)
        {
            // The list takes the first state's runtime type to match the private field; an empty
            // call fails on states[0].
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(states[0].GetType()));
            foreach (var s in states) list.Add(s);
            return list;
        }

        static string ActiveState(TriggerStateMachine machine)
        {
            // This reads the private active state; a null state gives null.
            var state = typeof(TriggerStateMachine).GetField("_activeState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(machine);
            return state == null ? null : (string)state.GetType().GetProperty("Id").GetValue(state);
        }

        [Fact]
        public void SwitchManagerFiresOnlyAtTheExactCountAndSendTriggerAsksItToCount()
        {
            SignalSwitch a = null, b = null;
            Scene("LeverA", go => { a = go.AddComponent<SignalSwitch>(); a.SignalName = "core_m_a"; a.OnTrigger = a.OffTrigger = ""; });
            Scene("LeverB", go => { b = go.AddComponent<SignalSwitch>(); b.SignalName = "core_m_b"; b.OnTrigger = b.OffTrigger = ""; });
            Scene("Manager", go =>
            {
                var manager = go.AddComponent<SignalSwitchManager>();
                // This trigger needs exactly one switch on.
                var one = new MultiSwitchTrigger();
                Set(one, "_numberOfSwitchesRequired", 1);
                Set(one, "_sendTrigger", "core_one_on");
                Set(manager, "_switches", new[] { a, b });
                Set(manager, "_triggers", new[] { one });
                // Receiving this trigger makes the manager count its switches.
                Set(manager, "_receiverOnSwitchThrown", "core_count");
            });
            SendTrigger ask = null;
            Scene("Ask", go => { ask = go.AddComponent<SendTrigger>(); ask.TriggerToSend = "core_count"; });
            int fired = 0;
            var listener = Scene("Listener", go => go.AddComponent<LocalEvents>());
            SharedTrigger.Listen(listener.GetComponent<LocalEvents>(), () => fired++, "core_one_on");
            EngineLoop.RunFrames(2);

            ask.SendTheTrigger();
            // With no switch on, the count is zero, so nothing fires.
            Assert.Equal(0, fired);
            a.Toggle();
            ask.SendTheTrigger();
            Assert.Equal(1, fired);
            b.Toggle();
            ask.SendTheTrigger();
            // Two switches on is not the exact count of one, so it stays silent.
            Assert.Equal(1, fired);
        }

        [Fact]
        public void StateMachineBehaviourSetsItsTriggerAfterItsTime()
        {
            var animated = Scene("Animated", go => go.AddComponent<Animator>());
            var animator = animated.GetComponent<Animator>();
            var timer = ScriptableObject.CreateInstance<SetTriggerOnTimer>();
            // At 0.1 seconds, two frames fall short and eight in all are enough.
            timer.animationTime = 0.1f;
            timer.trigger = "Leave";

            // The engine calls the behaviour as the animator enters its state.
            timer.OnStateEnter(animator, new AnimatorStateInfo(), 0);
            EngineLoop.RunFrames(2);
            Assert.False(animator.GetBool("Leave"));
            EngineLoop.RunFrames(6);
            Assert.True(animator.GetBool("Leave"));
        }

        [Fact]
        public void AnObjectWhoseVisibilityCannotBeTrackedStaysInTheLevel()
        {
            // No renderer and no collider override give no bounds: only the culling component goes.
            var crate = Scene("Crate", go => go.AddComponent<DisableWhenNotVisible>());
            EngineLoop.RunFrames(2);
            // Unity's == catches a destroyed object as null.
            Assert.True(crate != null && crate.activeSelf);
            Assert.True(crate.GetComponent<DisableWhenNotVisible>() == null);
        }
    }
}
