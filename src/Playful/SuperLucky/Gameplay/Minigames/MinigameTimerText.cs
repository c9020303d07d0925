/*
 * Shows the first MinigameManager's remaining time, rounded to whole seconds, on this object's
 * TextMeshPro. Negative values are skipped, so the last shown number stays.
 */
using Playful.SuperLucky.Gameplay.Minigames;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames
{
    public class MinigameTimerText : MonoBehaviour
    {
        private MinigameManager _myTimer;
        private TextMeshPro _textMeshPro;
        
        private void Start()
        {
           _textMeshPro = GetComponent<TextMeshPro>();
           _myTimer = FindObjectOfType<MinigameManager>();
        }

        private void Update()
        {
            if (_myTimer != null && _textMeshPro != null && _myTimer.TimeRemaining >= 0)
            {
                _textMeshPro.SetText("Time Remaining: " + Mathf.RoundToInt(_myTimer.TimeRemaining));
            }
        }
    }
}
