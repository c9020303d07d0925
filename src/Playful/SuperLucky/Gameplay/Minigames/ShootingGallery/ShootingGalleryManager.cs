/*
 * Drives the gallery as a timed loop in Update: a _timeBetweenRounds countdown, then a
 * _roundDuration round, repeated until _numRounds rounds have ended, then Finish. Targets report
 * themselves through global spawn and destroy events, which fill and empty _liveTargets, so a
 * round also ends when its last tracked target is destroyed. HitTargetEvent adds the target's
 * points and passes its ball change to ShootingGalleryAmmoManager, which calls Finish back when
 * the balls run out. Finish or an outside MinigameOverEvent sets _isOver and stops the loop; only
 * Finish sends EndMinigameEvent.
 */
using System.Collections.Generic;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    /// <summary>
    /// Runs the gallery: NumRounds rounds of _roundDuration seconds, each after a countdown of
    /// _timeBetweenRounds. A round ends early once every target it spawned is gone. Hits score the
    /// target's reward (or penalty) and change the balls; after the last round the minigame ends,
    /// won when the points reach _pointsToWin.
    /// </summary>
    public class ShootingGalleryManager : MonoBehaviour
    {
        /// <summary>
        /// These nested events travel on GlobalEvents.Node: this class sends RoundStart, RoundEnd
        /// and PointsScored; it listens for TargetSpawned, TargetDestroyed and HitTarget; the ammo
        /// manager sends AmmoAmountChanged.
        /// </summary>
        public class TargetSpawnedEvent : CoreEvent
        {
            public TargetSpawnedEvent(ShootingGalleryTarget target) { Target = target; }
            public ShootingGalleryTarget Target { get; private set; }
        }

        public class TargetDestroyedEvent : CoreEvent
        {
            public TargetDestroyedEvent(ShootingGalleryTarget target) { Target = target; }
            public ShootingGalleryTarget Target { get; private set; }
        }

        public class HitTargetEvent : CoreEvent
        {
            public HitTargetEvent(ShootingGalleryTarget target) { Target = target; }
            public ShootingGalleryTarget Target { get; private set; }
        }

        public class RoundStartEvent : CoreEvent
        {
            public RoundStartEvent(int roundNumber) { RoundNumber = roundNumber; }
            public int RoundNumber { get; private set; }
        }

        public class RoundEndEvent : CoreEvent
        {
            public RoundEndEvent(int roundNumber) { RoundNumber = roundNumber; }
            public int RoundNumber { get; private set; }
        }

        public class PointsScoredEvent : CoreEvent
        {
            public PointsScoredEvent(ShootingGalleryTarget sourceTarget, int pointsScored)
            {
                SourceTarget = sourceTarget;
                PointsScored = pointsScored;
            }
            public ShootingGalleryTarget SourceTarget { get; private set; }
            public int PointsScored { get; private set; }
        }

        public class AmmoAmountChangedEvent : CoreEvent
        {
            public AmmoAmountChangedEvent(ShootingGalleryTarget sourceTarget, int changedAmount)
            {
                SourceTarget = sourceTarget;
                ChangedAmount = changedAmount;
            }
            public ShootingGalleryTarget SourceTarget { get; private set; }
            public int ChangedAmount { get; private set; }
        }

        [SerializeField] private int _numRounds = 3;
        [SerializeField] private float _roundDuration = 20f;
        [SerializeField] private float _timeBetweenRounds = 3f;
        [SerializeField] private int _pointsToWin = 50;

        private int _points;
        private int _roundNumber;
        /// <summary>
        /// Only the timer matching _inRound is advanced in Update: _roundStartTimer between rounds,
        /// _roundTimer during one.
        /// </summary>
        private float _roundStartTimer;
        private float _roundTimer;
        private bool _inRound;
        /// <summary>
        /// Set by Finish or OnMinigameOver and never cleared, so an instance runs the gallery only
        /// once.
        /// </summary>
        private bool _isOver;
        /// <summary>
        /// Targets spawned during the current round and not yet destroyed.
        /// </summary>
        private readonly List<ShootingGalleryTarget> _liveTargets = new List<ShootingGalleryTarget>();
        private ShootingGalleryAmmoManager _ammoManager;

        public int NumRounds { get { return _numRounds; } }
        public int RoundNumber { get { return _roundNumber; } }
        /// <summary>Seconds until the next round starts; zero during a round.</summary>
        public float RoundStartTimer { get { return _roundStartTimer; } }

        public int GetPointTotal()
        {
            return _points;
        }

        private void Start()
        {
            _ammoManager = FindObjectOfType<ShootingGalleryAmmoManager>();
            // The first round waits the same countdown as later ones: with 3 seconds it starts
            // after 3 seconds of frames.
            _roundStartTimer = _timeBetweenRounds;
            // OnDestroy removes these handlers only while GlobalEvents still has an instance.
            GlobalEvents.Node.RegisterEventHandler<HitTargetEvent>(OnHitTarget);
            GlobalEvents.Node.RegisterEventHandler<TargetSpawnedEvent>(OnTargetSpawned);
            GlobalEvents.Node.RegisterEventHandler<TargetDestroyedEvent>(OnTargetDestroyed);
            GlobalEvents.Node.RegisterEventHandler<MinigameManager.MinigameOverEvent>(OnMinigameOver);
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<HitTargetEvent>(OnHitTarget);
                GlobalEvents.Node.RemoveEventHandler<TargetSpawnedEvent>(OnTargetSpawned);
                GlobalEvents.Node.RemoveEventHandler<TargetDestroyedEvent>(OnTargetDestroyed);
                GlobalEvents.Node.RemoveEventHandler<MinigameManager.MinigameOverEvent>(OnMinigameOver);
            }
        }

        private void Update()
        {
            if (_isOver)
            {
                return;
            }
            if (!_inRound)
            {
                // Overshoot past zero is dropped, because StartRound sets the timer to zero.
                _roundStartTimer -= Time.deltaTime;
                if (_roundStartTimer <= 0f)
                {
                    StartRound();
                }
            }
            else
            {
                _roundTimer -= Time.deltaTime;
                if (_roundTimer <= 0f)
                {
                    EndRound();
                }
            }
        }

        private void StartRound()
        {
            // Rounds number from 1: the first call turns 0 into 1, which RoundStartEvent reports.
            _roundNumber++;
            _inRound = true;
            _roundStartTimer = 0f;
            _roundTimer = _roundDuration;
            // Clearing here stops leftover targets from an earlier round from ending this one:
            // removing them later finds nothing, so it does nothing.
            _liveTargets.Clear();
            GlobalEvents.Node.SendExplicitEvent(new RoundStartEvent(_roundNumber));
        }

        private void EndRound()
        {
            _inRound = false;
            GlobalEvents.Node.SendExplicitEvent(new RoundEndEvent(_roundNumber));
            // With _numRounds 3, the end of round 3 finishes the game; a round ended early by its
            // targets still counts.
            if (_roundNumber >= _numRounds)
            {
                Finish();
            }
            else
            {
                _roundStartTimer = _timeBetweenRounds;
            }
        }

        /// <summary>
        /// Ends the minigame now, won when the points reach _pointsToWin.
        /// </summary>
        public void Finish()
        {
            // This guard lets EndRound and the ammo manager both call Finish without sending a
            // second EndMinigameEvent.
            if (_isOver)
            {
                return;
            }
            _isOver = true;
            _inRound = false;
            // Reaching the threshold wins: 50 points against _pointsToWin 50 is a Win, 49 is a
            // Lose.
            var result = _points >= _pointsToWin ? MinigameManager.MinigameEndResult.Win : MinigameManager.MinigameEndResult.Lose;
            GlobalEvents.Node.SendExplicitEvent(new MinigameManager.EndMinigameEvent(result));
        }

        private void OnTargetSpawned(TargetSpawnedEvent e)
        {
            // Targets spawned between rounds are not tracked and can never end a round; duplicate
            // spawn events are ignored.
            if (_inRound && e.Target != null && !_liveTargets.Contains(e.Target))
            {
                _liveTargets.Add(e.Target);
            }
        }

        private void OnTargetDestroyed(TargetDestroyedEvent e)
        {
            // An untracked target changes nothing. The last tracked target removed during a round
            // ends it at once, even with time left. A round with no tracked targets runs its full
            // duration.
            if (_liveTargets.Remove(e.Target) && _inRound && _liveTargets.Count == 0)
            {
                EndRound();
            }
        }

        private void OnHitTarget(HitTargetEvent e)
        {
            // Only _isOver is checked, so hits between rounds still score.
            if (_isOver || e.Target == null)
            {
                return;
            }
            // The chosen value is added as it is, so a penalty lowers the score only through its
            // own sign.
            int points = e.Target.IsPenalty ? e.Target.PointPenalty : e.Target.PointReward;
            int balls = e.Target.IsPenalty ? e.Target.BallPenalty : e.Target.BallReward;
            _points += points;
            GlobalEvents.Node.SendExplicitEvent(new PointsScoredEvent(e.Target, points));
            if (_ammoManager != null)
            {
                // Points are added before this call, so a hit that empties the balls and triggers
                // Finish is still counted in the result.
                _ammoManager.ChangeAmmo(balls, e.Target);
            }
        }

        private void OnMinigameOver(MinigameManager.MinigameOverEvent e)
        {
            // The minigame was ended from elsewhere: stop the loop without sending
            // EndMinigameEvent.
            _isOver = true;
            _inRound = false;
        }
    }
}
