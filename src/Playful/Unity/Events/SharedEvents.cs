/*
 * Named triggers and float signals travel as SharedClockworkTriggerEvent and
 * SharedClockworkSignalEvent objects over EventNodes. A name starting with local_
 * (case-insensitive) stays on a local node found from the sending or listening component. Any
 * other name is sent on the global node, and listeners for it register on both their local node
 * and the global one. Each listener is a controller whose TryTrigger receives every event of its
 * type on a node and filters by name, required behaviour and, for triggers, cooldown. Calls
 * reaching the EventNode send overloads with a non-empty name also report to an optional observer,
 * and signals go to one global signal listener too.
 */
using Playful.Events;
using Playful.Unity.Debug;
using System;
using UnityEngine;

namespace Playful.Unity.Events
{
    public static class SharedTrigger
    {
        /// <summary>
        /// Observer called on each send: triggers pass float.MaxValue as the value, and signals
        /// pass their own value.
        /// </summary>
        private static Action<string,GameObject,float> _onMessageSentCb;
        /// <summary>
        /// Holds one listener at most, set through RegisterGlobalSignalListener and handed every
        /// non-empty signal.
        /// </summary>
        private static ISignalListener _globalSignalListener;

        #region Triggers
        
        /// <summary>
        /// Per-listener filter bound to one name and behaviour. The same instance is registered on
        /// each node it listens on, so its cooldown is shared across both.
        /// </summary>
        class TriggerController
        {
            public string TriggerName;
            public Action SharedAction;
            public Behaviour RequiredBehavior;
            public float Cooldown = -1;
            private float _lastTrigger = 0f;

            public TriggerController(string triggerName, Action sharedAction, Behaviour requiredBehavior, float cooldown)
            {
                TriggerName = triggerName;
                SharedAction = sharedAction;
                RequiredBehavior = requiredBehavior;
                Cooldown = cooldown;
                // Backdating the last fire by one cooldown lets the first trigger pass at time
                // zero: with cooldown 2, _lastTrigger is -2, and 0 < 0 is false.
                if (cooldown > 0)
                {
                    _lastTrigger = -cooldown;
                }
            }

            public void TryTrigger(SharedClockworkTriggerEvent e)
            {
                // With cooldown 2 and a fire at t=5, triggers are dropped until t=7. The default
                // -1 never blocks, since t < -1 can't hold for non-negative time.
                if (Time.time < _lastTrigger + Cooldown)
                {
                    return;
                }
                
                // A destroyed behaviour compares equal to null in Unity, so its listener stops
                // reacting.
                if (RequiredBehavior == null)
                {
                    return;
                }
                // A disabled behaviour skips the trigger without using up the cooldown.
                if (!RequiredBehavior.enabled)
                {
                    return;
                }
                if (string.IsNullOrEmpty(e.SharedName))
                {
                    return;
                }
                // Ordinal and case-insensitive, so Door_Open matches door_open. The event's
                // trigger type isn't checked.
                if (string.Compare(e.SharedName, TriggerName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return;
                }
                // Stamped before the action runs, so the cooldown holds even if the action throws.
                _lastTrigger = Time.time;
                SharedAction();
            }
        }

