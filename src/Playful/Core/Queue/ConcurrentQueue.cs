using System.Collections.Generic;

namespace Playful.Core.Queue
{
    /// <summary>
    /// A first-in first-out queue that several threads can use at once; every call takes the queue's lock.
    /// </summary>
    public class ConcurrentQueue<T>
    {
        readonly Queue<T> _queue = new Queue<T>();

        public int Count
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
            }
        }

        public T Dequeue()
        {
            lock (_queue)
            {
                return _queue.Dequeue();
            }
        }
    }
}
