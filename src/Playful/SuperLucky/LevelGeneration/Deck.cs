using System.Collections.Generic;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// An ordered pile of cards. Cards are drawn from the top, which is the end of the list, so a
    /// card inserted at index 0 comes out last.
    /// </summary>
    public class Deck<T>
    {
        private readonly List<T> _cards = new List<T>();

        public int CardCount { get { return _cards.Count; } }

        public void AddCard(T card, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                _cards.Add(card);
            }
        }

        public void InsertCard(int index, T card)
        {
            _cards.Insert(index, card);
        }

        /// <summary>
        /// Takes the top card; an empty deck gives the default value.
        /// </summary>
        public T Draw()
        {
            if (_cards.Count == 0)
            {
                return default(T);
            }
            T card = _cards[_cards.Count - 1];
            _cards.RemoveAt(_cards.Count - 1);
            return card;
        }

        /// <summary>
        /// Fisher-Yates shuffle on UnityEngine.Random, so a seeded generator shuffles the same way.
        /// </summary>
        public void Shuffle()
        {
            for (int i = _cards.Count - 1; i > 0; --i)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T swap = _cards[i];
                _cards[i] = _cards[j];
                _cards[j] = swap;
            }
        }
    }
}