        /// <summary>
        /// Registers on the given node and also on the global node for names without the local_
        /// prefix. Reading GlobalEvents.Node creates the global node if needed.
        /// </summary>
        public static void Listen(EventNode node, Action triggerAction, string triggerName, Behaviour requiredBehavior, float cooldown)
        {
            TriggerController controller = new TriggerController(triggerName, triggerAction, requiredBehavior, cooldown);
            node.RegisterEventHandler<SharedClockworkTriggerEvent>(controller.TryTrigger);

            if (!triggerName.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
            {
                GlobalEvents.Node.RegisterEventHandler<SharedClockworkTriggerEvent>(controller.TryTrigger);
            }
        }

        public static void Listen(Behaviour behavior, Action triggerAction, string triggerName, float cooldown = -1)
        {
            // FindLocalEvents(true) adds a LocalEvents when none is found, so localEvent is set
            // whenever behavior is.
            LocalEvents localEvent = behavior.FindLocalEvents(true);
            Listen(localEvent.Events, triggerAction, triggerName, behavior, cooldown);
        }

        /// <summary>
        /// An empty name is dropped before anything happens; a null target still reports to the
        /// observer.
        /// </summary>
        public static void Send(EventNode target, string triggerName, GameObject context, ClockworkTriggerType triggerType = ClockworkTriggerType.Manual)
        {
            if (string.IsNullOrEmpty(triggerName))
            {
                return;
            }

            if (target != null)
            {
                target.SendEvent(new SharedClockworkTriggerEvent(triggerType, triggerName));
            }

            TriggerMessageSentCb(triggerName, context);
        }

        /// <summary>
        /// Does nothing, observer included, when no global node exists yet. Unlike Listen, it never
        /// creates one.
        /// </summary>
        public static void Send(string triggerName, GameObject context, ClockworkTriggerType triggerType = ClockworkTriggerType.Manual)
        {
            if (GlobalEvents.HasInstance)
            {
                Send(GlobalEvents.Node, triggerName, context, triggerType);
            }
        }

        public static void Send(Component source, string triggerName, GameObject context = null, ClockworkTriggerType triggerType = ClockworkTriggerType.Manual)
        {
            // A local_ name goes to a RelaySharedTrigger node, but only if that component sits on
            // the source's own object. Otherwise it goes to the nearest LocalEvents up the
            // hierarchy, without creating one. If neither is found, nothing is sent and the
            // observer isn't told.
            if (triggerName.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
            {
                // find and send direct to local bus
                RelaySharedTrigger relayTrigger = source.GetComponent<RelaySharedTrigger>();
                EventNode target = null;

                if (relayTrigger != null)
                {
                    target = relayTrigger.GetRelay();
                }

                if (target == null)
                {
                    var localEvents = source.FindLocalEvents();
                    if(localEvents != null)
                    {
                        target = localEvents.Events;
                    }
                }
                if (target != null)
                {
                    Send(target, triggerName, context, triggerType);
                }
            }
            else
            {
                Send(triggerName, context, triggerType);
            }
        }

        #endregion

        #region Signals
        /// <summary>
        /// Signal filter that checks the name and only that the behaviour still exists, with no
        /// enabled check and no cooldown.
        /// </summary>
        class SignalController
        {
            public string TriggerName;
            public Action<float> SharedAction;
            public Behaviour RequiredBehavior;
            public SignalController(string triggerName, Action<float> sharedAction, Behaviour requiredBehavior)
            {
                TriggerName = triggerName;
                SharedAction = sharedAction;
                RequiredBehavior = requiredBehavior;
            }

            public void TryTrigger(SharedClockworkSignalEvent e)
            {
                if (RequiredBehavior == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(e.SharedName))
                {
                    return;
                }
                if (string.Compare(e.SharedName, TriggerName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return;
                }
                SharedAction(e.Signal);
            }
        }
        
        /// <summary>
        /// Same registration rule as Listen: local node always, global node too for names without
        /// local_.
        /// </summary>
        public static void ListenForSignal(EventNode node, Action<float> signalAction, string triggerName, Behaviour requiredBehavior)
        {
            SignalController controller = new SignalController(triggerName, signalAction, requiredBehavior);
            node.RegisterEventHandler<SharedClockworkSignalEvent>(controller.TryTrigger);

            if (!triggerName.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
            {
                GlobalEvents.Node.RegisterEventHandler<SharedClockworkSignalEvent>(controller.TryTrigger);
            }
        }

        public static void ListenForSignal(Behaviour behavior, Action<float> signalAction, string triggerName)
        {
            LocalEvents localEvent = behavior.FindLocalEvents(true);
            ListenForSignal(localEvent.Events, signalAction, triggerName, behavior);
        }
        
        /// <summary>
        /// The global signal listener gets every non-empty signal first, whatever the target; then
        /// the node, then the observer.
        /// </summary>
        public static void SendSignal(EventNode target, string triggerName, float signal, GameObject context)
        {
            if (string.IsNullOrEmpty(triggerName))
            {
                return;
            }

            if (_globalSignalListener != null)
            {
				_globalSignalListener.SendSignal(triggerName, signal);
			}

			if (target != null)
            {
                target.SendEvent(new SharedClockworkSignalEvent(triggerName, signal));
            }

            TriggerSignalSentCb(triggerName, context, signal);
        }

        /// <summary>
        /// Drops the signal entirely, global listener and observer included, when no GlobalEvents
        /// exists.
        /// </summary>
        public static void SendSignal(string triggerName, float signal, GameObject context)
        {
            if (GlobalEvents.HasInstance)
            {
                SendSignal(GlobalEvents.Node, triggerName, signal, context);
            }
        }

        public static void SendSignal(Component source, string triggerName, float signal, GameObject context)
        {
            // Same routing as the trigger Send: a relay on the source, then the nearest
            // LocalEvents, otherwise nothing is sent.
            if (triggerName.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
            {
                // find and send direct to local bus
                RelaySharedTrigger relayTrigger = source.GetComponent<RelaySharedTrigger>();
                EventNode target = null;

                if (relayTrigger != null)
                {
                    target = relayTrigger.GetRelay();
                }

                if (target == null)
                {
                    LocalEvents localEvents = source.FindLocalEvents();
                    if (localEvents != null)
                    {
                        target = localEvents.Events;
                    }
                }

                if (target != null)
                {
                    SendSignal(target, triggerName, signal, context);
                }
            }
            else
            {
                SendSignal(triggerName, signal, context);
            }
        }
        
        /// <summary>
        /// Only one listener is kept; a second registration logs an error and replaces the first.
        /// </summary>
        public static void RegisterGlobalSignalListener(ISignalListener signalListener)
        {
            if (_globalSignalListener != null)
            {
                DebugPlayful.LogError("RegisterSignalListener() called but global listener already registered. Replacing old reference with new.");
            }
            _globalSignalListener = signalListener;
        }

        #endregion

        private static void TriggerMessageSentCb(string trigger, GameObject context)
        {
            if (_onMessageSentCb != null)
            {
                // Triggers carry no number, so the observer gets float.MaxValue as the value.
                _onMessageSentCb(trigger, context, float.MaxValue);
            }
        }

        private static void TriggerSignalSentCb(string trigger, GameObject context, float signal)
        {
            if (_onMessageSentCb != null)
            {
                _onMessageSentCb(trigger, context, signal);
            }
        }

        /// <summary>
        /// Observers combine into one multicast delegate and run on every send in registration
        /// order; removal needs an equal delegate.
        /// </summary>
        public static void RegisterOnMessageSentCb(Action<string, GameObject, float> cb)
        {
            _onMessageSentCb += cb;
        }

        public static void RemoveOnMessageSentCb(Action<string, GameObject, float> cb)
        {
            _onMessageSentCb -= cb;
        }
    }

    /// <summary>
    /// Trigger payload. It is dispatched by runtime type, so it reaches handlers registered for
    /// exactly this class.
    /// </summary>
    public class SharedClockworkTriggerEvent
    {
        public SharedClockworkTriggerEvent(ClockworkTriggerType type, string sharedName)
        {
            Type = type;
            SharedName = sharedName;
        }

        public ClockworkTriggerType Type { get; private set; }
        public string SharedName { get; private set; }
    }

    /// <summary>
    /// Signal payload: the name plus the float handed to the listener's action.
    /// </summary>
    public class SharedClockworkSignalEvent
    {
        public SharedClockworkSignalEvent(string sharedName, float signal)
        {
            SharedName = sharedName;
            Signal = signal;
        }

        public string SharedName { get; private set; }
        public float Signal { get; private set; }
    }
}
