/*
 * Dispatches events to handlers kept in one dictionary keyed by an int hash. Typed handlers sit
 * under their event type's hash code, and named handlers under the name string's hash code. Each
 * callback is wrapped in a handler object that invokes the delegate by reflection, with or without
 * the event as its argument. Sending looks up the list for the key, runs every handler in order,
 * logs exceptions instead of stopping, and returns whether any handler ran. LocalEvents.RouteTo
 * uses the handler copy to merge one node into another.
 */
using Playful.Unity.Debug;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.Unity.Events
{
    public class EventNode
    {
        /// <summary>
        /// Named and typed handlers share this key space. A list is removed once it empties, so
        /// every key present holds at least one handler.
        /// </summary>
        private Dictionary<int, List<DelegateCallbackHandler>> _typedReceivers = new Dictionary<int, List<DelegateCallbackHandler>>();

        #region Registration
        
        private void RegisterEventHandler(int hashCode, DelegateCallbackHandler handler)
        {
            if (handler != null)
            {
                List<DelegateCallbackHandler> list;
                if (!_typedReceivers.TryGetValue(hashCode, out list))
                {
                    list = new List<DelegateCallbackHandler>();
                    _typedReceivers.Add(hashCode, list);
                }

                // Contains uses the IEquatable Equals below, so registering an equal delegate
                // (same target and method) twice keeps one entry.
                if (!list.Contains(handler))
                {
                    list.Add(handler);
                }
            }
        }

        private void RemoveEventHandler(int hashCode, Delegate callback)
        {
            List<DelegateCallbackHandler> list;
            if(_typedReceivers.TryGetValue(hashCode, out list))
            {
                // Walks backwards so RemoveAt doesn't shift unvisited entries, and every handler
                // with an equal delegate is removed.
                for (int i = list.Count - 1; i >= 0; --i)
                {
                    if (list[i].DelegateInstance == callback)
                    {
                        list.RemoveAt(i);
                    }
                }

                if (list.Count == 0)
                {
                    _typedReceivers.Remove(hashCode);
                }
            }
        }

        #endregion
        
        #region Sending

        private bool SendEvent(int hashCode, object eventObject)
        {
            bool messageSent = false;

            List<DelegateCallbackHandler> list;
            if (_typedReceivers.TryGetValue(hashCode, out list))
            {
                // Count is re-read each pass, so handlers added during dispatch also run in this
                // send.
                for (int i = 0; i < list.Count; ++i)
                {
                    var handler = list[i];
                    if (handler != null)
                    {
                        try
                        {
                            // Reflection wraps a handler's exception in TargetInvocationException.
                            // It is logged here and the next handler still runs.
                            handler.Execute(eventObject);
                        }
                        catch (Exception e)
                        {
                            DebugPlayful.LogException(e);
                        }

                        // If the handler removed itself or anything before it, the list shifted
                        // left, and stepping i back keeps the next handler from being skipped.
                        // E.g. [A,B,C]: A removes itself, list[0] is B, i goes to -1 then 0, and B
                        // runs.
                        if (i >= list.Count || list[i] != handler)
                        {
                            --i;
                        }

                        // Counts as sent even if the handler threw.
                        messageSent = true;
                    }
                    else
                    {
                        DebugPlayful.LogError("NULL ACTION");
                    }
                }
            }

            return messageSent;
        }

        private bool SendEvent(Type eventType, object eventObject)
        {
            // The type's hash code is the key, matching the typeof(T) keys used at registration.
            return SendEvent(eventType.GetHashCode(), eventObject);
        }

        #endregion
        
        #region Externals

        public void RegisterEventHandler(string eventName, Action callback)
        {
            RegisterEventHandler(eventName.GetHashCode(), new DelegateVoidCallbackHandler(callback));
        }

        /// <summary>
        /// Keyed on typeof(T), so a handler only sees events sent under exactly that type, not
        /// subclasses sent through SendEvent(object).
        /// </summary>
        public void RegisterEventHandler<T>(Action<T> callback)
        {
            RegisterEventHandler(typeof(T).GetHashCode(), new DelegateOneParamCallbackHandler(callback));
        }

        public void RemoveEventHandler(string eventName, Action callback)
        {
            RemoveEventHandler(eventName.GetHashCode(), callback);
        }

        public void RemoveEventHandler<T>(Action<T> callback)
        {
            RemoveEventHandler(typeof(T).GetHashCode(), callback);
        }
        
        /// <summary>
        /// Keys on the static type T, so a derived instance can reach base-type handlers.
        /// </summary>
        public bool SendExplicitEvent<T>(T eventObject)
        {
            return SendEvent(typeof(T), eventObject);
        }
        
        public bool SendEvent(object eventObject)
        {
            // The runtime type decides the key. A string goes out twice: to Action<string>
            // handlers and to handlers registered under that name. The result is true if either
            // ran.
            var messageSent = SendEvent(eventObject.GetType(), eventObject);
            if (eventObject is String)
            {
                messageSent |= SendEvent(eventObject.GetHashCode(), eventObject);
            }
            return messageSent;
        }

        /// <summary>
        /// Reaches only name handlers; DelegateVoidCallbackHandler ignores the string passed along.
        /// </summary>
        public bool SendStringEvent(string eventName)
        {
            return SendEvent(eventName.GetHashCode(), eventName);
        }

        #endregion
        
        /// <summary>
        /// Shares the source's handler objects rather than cloning them. Duplicates are skipped,
        /// and the source keeps its own handlers.
        /// </summary>
        public void CopyEventHandlersFromSource(EventNode source)
        {
            if (source != null)
            {
                foreach (var kvp in source._typedReceivers)
                {
                    foreach(var delegateObj in kvp.Value)
                    {
                        RegisterEventHandler(kvp.Key, delegateObj);
                    }
                }
            }
        }
        
        #region Helper Classes

        /// <summary>
        /// Equality is by delegate, which is what de-duplication and removal compare.
        /// </summary>
        private abstract class DelegateCallbackHandler : IEquatable<DelegateCallbackHandler>
        {
            public abstract void Execute(object eventObject);
            
            protected DelegateCallbackHandler(Delegate delegateInstance)
            {
                DelegateInstance = delegateInstance;
            }

            public Delegate DelegateInstance { get; private set; }
            
            public bool Equals(DelegateCallbackHandler other)
            {
                return other.DelegateInstance == DelegateInstance;
            }
        }
        
        private class DelegateOneParamCallbackHandler : DelegateCallbackHandler
        {
            public DelegateOneParamCallbackHandler(Delegate delegateInstance)
            : base(delegateInstance)
            { }

            /// <summary>
            /// One array is reused by every call of every instance, overwritten before each invoke.
            /// </summary>
            private static object[] _oneItemArray = new object[1];
            
            public override void Execute(object eventObject)
            {
                _oneItemArray[0] = eventObject;
                DelegateInstance.Method.Invoke(DelegateInstance.Target, _oneItemArray);
            }
        }

        private class DelegateVoidCallbackHandler : DelegateCallbackHandler
        {
            public DelegateVoidCallbackHandler(Delegate delegateInstance)
                : base(delegateInstance)
            { }
            
            public override void Execute(object eventObject)
            {
                // Invoked with no arguments; the event object is ignored.
                DelegateInstance.Method.Invoke(DelegateInstance.Target, null);
            }
        }

        #endregion

    }
}
