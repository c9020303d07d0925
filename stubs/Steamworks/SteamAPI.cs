// Stand-in for Steamworks.SteamAPI: start and shutdown, and the callback pump that hands finished asynchronous calls to their listeners.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Unlike Steam, a call here is finished as soon as it is made; its result then waits until a
    /// CallResult awaits the same handle, and the two are paired on the next RunCallbacks.
    /// </summary>
    public static class SteamAPI
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<SteamAPICall_t, object> _finished = new Dictionary<SteamAPICall_t, object>();
        private static readonly Dictionary<SteamAPICall_t, Action<object, bool>> _waiting = new Dictionary<SteamAPICall_t, Action<object, bool>>();
        private static readonly List<object> _broadcasts = new List<object>();
        /// <summary>
        /// Listeners are removed only by Shutdown, whereas Steamworks.NET's Callback&lt;T&gt; can
        /// also Unregister.
        /// </summary>
        private static readonly List<KeyValuePair<Type, Action<object>>> _listeners = new List<KeyValuePair<Type, Action<object>>>();
        private static ulong _nextCall;

        /// <summary>The stand-in has a signed-in user whenever it is asked.</summary>
        public static bool Init() { return true; }

        /// <summary>Drops pending results and listeners.</summary>
        public static void Shutdown()
        {
            lock (_lock)
            {
                _finished.Clear();
                _waiting.Clear();
                _broadcasts.Clear();
                _listeners.Clear();
            }
        }

        /// <summary>Delivers every finished call to its CallResult and every broadcast to its Callbacks.</summary>
        public static void RunCallbacks()
        {
            List<KeyValuePair<Action<object, bool>, object>> ready = new List<KeyValuePair<Action<object, bool>, object>>();
            List<object> broadcasts;
            List<KeyValuePair<Type, Action<object>>> listeners;
            lock (_lock)
            {
                foreach (KeyValuePair<SteamAPICall_t, object> kvp in new List<KeyValuePair<SteamAPICall_t, object>>(_finished))
                {
                    Action<object, bool> target;
                    if (_waiting.TryGetValue(kvp.Key, out target))
                    {
                        ready.Add(new KeyValuePair<Action<object, bool>, object>(target, kvp.Value));
                        _waiting.Remove(kvp.Key);
                        _finished.Remove(kvp.Key);
                    }
                }
                broadcasts = new List<object>(_broadcasts);
                _broadcasts.Clear();
                listeners = new List<KeyValuePair<Type, Action<object>>>(_listeners);
            }

            foreach (KeyValuePair<Action<object, bool>, object> kvp in ready)
            {
                // Every result is delivered with bIOFailure false here; Steam can report true.
                kvp.Key(kvp.Value, false);
            }

            foreach (object broadcast in broadcasts)
            {
                foreach (KeyValuePair<Type, Action<object>> listener in listeners)
                {
                    if (listener.Key == broadcast.GetType())
                    {
                        listener.Value(broadcast);
                    }
                }
            }
        }

        internal static SteamAPICall_t NewCall()
        {
            lock (_lock)
            {
                return new SteamAPICall_t(++_nextCall);
            }
        }

        /// <summary>The call's result is known; it is delivered on the next RunCallbacks.</summary>
        internal static void Finish(SteamAPICall_t call, object result)
        {
            lock (_lock)
            {
                _finished[call] = result;
            }
        }

        internal static SteamAPICall_t Complete(object result)
        {
            SteamAPICall_t call = NewCall();
            Finish(call, result);
            return call;
        }

        internal static void Await(SteamAPICall_t call, Action<object, bool> target)
        {
            lock (_lock)
            {
                _waiting[call] = target;
            }
        }

        internal static void Post(object broadcast)
        {
            lock (_lock)
            {
                _broadcasts.Add(broadcast);
            }
        }

        internal static void Listen(Type type, Action<object> listener)
        {
            lock (_lock)
            {
                _listeners.Add(new KeyValuePair<Type, Action<object>>(type, listener));
            }
        }
    }
}
