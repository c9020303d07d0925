// Stand-in for UnityEngine.AsyncOperation: work that completes on a later frame.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool _isDone;

        public bool isDone { get { return _isDone; } }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        /// <summary>
        /// Handlers added after Complete never run here; Unity calls them at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            if (_isDone) return;
            progress = 1f;
            _isDone = true;
            completed?.Invoke(this);
        }
    }
}
