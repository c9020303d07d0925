/*
 * A score event that carries a float amount along with level and region. It keeps the base merge
 * rule, so scores for the same level and region combine by adding this score into the argument;
 * for example, 20 merged into 30 gives 50.
 */
using Playful.SuperLucky.WorldMap;
using System;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    [Serializable]
    public class ScoreStatEvent : BaseGameStat
    {
        public float Score;

        public override string RootStatKey
        {
            get
            {
                return "Score";
            }
        }

        public ScoreStatEvent(float score, string levelId, string regionId) : base(levelId, regionId)
        {
            this.Score = score;
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            var asScoreStat = statEventToMergeWith as ScoreStatEvent;
            if (asScoreStat == null)
                return;
            asScoreStat.Score += this.Score;
        }

        public override void DebugLog()
        {
        }
    }
}
