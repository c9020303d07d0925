/*
 * Turns configured objects on or off when Start runs after the level has been completed. A
 * permanent stat records whether this has happened before for this object and level. Start reads
 * that stat, marks it with 1, and then runs the sequence through StaticCoroutine.Do rather than
 * this component's own StartCoroutine. On the first time only, the sequence can be delayed and can
 * turn on an extra set of objects.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Records;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay
{
    public class ToggleOnLevelComplete : MonoBehaviour
    {
        [SerializeField] private string                _levelName;
        [SerializeField] private float                 _delayWhenCompletedFirstTime;
        [SerializeField] private bool                  _onlyToggleFirstTimeObjectsOnFirstTime;
        [SerializeField] private List<GameObject>      _objectsToToggleOn      = new List<GameObject>();
        [SerializeField] private List<GameObject>      _objectsToToggleOff     = new List<GameObject>();
        [SerializeField] private List<GameObject>      _objectsToToggleOnFirstTime = new List<GameObject>();

        // Use this for initialization
        private void Start()
        {
            var completed = SuperLuckyRecordManager.Instance.LevelStats.WasLevelComplete();
            if (completed) {
                // The key joins the GameObject name and _levelName, so an object "Gate" with level
                // "Forest" gives "Gate_Forest"; two objects with the same name and level share one
                // flag.
                var statName    = name + "_" + _levelName;
                // The stat is read before it is written, so firstTime is true only on the first
                // completed Start for this key.
                var firstTime   = SuperLuckyRecordManager.Instance.LevelStats.GetPermanentIntStat(statName) == 0;
                SuperLuckyRecordManager.Instance.LevelStats.SetPermanentStat(statName, 1f);
                StaticCoroutine.Do(DoSequence(firstTime));
            }
        }

        IEnumerator DoSequence(bool firstTimeToggled)
        {
            // The delay applies only on the first time and only when it is positive; later visits
            // toggle at once.
            if (firstTimeToggled && _delayWhenCompletedFirstTime > 0) yield return new WaitForSeconds(_delayWhenCompletedFirstTime);
            
            // The ordinary on and off lists run on every later visit, and on the first visit too
            // unless _onlyToggleFirstTimeObjectsOnFirstTime is set.
            if (!firstTimeToggled || !_onlyToggleFirstTimeObjectsOnFirstTime)
            {
                foreach (var onObj in _objectsToToggleOn) {
                    onObj.SetActive(true);
                }
                foreach (var offObj in _objectsToToggleOff) {
                    offObj.SetActive(false);
                }
            }
            

            // First-time objects are turned on after the delay and after the ordinary lists.
            if (firstTimeToggled) {
                foreach (var onObj in _objectsToToggleOnFirstTime) {
                    onObj.SetActive(true);
                }
            }
        }
    }
}
