using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// A weighted set of prefabs that generation draws from.
    /// </summary>
    public class ObjectSet : ScriptableObject
    {
        [Serializable]
        public class Item
        {
            public GameObject Prefab;
            public int Tickets = 1;
        }

        public List<Item> Items = new List<Item>();

        /// <summary>
        /// Draws a prefab weighted by tickets on UnityEngine.Random; null when nothing has tickets.
        /// </summary>
        public GameObject GetPrefab()
        {
            var lottery = new Lottery<GameObject>();
            foreach (var item in Items)
            {
                if (item != null && item.Prefab != null)
                {
                    lottery.Add(item.Prefab, item.Tickets);
                }
            }
            return lottery.Draw();
        }

        /// <summary>
        /// Clears a set that has no prefab to give, so callers skip it as if none were assigned.
        /// </summary>
        public static void Prepare(ref ObjectSet set)
        {
            if (set != null && set.Items.TrueForAll(item => item == null || item.Prefab == null || item.Tickets <= 0))
            {
                set = null;
            }
        }
    }
}
