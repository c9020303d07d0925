using System;
using System.Collections.Generic;

namespace Playful.Core.Pool
{
    /// <summary>
    /// Reuses objects made by a create function. Released objects are reset and handed out again;
    /// when none are free, the pool grows by its grow size.
    /// </summary>
    public class ObjectPool<T>
    {
        readonly Func<T> _create;
        readonly Action<T> _reset;
        readonly int _growSize;
        readonly Stack<T> _free = new Stack<T>();
        readonly List<T> _all = new List<T>();

        public ObjectPool(Func<T> create, Action<T> reset = null, int initialSize = 0, int growSize = 1)
        {
            _create = create;
            _reset = reset;
            _growSize = Math.Max(1, growSize);
            Grow(initialSize);
        }

        void Grow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                T item = _create();
                _all.Add(item);
                _free.Push(item);
            }
        }

        public T GetObject()
        {
            if (_free.Count == 0)
            {
                Grow(_growSize);
            }
            return _free.Pop();
        }

        public void ReleaseObject(T item)
        {
            if (_reset != null)
            {
                _reset(item);
            }
            _free.Push(item);
        }

        /// <summary>
        /// Hands every object the pool made to the destroy function and empties the pool.
        /// </summary>
        public void Shutdown(Action<T> destroy)
        {
            if (destroy != null)
            {
                foreach (T item in _all)
                {
                    destroy(item);
                }
            }
            _all.Clear();
            _free.Clear();
        }
    }
}
