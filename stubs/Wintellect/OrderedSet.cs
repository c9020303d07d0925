// Stand-in for Wintellect.PowerCollections.OrderedSet<T>: a set kept sorted by the items' own comparison;
// items that compare equal count as one, and adding such an item replaces the one held.
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    public class OrderedSet<T> : IEnumerable<T>
    {
        readonly List<T> _items = new List<T>();
        readonly IComparer<T> _comparer;

        public OrderedSet() : this(Comparer<T>.Default) { }

        public OrderedSet(IComparer<T> comparer) { _comparer = comparer; }

        public int Count { get { return _items.Count; } }

        public T this[int index] { get { return _items[index]; } }

        // Binary search: the index of an equal item, else the bitwise complement of where it would go.
        int Find(T item)
        {
            int lo = 0, hi = _items.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2, c = _comparer.Compare(_items[mid], item);
                if (c == 0) return mid;
                if (c < 0) lo = mid + 1; else hi = mid - 1;
            }
            return ~lo;
        }

        // Returns true if the item was new; an equal item already held is replaced.
        public bool Add(T item)
        {
            int i = Find(item);
            if (i >= 0) { _items[i] = item; return false; }
            _items.Insert(~i, item);
            return true;
        }

        public bool Remove(T item)
        {
            int i = Find(item);
            if (i < 0) return false;
            _items.RemoveAt(i);
            return true;
        }

        public bool Contains(T item) { return Find(item) >= 0; }

        public void Clear() { _items.Clear(); }

        public T GetFirst()
        {
            if (_items.Count == 0) throw new System.InvalidOperationException("The collection is empty.");
            return _items[0];
        }

        public T GetLast()
        {
            if (_items.Count == 0) throw new System.InvalidOperationException("The collection is empty.");
            return _items[_items.Count - 1];
        }

        public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
