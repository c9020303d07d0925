using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// The generation sockets loaded from a resources folder, grouped by category.
    /// </summary>
    public class SocketLookup : MonoBehaviour
    {
        private readonly Dictionary<string, List<GenerationSocket>> _byCategory = new Dictionary<string, List<GenerationSocket>>();

        /// <summary>
        /// Loads every prefab in the folder that carries a GenerationSocket, replacing what was
        /// loaded before.
        /// </summary>
        public void LoadSockets(string folder)
        {
            _byCategory.Clear();
            foreach (var prefab in Resources.LoadAll<GameObject>(folder))
            {
                var socket = prefab.GetComponent<GenerationSocket>();
                if (socket == null)
                {
                    continue;
                }
                string category = socket.CategoryID ?? string.Empty;
                if (!_byCategory.TryGetValue(category, out var list))
                {
                    _byCategory[category] = list = new List<GenerationSocket>();
                }
                list.Add(socket);
            }
        }

        /// <summary>
        /// Null when no socket of the category was loaded.
        /// </summary>
        public List<GenerationSocket> GetListByCategory(string category)
        {
            return category != null && _byCategory.TryGetValue(category, out var list) ? list : null;
        }

        /// <summary>
        /// One entry per socket of the given categories whose chosen set exists, weighted by the
        /// socket's tickets.
        /// </summary>
        public Lottery<DeckBasedLevelGenerator.SetInfo> GetSetInfoLotteryForCategories(List<string> categories, Func<GenerationSocket, ObjectSet> pickSet)
        {
            var lottery = new Lottery<DeckBasedLevelGenerator.SetInfo>();
            foreach (var category in categories)
            {
                var list = GetListByCategory(category);
                if (list == null)
                {
                    continue;
                }
                foreach (var socket in list)
                {
                    var set = pickSet(socket);
                    if (set != null)
                    {
                        lottery.Add(new DeckBasedLevelGenerator.SetInfo { Socket = socket, Set = set }, socket.Tickets);
                    }
                }
            }
            return lottery;
        }
    }
}
