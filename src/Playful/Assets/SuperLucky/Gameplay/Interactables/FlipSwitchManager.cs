using Playful.SuperLucky.EditorHelpers;
using System.Xml.Schema;
using UnityEngine;
using UnityEngine.UI;
using Playful.Unity.Events;

namespace Playful.Assets.SuperLucky.Gameplay.Interactables
{
    /// <summary>
    /// Turns on the reward and sends the trigger once every platform's facing matches Solution at
    /// the same index.
    /// </summary>
    public class FlipSwitchManager : MonoBehaviour
    {
        [SerializeField] private FlipSwitchPlatform[] SwitchPlatforms;
        [SerializeField] private bool[] Solution;
        [SerializeField] private GameObject PuzzleReward;
        
        [SerializeField, Tooltip("The sharedTrigger string to be sent"), SharedTrigger(VisualLinkType.Trigger)] private string _sendTrigger;
        private bool _solved;

        // Start is called before the first frame update
        void Start()
        {
            if (PuzzleReward != null)
                PuzzleReward.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            if (_solved)
                return;

            // The lengths are checked every frame until solved. A mismatch only logs and never solves the
            // puzzle.
            if (SwitchPlatforms.Length == Solution.Length)
            {
                for (int i = 0; i < SwitchPlatforms.Length; i++)
                {
                    FlipSwitchPlatform flip = SwitchPlatforms[i];
                    // Null entries count as matching.
                    if (flip != null)
                    {
                        if (flip.GetFacing() != Solution[i])
                        {
                            return;
                        }
                    }
                }
                
            }
            else
            {
                Debug.Log("WARNING: Length mismatch between number of platforms and number of solutions!");
                return;
            }

            // Runs once when the puzzle becomes solved, so the trigger is sent a single
            // time.
            _solved = true;
            CompletePuzzle();
        }
        private void CompletePuzzle()
        {
            if (PuzzleReward != null)
                PuzzleReward.SetActive(true);

            SharedTrigger.Send(this, _sendTrigger, gameObject);

            foreach (FlipSwitchPlatform platform in SwitchPlatforms)
            {
                if (platform != null)
                    platform.GetComponent<Animator>().enabled = false;
            }
           
        }
    }
}
