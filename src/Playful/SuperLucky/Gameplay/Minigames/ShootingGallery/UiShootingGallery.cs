/*
 * Drives the shooting gallery's score, ball count, round countdown, retry and time-remaining
 * displays from global minigame events. Start finds the manager and ammo manager in the scene and
 * fills in the labels. The event handlers then refresh totals by querying those managers instead
 * of reading totals from the events. Points and ammo changes tied to a target also spawn a
 * floating text above it, red for losses and white for gains. Update rewrites the countdown each
 * frame during the pause before a round.
 */
using Playful.Unity.Events;
using UnityEngine;
using TMPro;

namespace Playful.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    public class UiShootingGallery : MonoBehaviour
    {
        [SerializeField] private GameObject _retryLabels;
        [SerializeField] private TextMeshPro _scoreLabel;
        [SerializeField] private TextMeshPro _ballLabel;
        [SerializeField] private GameObject _timeRemainingObject;
        [SerializeField] private TextMeshPro _nextRoundLabel;

        /// <summary>
        /// Looked up once in Start with FindObjectOfType, so managers created later are not picked
        /// up.
        /// </summary>
        private ShootingGalleryManager _shootingGallerManager;
        private ShootingGalleryAmmoManager _ammoManager;

        private void Start()
        {
            _shootingGallerManager = FindObjectOfType<ShootingGalleryManager>();
            _ammoManager = FindObjectOfType<ShootingGalleryAmmoManager>();

            if (_scoreLabel != null)
            {
                _scoreLabel.SetText("Score: " + _shootingGallerManager.GetPointTotal());
            }

            // The ball label is shown only when an ammo manager exists and is hidden otherwise.
            if (_ammoManager != null && _ballLabel != null)
            {
                _ballLabel.gameObject.SetActive(true);
                _ballLabel.SetText("Baseballs Remaining: " + _ammoManager.GetAmmoCount());
            }
            else if (_ballLabel != null)
            {
                _ballLabel.gameObject.SetActive(false);
            }

            if (_nextRoundLabel != null)
            {
                _nextRoundLabel.SetText(string.Empty);
            }

            if (_timeRemainingObject != null)
            {
                _timeRemainingObject.SetActive(true);
            }

            // Registered only if a global node exists at Start; OnDestroy removes the same five
            // handlers.
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.PointsScoredEvent>(OnPointsScoredEvent);
                GlobalEvents.Node.RegisterEventHandler<MinigameManager.MinigameOverEvent>(OnShootingGalleryGameOverEvent);
                GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.AmmoAmountChangedEvent>(OnAmmoAmountChangedEvent);
                GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
                GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundEndEvent>(OnRoundEndEvent);
            }
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.PointsScoredEvent>(OnPointsScoredEvent);
                GlobalEvents.Node.RemoveEventHandler<MinigameManager.MinigameOverEvent>(OnShootingGalleryGameOverEvent);
                GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.AmmoAmountChangedEvent>(OnAmmoAmountChangedEvent);
                GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
                GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundEndEvent>(OnRoundEndEvent);
            }
        }

        private void Update()
        {
            if (_nextRoundLabel != null && _shootingGallerManager != null)
            {
                // Updates only while RoundStartTimer is positive; once it reaches zero the last
                // text stays until OnRoundStartEvent replaces it. Example: round 2 of 3 with 2.6
                // seconds left shows "Round: 2/3" with "Next Round In: 3" below it.
                if (_shootingGallerManager.RoundStartTimer > 0)
                {
                    string text = GetRoundsString();

                    if (!string.IsNullOrEmpty(text))
                    {
                        text += "\n";
                    }

                    text += "Next Round In: " + Mathf.RoundToInt(_shootingGallerManager.RoundStartTimer);
                    _nextRoundLabel.SetText(text);
                }
            }
        }

        private void OnPointsScoredEvent(ShootingGalleryManager.PointsScoredEvent e)
        {
            if (_scoreLabel != null)
            {
                _scoreLabel.SetText("Score: " + _shootingGallerManager.GetPointTotal());
            }

            // The score total is refreshed for every event, but a flyoff needs a source target and
            // a nonzero amount.
            if (e.SourceTarget == null || e.PointsScored == 0)
            {
                return;
            }

            ShootingGalleryTarget target = e.SourceTarget;
            int points = e.PointsScored;

            Vector3 pos = GetDefaultFlyoffTextPosition(target);

            string text = PointValueToString(points);
            GameObject clone = ShowFlyoffText(text, pos, points < 0 ? true : false);

            if (clone != null)
            {
                TextMeshPro textMesh = clone.GetComponent<TextMeshPro>();
                if (textMesh != null)
                {
                    // Raises the flyoff by its text container height above the computed point, so
                    // the text sits over the target.
                    clone.transform.position = new Vector3(pos.x, pos.y + textMesh.textContainer.height, pos.z);
                }
            }
        }
       
        private void OnShootingGalleryGameOverEvent(MinigameManager.MinigameOverEvent e)
        {
            ShowRetryLabels();
        }

        private void OnAmmoAmountChangedEvent(ShootingGalleryManager.AmmoAmountChangedEvent e)
        {
            if (_ballLabel != null && _ammoManager != null)
            {
                _ballLabel.SetText("Baseballs Remaining: " + _ammoManager.GetAmmoCount());
            }
            // Same rule as for points: the ball label is always refreshed, but a flyoff needs a
            // target and a nonzero change. For example, a change of -2 shows "-2x balls" in red.
            if (e.SourceTarget == null || e.ChangedAmount == 0)
            {
                return;
            }

            ShootingGalleryTarget target = e.SourceTarget;
            int ballAmount = e.ChangedAmount;

            Vector3 pos = GetDefaultFlyoffTextPosition(target);
            string text = PointValueToString(ballAmount);
            text += "x balls";
            ShowFlyoffText(text, pos, ballAmount < 0 ? true : false);
        }

        private void OnRoundStartEvent(ShootingGalleryManager.RoundStartEvent e)
        {
            if (_nextRoundLabel != null)
            {
                _nextRoundLabel.SetText(GetRoundsString());
            }
            if(_timeRemainingObject != null)
            {
                _timeRemainingObject.SetActive(true);
            }
        }

        private void OnRoundEndEvent(ShootingGalleryManager.RoundEndEvent e)
        {
            if (_timeRemainingObject != null)
            {
                _timeRemainingObject.SetActive(false);
            }
        }

        private string GetRoundsString()
        {
            if (_shootingGallerManager != null)
            {
                // A single-round game shows no round prefix; for example, NumRounds 3 and
                // RoundNumber 1 give "Round: 1/3".
                return (_shootingGallerManager.NumRounds > 1 ? "Round: " + _shootingGallerManager.RoundNumber + "/" + _shootingGallerManager.NumRounds : string.Empty);
            }
            return string.Empty;
        }

        /// <summary>
        /// Game-over display: reveals the retry labels, clears the countdown text and hides the
        /// time-remaining object.
        /// </summary>
        private void ShowRetryLabels()
        {
            if (_retryLabels != null)
            {
                _retryLabels.SetActive(true);
            }
            if (_nextRoundLabel != null)
            {
                _nextRoundLabel.SetText(string.Empty);
            }
            if (_timeRemainingObject != null)
            {
                _timeRemainingObject.SetActive(false);
            }
        }

        private GameObject ShowFlyoffText(string text, Vector3 position, bool penalty)
        {
            // Red marks a penalty and white a gain; the returned object may be null, which
            // OnPointsScoredEvent checks.
            return Score.Show(text, position, penalty ? Color.red : Color.white, 1f, false, "UI/UIScoreFlyoff", false);
        }

        private Vector3 GetDefaultFlyoffTextPosition(ShootingGalleryTarget target)
        {
            Vector3 pos = target.transform.position;
            // Only a collider on the target's own object is used; without one, the flyoff starts
            // at the target's pivot. With one, x and z stay at the pivot and y moves to the
            // collider's top.
            Collider col = target.GetComponent<Collider>();
            if(col != null)
            {
                pos = new Vector3(pos.x, col.bounds.max.y, pos.z);
            }
            return pos;
        }

        private string PointValueToString(int value)
        {
            // Positive values get a plus sign, so 5 becomes "+5"; negative values keep their own
            // minus sign, and 0 stays "0".
            if (value > 0)
            {
                return string.Format("+{0}", value);
            }
            return value.ToString();
        }
    }
}
