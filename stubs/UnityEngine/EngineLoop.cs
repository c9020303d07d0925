// Stand-in only (not part of Unity's surface): the frame loop that plays the engine's part. The host and the
// tests call RunFrames to advance time and send Unity's messages; Reset clears every object and scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // The fixed step that every frame advances time by.
        public const float FrameStep = 0.02f;

        static readonly List<GameObject> _gameObjects = new List<GameObject>();
        static readonly HashSet<GameObject> _registered = new HashSet<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> _pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> _methodCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Action> _frameActions = new List<Action>();

        class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Time;
            public float Repeat;
        }

        /// <summary>Runs the given number of frames of the stand-in player loop.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        /// <summary>Destroys every object and scene and sets time back to zero.</summary>
        public static void Reset()
        {
            foreach (var go in _gameObjects.ToArray()) if (!go._destroyed && go.transform.parent == null) go.DestroyNow();
            _gameObjects.Clear();
            _registered.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroy.Clear();
            _frameActions.Clear();
            QuitRequested = false;
            Time.ResetClock();
            Input.ResetDevices();
            SceneManager.ResetScenes();
        }

        static void RunFrame()
        {
            Time.Advance(FrameStep);
            ForEachBehaviour("FixedUpdate");
            ResumeCoroutines(Coroutine.Phase.FixedUpdate);
            // Start comes after the FixedUpdate pass, and FixedUpdate skips unstarted behaviours,
            // so a new behaviour gets no FixedUpdate in its first frame; Unity calls Start before
            // the first FixedUpdate.
            StartPending();
            SendMouseEvents.DoSendMouseEvents();
            ForEachBehaviour("Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Phase.Update);
            foreach (var action in _frameActions.ToArray()) action();
            ForEachBehaviour("LateUpdate");
            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            ProcessDestroys();
        }

        /// <summary>True once Application.Quit has been called: the host stops running frames.</summary>
        public static bool QuitRequested { get; private set; }

        internal static void SendQuit()
        {
            QuitRequested = true;
            foreach (var mb in _behaviours.ToArray()) if (mb.isActiveAndEnabled) CallMessage(mb, "OnApplicationQuit");
        }

        // Work the stand-in engine does once a frame (scene loads finishing).
        internal static void AddFrameAction(Action action) { _frameActions.Add(action); }
        internal static void RemoveFrameAction(Action action) { _frameActions.Remove(action); }

        static void StartPending()
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (mb._started || !mb.isActiveAndEnabled) continue;
                mb._started = true;
                CallMessage(mb, "Start");
            }
        }

        static void ForEachBehaviour(string message)
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (!mb.isActiveAndEnabled || !mb._started) continue;
                CallMessage(mb, message);
            }
        }

        internal static void Register(GameObject go)
        {
            if (_registered.Add(go)) _gameObjects.Add(go);
            foreach (var c in go._components) if (c is MonoBehaviour mb && !_behaviours.Contains(mb)) _behaviours.Add(mb);
        }

        internal static void Unregister(GameObject go)
        {
            if (_registered.Remove(go)) _gameObjects.Remove(go);
        }

        internal static bool IsRegistered(GameObject go) { return _registered.Contains(go); }

        internal static void Register(MonoBehaviour mb)
        {
            if (mb.gameObject != null && _registered.Contains(mb.gameObject) && !_behaviours.Contains(mb)) _behaviours.Add(mb);
        }

        internal static void Unregister(MonoBehaviour mb)
        {
            _behaviours.Remove(mb);
            StopAllCoroutines(mb);
            CancelInvoke(mb, null);
        }

        internal static IEnumerable<GameObject> AllGameObjects() { return _gameObjects.ToArray(); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            var seen = new HashSet<Object>();
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (var go in _gameObjects.ToArray())
                    if (!go._destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
                yield break;
            }
            foreach (var go in _gameObjects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (var c in go._components.ToArray())
                {
                    if (c._destroyed || !type.IsInstanceOfType(c)) continue;
                    if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                    if (seen.Add(c)) yield return c;
                }
            }
            foreach (var so in ScriptableObject.Live())
                if (type.IsInstanceOfType(so) && seen.Add(so)) yield return so;
        }

        // ---- messages ----

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name + "/" + argCount);
            if (_methodCache.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && found == null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == argCount || (argCount == 1 && ps.Length == 0)) { found = m; if (ps.Length == argCount) break; }
                }
            }
            _methodCache[key] = found;
            return found;
        }

        internal static void CallMessage(Object target, string message)
        {
            var method = FindMethod(target.GetType(), message, 0);
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }

        internal static bool SendMessageTo(MonoBehaviour target, string methodName, object value)
        {
            var method = FindMethod(target.GetType(), methodName, 1);
            if (method == null) return false;
            try
            {
                object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
                if (result is IEnumerator routine) StartCoroutine(target, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            return true;
        }

        internal static object InvokeMethod(MonoBehaviour target, string methodName, object value)
        {
            var method = FindMethod(target.GetType(), methodName, value == null ? 0 : 1);
            if (method == null) return null;
            return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            _invokes.Add(new InvokeEntry { Target = target, Method = method, Time = Time.time + delay, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            _invokes.RemoveAll(e => e.Target == (object)target && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return _invokes.Exists(e => e.Target == (object)target && (method == null || e.Method == method));
        }

        static void RunInvokes()
        {
            foreach (var entry in _invokes.ToArray())
            {
                if (entry.Time > Time.time || !_invokes.Contains(entry)) continue;
                if (entry.Target == null) { _invokes.Remove(entry); continue; }
                if (entry.Repeat > 0f) entry.Time += entry.Repeat; else _invokes.Remove(entry);
                try { InvokeMethod(entry.Target, entry.Method, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, entry.Target); }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (owner != null ? owner.name : "null") + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine coroutine)
        {
            if (coroutine != null && coroutine.Owner == (object)owner) coroutine.Stop();
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in _coroutines.ToArray()) if (c.Owner == (object)owner && c.Root == routine) c.Stop();
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            // Stops each coroutine of the owner whose iterator type name starts with '<' and the
            // method name, however it was started; Unity stops only those started through the
            // string overload of StartCoroutine.
            foreach (var c in _coroutines.ToArray())
                if (c.Owner == (object)owner && c.Root.GetType().Name.StartsWith("<" + methodName + ">")) c.Stop();
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in _coroutines.ToArray()) if (c.Owner == (object)owner) c.Stop();
        }

        internal static void RemoveCoroutine(Coroutine c) { _coroutines.Remove(c); }

        static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (var c in _coroutines.ToArray()) if (!c.IsDone) c.Resume(phase);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            _pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            foreach (var entry in _pendingDestroy.ToArray())
            {
                if (entry.Value > Time.time) continue;
                _pendingDestroy.Remove(entry);
                if (entry.Key) entry.Key.DestroyNow();
            }
            SceneManager.RemoveEmptyUnloadedScenes();
        }
    }
}
