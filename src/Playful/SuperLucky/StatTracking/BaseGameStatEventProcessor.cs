/*
 * Base for processors that turn a BaseGameStat into updates on a shared StatTracker. Subclasses
 * override Process, cast the event, and build keys with the three helpers below.
 */
using Playful.SuperLucky.Records;
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    public abstract class BaseGameStatEventProcessor : IStatEventProcessor
    {
        private StatTracker _statTracker;
        protected StatTracker Tracker { get { return _statTracker; } }

        protected BaseGameStatEventProcessor(StatTracker statTracker)
        {
            _statTracker = statTracker;
        }

        public virtual void Process(IStatEvent statEvent, string id = "")
        {
        }

        protected string GetLevelKey(BaseGameStat baseGameStat)
        {
            // For example, RootStatKey "Score" with LevelId "L1" gives "Score.L1"; an empty or
            // null level id leaves just "Score".
            var newKeyStr = baseGameStat.RootStatKey;
            if (!string.IsNullOrEmpty(baseGameStat.LevelId))
                newKeyStr += "." + baseGameStat.LevelId;
            return newKeyStr;
        }

        protected string GetRegionKey(BaseGameStat baseGameStat)
        {
            // The dot is added even when RegionId is empty, which gives "Score." in that case.
            return baseGameStat.RootStatKey + "." + baseGameStat.RegionId;
        }

        protected string GetGlobalKey(BaseGameStat baseGameStat)
        {
            return baseGameStat.RootStatKey;
        }
    }
}
