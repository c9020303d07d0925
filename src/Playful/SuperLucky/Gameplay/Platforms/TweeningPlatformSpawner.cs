/*
 * Cycles a fixed pool of platform objects from this transform to a destination. Each launched
 * platform gets a new TweenTo component and is pulled from the free list into the used list.
 * OnEnable rebuilds the pool and derives the trip time, spawn interval and spacing, optionally
 * prewarms platforms along the path, then starts a spawn loop. After the trip time a deactivation
 * coroutine removes the tween, moves the platform back to the start and returns it to the end of
 * the free list. OnDisable stops all coroutines, resets platforms still in use and empties both
 * lists for the next OnEnable.
 */
using Playful.SuperLucky.Events;
using Playful.Unity.Debug;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Platforms
{
    public class TweeningPlatformSpawner : MonoBehaviour
    {
        /// <summary>
        /// Selects how _movementRate is read: Time treats it as seconds per trip, and Speed as
        /// units per second, which is converted to a trip time.
        /// </summary>
        enum MovementType
        {
            Time,
            Speed
        }

        [Tooltip("An array of gameobjects to be spawned and tweened.")]
        [SerializeField]
        private GameObject[] _tweenPlatforms;

        [SerializeField]
        [Tooltip("This is how many active platforms you want. " +
                 "NOTE: THIS SHOULD BE AT LEAST ONE LESS " +
                 " THAN THE NUMBER OF TWEEN PLATFORMS!")]
        private int _numberActivePlatformsDesired = 1;

        [SerializeField]
        [Tooltip("If true, platforms will be dispersed along path as if they'd " +
                 "already been running before the level began.")]
        private bool _prewarm = false;

        [SerializeField]
        private Transform _destination;
        /// <summary>
        /// Straight-line distance from this transform to _destination, measured each time the
        /// spawner is enabled.
        /// </summary>
        private float _travelDistance;

        [SerializeField]
        private float _movementRate = 10;
        [SerializeField]
        private MovementType _movement;
        /// <summary>
        /// Inspector value of _movementRate, kept because the Speed conversion overwrites
        /// _movementRate and a second enable must start from the original number.
        /// </summary>
        private float _baseMovementRate;

        [SerializeField]
        [Tooltip("If true, platforms will be uniformly dispersed along " +
                 "the length of the path and Activation Rate will be ignored.")]
        private bool _evenlyDispersePlatforms = true;
        [Tooltip("If 'Evenly Disperse Platforms' is false, this dictates how often each " +
                 "platform spawns.")]
        [SerializeField]
        private float _activationRate = 0.5f;

        /// <summary>
        /// Distance along the path between consecutive platforms, used when prewarming to offset
        /// each platform.
        /// </summary>
        private float _prewarmSegmentLength = 0;
        /// <summary>
        /// Seconds the spawn loop waits between spawns, either _activationRate or derived from the
        /// trip time.
        /// </summary>
        private float _realActivationRate = 0;

        [SerializeField]
        private bool _tweenRotation = false;

        [Tooltip("When a platform reaches its destination, does it despawn?")]
        [SerializeField]
        private bool _deactivateOnReachedDestination = true;

        /// <summary>
        /// Used and free together hold every pool platform; GetPlatform moves from free to used,
        /// and DeactivatePlatform moves back.
        /// </summary>
        private List<GameObject> _usedPlatforms = new List<GameObject>();
        private List<GameObject> _freePlatforms = new List<GameObject>();

        [SerializeField]
        private Color _debugLineColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);

        private void Awake()
        {
            // Awake runs before the first OnEnable, so the base value is captured before any
            // conversion.
            _baseMovementRate = _movementRate;
        }

        void OnEnable()
        {
            if (_numberActivePlatformsDesired > _tweenPlatforms.Length)
            {
                DebugPlayful.LogError("The number of desired platforms exceeds the number of platforms " +
                                  "in the pool (Tween Platforms)");
            }

            InitializePlatformSpawner();

            // if prewarming, set and prep tween components on platforms
            if (_prewarm)
            {
                PreWarmPlatforms();
            }

            StartCoroutine(ActivatePlatforms());
        }

        private void InitializePlatformSpawner()
        {
            // Restores the inspector rate so a disable and enable cycle does not convert Speed to
            // time twice.
            _movementRate = _baseMovementRate;
            // make sure we can actually run through this function
            _travelDistance = (transform.position - _destination.position).magnitude;
            // Each failed check returns before the free list is filled.
            if (_travelDistance <= 0)
            {
                DebugPlayful.LogError("Travel distance should be greater than zero!");
                return;
            }

            if (_movementRate <= 0)
            {
                DebugPlayful.LogError("Divide by zero! Movement Rate should be greater than zero!");
                return;
            }

            if (_numberActivePlatformsDesired <= 0)
            {
                DebugPlayful.LogError("Divide by zero! Number Active Platforms Desired " +
                                  "should be greater than zero!");
                return;
            }

            // cache needed variables and init
            if (_movement == MovementType.Speed)
            {
                // Converts speed to trip time, for example a distance of 20 at speed 10 gives 2
                // seconds; from here on _movementRate is always seconds per trip.
                _movementRate = _travelDistance / _movementRate;
            }

            // OnDisable cleared both lists, so the pool is refilled from the inspector array on
            // every enable.
            _freePlatforms.AddRange(_tweenPlatforms);

            // Must run after the Speed conversion, because the even-dispersal interval divides the
            // trip time.
            SetActivationRate();

            if(_evenlyDispersePlatforms)
            {
                // For example, with a distance of 20 and 4 platforms, each platform starts 5 units
                // behind the previous one.
                _prewarmSegmentLength = _travelDistance / _numberActivePlatformsDesired;
            }
            else
            {
                if (_movement == MovementType.Speed)
                {
                    // After the Speed conversion _movementRate is a trip time, so the distance
                    // between spawns is worked out the same way as in the Time branch.
                    _prewarmSegmentLength = (_realActivationRate * _travelDistance) / _movementRate;
                }
                else
                {
                    _prewarmSegmentLength = (_realActivationRate * _travelDistance) / _movementRate;
                }
            }
        }

        private void SetActivationRate()
        {
            _realActivationRate = _activationRate;
            if (_evenlyDispersePlatforms)
            {
                // Spreads the desired platforms over one trip: a 2 second trip with 4 platforms
                // spawns one every 0.5 seconds.
                _realActivationRate = _movementRate / _numberActivePlatformsDesired;
            }
        }

        private void PreWarmPlatforms()
        {
            // Places the desired number of platforms at once, with i = 0 at the start and each
            // later one a segment further along, so the path looks already in use.
            for (int i = 0; i < _numberActivePlatformsDesired; i++)
            {
                // cache non tween related variables
                float trueMovementRate = _movementRate;
                // Platforms are active before their tween is configured; if no tween is added, the
                // full trip time is still used for deactivation.
                GameObject platform = GetPlatform();
                if (platform != null)
                {
                    platform.SetActive(true);

                    // create a tween and init it
                    TweenTo tween = platform.AddComponent<TweenTo>();
                    if (tween != null)
                    {
                        // configure tween
                        tween.SetTarget(_destination);
                        tween.SetTweenRotation(_tweenRotation);
                        tween.SetObjectToMove(platform.transform);

                        // when prewarmed, platforms spawn/start tweening from locations along the path
                        float travelDistanceTraveled = _prewarmSegmentLength * i;

                        // determine the fractional component we're along the travel distance
                        float timelineFraction = travelDistanceTraveled / _travelDistance;

                        // determine the actual movement time
                        trueMovementRate = _movementRate - (_movementRate * timelineFraction);

                        // determine where along the path the platform starts
                        Vector3 prewarmPos = Vector3.Lerp(transform.position, _destination.position,
                                                          timelineFraction);

                        // do some math to figure out where platforms should be along
                        // the movement path instead of spawning at the very beginning
                        // next, move the platform to that location
                        platform.transform.position = prewarmPos;

                        // the remaining time the platform travels
                        tween.SetTweenTime(trueMovementRate);
                    }

                    if (_deactivateOnReachedDestination)
                    {
                        // The wait matches the shortened tween time, so a prewarmed platform
                        // returns to the pool after its remaining trip. For example, with a
                        // segment of 5, i = 2 and a distance of 20, the fraction is 0.5 and a 2
                        // second trip leaves 1 second.
                        StartCoroutine(DeactivatePlatform(platform, trueMovementRate));
                    }
                }
            }
        }

        /// <summary>
        /// Each pass waits first and then spawns at most one platform, so the first regular spawn
        /// comes one interval after enabling, even after a prewarm.
        /// </summary>
        private IEnumerator ActivatePlatforms()
        {
            while(isActiveAndEnabled)
            {
                yield return new WaitForSeconds(_realActivationRate);   // rate how often platforms spawn

                // if there are free spots, spawn platforms
                if (_usedPlatforms.Count < _numberActivePlatformsDesired)
                {
                    GameObject platform = GetPlatform();
                    if (platform != null)
                    {
                        platform.SetActive(true);

                        TweenTo tween = platform.AddComponent<TweenTo>();
                        if (tween != null)
                        {
                            // configure
                            tween.SetTarget(_destination);
                            tween.SetTweenRotation(_tweenRotation);
                            tween.SetObjectToMove(platform.transform);
                            // Regular spawns start at this transform, where DeactivatePlatform and
                            // OnDisable left them, and run the full trip time.
                            tween.SetTweenTime(_movementRate);
                        }

                        if (_deactivateOnReachedDestination)
                        {
                            StartCoroutine(DeactivatePlatform(platform, _movementRate));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the front of the free list, so together with DeactivatePlatform appending to the
        /// back, platforms are reused in first-in first-out order. A null entry returns null and
        /// leaves both lists unchanged.
        /// </summary>
        private GameObject GetPlatform()
        {
            GameObject platform = _freePlatforms[0];
            if (platform == null)
            {
                return null;
            }

            _usedPlatforms.Add(platform);
            _freePlatforms.Remove(platform);

            return platform;
        }

        /// <summary>
        /// Waits the same time given to the tween, then undoes the spawn: removes the tween, resets
        /// the transform to the spawner's pose and returns the platform to the free list.
        /// </summary>
        private IEnumerator DeactivatePlatform(GameObject platform, float travelTime)
        {
            if (platform != null)
            {
                yield return new WaitForSeconds(travelTime);

                // A fresh TweenTo is added on every spawn, so the old one must be removed or the
                // platform would carry several.
                DestroyTweenComponent(platform);

                // move platform back to the beginning
                platform.transform.position = transform.position;
                platform.transform.rotation = transform.rotation;

                // move back to free list
                _usedPlatforms.Remove(platform);
                _freePlatforms.Add(platform);

                // set back to inactive
                platform.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        private void OnDisable()
        {
            // Stops the pending deactivation coroutines first, so they cannot move platforms
            // between the lists while the lists are reset and cleared.
            StopAllCoroutines();
            // check if any platforms are in use, if so reset their transforms and tween components
            for (int i = 0; i < _usedPlatforms.Count; i++)
            {
                if (_usedPlatforms[i] != null)
                {
                    GameObject platform = _usedPlatforms[i];

                    DestroyTweenComponent(platform);

                    // move platform back to beginning
                    platform.transform.position = transform.position;
                    platform.transform.rotation = transform.rotation;
                    platform.SetActive(false);
                }
            }

            // Both lists are emptied rather than restored, because InitializePlatformSpawner
            // refills the free list from the array on the next enable.
            _freePlatforms.Clear();
            _usedPlatforms.Clear();
        }

        private void DestroyTweenComponent(GameObject tweeny)
        {
            TweenTo tweenComponent = tweeny.GetComponent<TweenTo>();
            if (tweenComponent != null)
            {
                Destroy(tweenComponent);
            }
        }

        /// <summary>
        /// Draws the travel path in the editor Scene view in the chosen color, once a destination
        /// is assigned.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = _debugLineColor;
            if (_destination != null)
            {
                Gizmos.DrawLine(transform.position, _destination.position);
            }
        }
    }
}
