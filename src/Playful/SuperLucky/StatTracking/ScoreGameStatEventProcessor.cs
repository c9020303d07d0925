/*
 * Adds each score event to the level's running score, then raises the level's high score to that
 * running total when the total is larger.
 */
using Playful.SuperLucky.Records;

namespace Playful.SuperLucky.StatTracking
{
    public class ScoreGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public const string CurrentScoreKey = "CurrentScore";
        public const string HighScoreKey = "HighScore";

        public ScoreGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            var asPickedUp = statEvent as ScoreStatEvent;
            if (asPickedUp != null)
            {
                var levelKeyStr = GetLevelKey(asPickedUp);
                var scoreKeyStr = levelKeyStr + "." + CurrentScoreKey;
                Tracker.UpdateStat(scoreKeyStr, asPickedUp.Score, RecordStatManager.StatStorage.UpdateType.Sum);

                // The total is read after the sum, so the high score compares against the updated
                // value. A running 100 plus an event of 50 gives 150, and the high score becomes
                // the larger of its old value and 150.
                float total = Tracker.GetStatValue(scoreKeyStr);
                Tracker.UpdateStat(levelKeyStr + "." + HighScoreKey, total, RecordStatManager.StatStorage.UpdateType.Max);
            }
        }
    }
}
