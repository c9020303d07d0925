/*
 * Exercises the event plumbing without booting the game: SharedTrigger's shared and local
 * triggers, its cooldowns and signals, EventNode dispatch by type and by name, LocalEvents
 * routing, and ApplicationEvents sent from a worker thread. In these tests a component placed
 * under a LocalEvents object sends through that object's events. EngineLoop.Reset in the
 * constructor gives each test a fresh frame loop, and RunFrames advances time at 50 frames a
 * second.
 */
using System;
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Global;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
    public class EventsTests
    {
        public EventsTests()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// SetParent with false keeps the new object's local transform values when a parent is
        /// given.
        /// </summary>
        static LocalEvents Listener(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<LocalEvents>();
        }

        [Fact]
        public void SharedTriggersReachListenersEverywhereWhileLocalTriggersStayOnTheirNode()
        {
            var enemy = Listener("Enemy");
            var part = new GameObject("Part").AddComponent<LocalEventsRelay>();
            part.transform.SetParent(enemy.transform, false);
            var door = Listener("Door");
            var opened = new List<string>();
            SharedTrigger.Listen(door, () => opened.Add("door"), "Open_Gate");
            SharedTrigger.Listen(enemy, () => opened.Add("enemy-hit"), "local_hit");

            // The door listened for Open_Gate and this sends open_gate from a part under the
            // enemy, yet the door hears it: names here match without regard to case, and the
            // sender's place in the tree does not limit a shared trigger.
            SharedTrigger.Send(part, "open_gate", part.gameObject);
            // local_hit sent from the door does not reach the enemy's listener, so only door is
            // recorded.
            SharedTrigger.Send(door, "local_hit", door.gameObject);
            Assert.Equal(new[] { "door" }, opened);

            var child = new GameObject("Child").AddComponent<ThreadSafeCallback>();
            child.transform.SetParent(enemy.transform, false);
            // The same local_hit, sent from a component under the enemy, reaches the enemy's
            // listener.
            SharedTrigger.Send(child, "local_hit", child.gameObject);
            Assert.Equal(new[] { "door", "enemy-hit" }, opened);
        }

        [Fact]
        public void TriggerCooldownAndDisabledListenersSilenceTriggersButNotSignals()
        {
            var listener = Listener("Listener");
            int triggers = 0;
            var signals = new List<float>();
            // The 1f argument is a one-second cooldown, so the back-to-back second send is
            // ignored.
            SharedTrigger.Listen(listener, () => triggers++, "bell", 1f);
            SharedTrigger.ListenForSignal(listener, signals.Add, "power");

            SharedTrigger.Send("bell", null);
            SharedTrigger.Send("bell", null);
            Assert.Equal(1, triggers);
            // 60 engine frames is 1.2 s, which clears the one-second cooldown.
            EngineLoop.RunFrames(60);
            SharedTrigger.Send("bell", null);
            Assert.Equal(2, triggers);

            // The disabled listener drops the bell trigger, but its signal handler still receives
            // POWER, which matches power without regard to case.
            listener.enabled = false;
            EngineLoop.RunFrames(60);
            SharedTrigger.Send("bell", null);
            SharedTrigger.SendSignal("POWER", 0.5f, null);
            Assert.Equal(2, triggers);
            Assert.Equal(new[] { 0.5f }, signals);

            // DestroyImmediate removes the listener at once, so the next signal has no receiver
            // and the list keeps its one value.
            UnityEngine.Object.DestroyImmediate(listener.gameObject);
            SharedTrigger.SendSignal("power", 1f, null);
            Assert.Single(signals);
        }

        [Fact]
        public void EventNodeDeliversByTypeAndNameOnceAHandlerEvenWhenOneThrows()
        {
            var node = new EventNode();
            var got = new List<string>();
            Action<string> typed = s => got.Add("typed:" + s);
            Action named = () => got.Add("named");
            // This handler is registered first and throws, yet the handlers after it still run.
            node.RegisterEventHandler<string>(s => throw new InvalidOperationException("boom"));
            node.RegisterEventHandler(typed);
            // The second registration of the same delegate is ignored, which is why typed:ping
            // appears only once.
            node.RegisterEventHandler(typed);
            node.RegisterEventHandler("ping", named);

            // A string payload reaches both the string-typed handler and the handler registered
            // for the name ping, and SendEvent reports that something handled it.
            Assert.True(node.SendEvent("ping"));
            Assert.Equal(new[] { "typed:ping", "named" }, got);

            node.RemoveEventHandler(typed);
            node.RemoveEventHandler("ping", named);
            got.Clear();
            // The throwing handler is still registered, but it adds nothing to got.
            node.SendStringEvent("ping");
            Assert.Empty(got);
            // No handler takes an int, so the send reports false.
            Assert.False(node.SendExplicitEvent(42));
        }

        [Fact]
        public void HandlersThatRemoveThemselvesOnTheEventLeaveTheNextOneItsTurn()
        {
            var node = new EventNode();
            var got = new List<string>();
            Action first = null, second = null;
            first = () => { got.Add("first"); node.RemoveEventHandler("door_open", first); };
            second = () => { got.Add("second"); node.RemoveEventHandler("door_open", second); };
            node.RegisterEventHandler("door_open", first);
            node.RegisterEventHandler("door_open", second);

            // When the first handler removes itself during delivery, the second still runs; both
            // are gone afterwards, so the repeat send returns false.
            Assert.True(node.SendStringEvent("door_open"));
            Assert.False(node.SendStringEvent("door_open"));
            Assert.Equal(new[] { "first", "second" }, got);
        }

        [Fact]
        public void RoutedLocalEventsShareOneNodeAndComponentSendsFindTheNearestEvents()
        {
            var root = Listener("Root");
            var leaf = new GameObject("Leaf").AddComponent<LocalEventsRelay>();
            int before = 0, after = 0;
            // This handler is registered on the leaf before RouteTo and still runs after routing.
            leaf.Events.RegisterEventHandler("tick", () => before++);
            leaf.RouteTo(root.Events);
            root.Events.RegisterEventHandler("tick", () => after++);

            var child = new GameObject("Child").AddComponent<ThreadSafeCallback>();
            child.transform.SetParent(root.transform, false);
            // Sent from a child of root, tick runs the handler added on the leaf and the one added
            // on root once each, so after routing the two share one event node.
            Assert.True(child.SendEvent("tick"));
            Assert.Equal((1, 1), (before, after));
            // An object with no LocalEvents on it or above it has nowhere to send, so the send
            // reports false.
            Assert.False(new GameObject("Alone").AddComponent<ThreadSafeCallback>().SendEvent("tick"));
        }

        [Fact]
        public void ApplicationEventsSentFromOtherThreadsArriveOnTheMainLoop()
        {
            var received = new List<string>();
            // Sent before any handler or callback object exists, this event never shows up in
            // received.
            ApplicationEvents.SendEventThreadSafe("dropped");
            ApplicationEvents.Node.RegisterEventHandler<string>(received.Add);
            ThreadSafeCallback.Create();
            EngineLoop.RunFrames(1);

            var worker = new System.Threading.Thread(() => ApplicationEvents.SendEventThreadSafe("from-worker"));
            worker.Start();
            worker.Join();
            // After Join, the worker's event has been queued but not yet delivered; it arrives
            // only on the next frame of the loop.
            Assert.Empty(received);
            EngineLoop.RunFrames(1);
            Assert.Equal(new[] { "from-worker" }, received);
        }
    }
}
