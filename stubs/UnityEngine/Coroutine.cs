// Stand-in for UnityEngine.Coroutine: a running coroutine, stepped by the stand-in frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waitingOn;
        float _resumeTime;
        int _startFrame;

        internal bool IsDone { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            IsDone = true;
            EngineLoop.RemoveCoroutine(this);
        }

        bool Ready(Phase phase)
        {
            switch (_waitingOn)
            {
                case null:
                    return phase == Phase.Update && Time.frameCount > _startFrame;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.time >= _resumeTime;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
                case Coroutine other:
                    return other.IsDone;
                case CustomYieldInstruction custom:
                    return phase == Phase.Update && !custom.keepWaiting;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return phase == Phase.Update && Time.frameCount > _startFrame;
            }
        }

        internal void Resume(Phase phase)
        {
            if (IsDone || !Ready(phase)) return;
            if (Owner == null) { Stop(); return; }
            Step();
        }

        // Runs the routine until its next yield.
        internal void Step()
        {
            while (!IsDone)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e, Owner);
                    Stop();
                    return;
                }
                if (IsDone) return;
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitingOn = current;
                _startFrame = Time.frameCount;
                if (current is WaitForSeconds wait) _resumeTime = Time.time + wait.Seconds;
                if (current is Coroutine other && other.IsDone) continue;
                if (current is CustomYieldInstruction custom && !custom.keepWaiting) continue;
                return;
            }
        }
    }
}
