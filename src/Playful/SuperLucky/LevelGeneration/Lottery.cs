using System;
using System.Collections.Generic;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// Weighted draw: each item holds a number of tickets and is drawn with a chance of its tickets
    /// over the total. Drawing does not remove the item.
    /// </summary>
    public class Lottery<T>
    {
        public class ScoredWeight
        {
            public T Value;
            public int Tickets;
        }

        private readonly List<ScoredWeight> _items = new List<ScoredWeight>();

        public Lottery()
        {
        }

        public Lottery(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item, 1);
            }
        }

        public IEnumerable<ScoredWeight> EachItem { get { return _items; } }

        private int TotalTickets()
        {
            int total = 0;
            foreach (var item in _items)
            {
                total += item.Tickets;
            }
            return total;
        }

        /// <summary>
        /// Items with no tickets are kept but can never be drawn.
        /// </summary>
        public void Add(T item, int tickets)
        {
            _items.Add(new ScoredWeight { Value = item, Tickets = Math.Max(0, tickets) });
        }

        /// <summary>
        /// Keeps only the items the predicate accepts.
        /// </summary>
        public void Filter(Func<T, bool> keep)
        {
            _items.RemoveAll(item => !keep(item.Value));
        }

        /// <summary>
        /// Draws on UnityEngine.Random; with no tickets at all the default value comes back.
        /// </summary>
        public T Draw()
        {
            int total = TotalTickets();
            if (total <= 0)
            {
                return default(T);
            }
            int ticket = UnityEngine.Random.Range(0, total);
            foreach (var item in _items)
            {
                if (ticket < item.Tickets)
                {
                    return item.Value;
                }
                ticket -= item.Tickets;
            }
            return default(T);
        }
    }
}
