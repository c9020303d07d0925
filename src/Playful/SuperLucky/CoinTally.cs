using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky
{
    /// <summary>
    /// How many coins, special coins and keys each scene holds, kept in the CoinTally resource.
    /// Scenes it does not list hold none.
    /// </summary>
    public class CoinTally : ScriptableObject
    {
        public const string ResourcePath = "CoinTally";

        [Serializable]
        public class SceneTally
        {
            public string Scene;
            public int Coins;
            public int SpecialCoins;
            public int Keys;
        }

        public List<SceneTally> Scenes = new List<SceneTally>();

        private static CoinTally _instance;

        /// <summary>
        /// Loaded on first use; an empty tally when the resource is missing.
        /// </summary>
        public static CoinTally Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<CoinTally>(ResourcePath);
                    if (_instance == null)
                    {
                        _instance = CreateInstance<CoinTally>();
                    }
                }
                return _instance;
            }
        }

        private SceneTally Find(string scene)
        {
            return Scenes.Find(s => string.Equals(s.Scene, scene, StringComparison.OrdinalIgnoreCase));
        }

        public int GetCoinsForScene(string scene)
        {
            var tally = Find(scene);
            return tally != null ? tally.Coins : 0;
        }

        public int GetSpecialCoinsForScene(string scene)
        {
            var tally = Find(scene);
            return tally != null ? tally.SpecialCoins : 0;
        }

        public int GetKeyCountForScene(string scene)
        {
            var tally = Find(scene);
            return tally != null ? tally.Keys : 0;
        }
    }
}
