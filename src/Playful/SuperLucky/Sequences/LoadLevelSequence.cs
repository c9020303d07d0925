using UnityEngine;

namespace Playful.SuperLucky.Sequences
{
    /// <summary>
    /// Leaves for TransitionToLevel as soon as it is enabled; scenes keep it disabled until the
    /// moment to go (a portal entered, a minigame over).
    /// </summary>
    public class LoadLevelSequence : MonoBehaviour
    {
        public string TransitionToLevel;

        [SerializeField]
        private GameHook.LoadType _loadType = GameHook.LoadType.Progress;

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(TransitionToLevel) && GameHook.Instance != null)
            {
                GameHook.Instance.LoadScene(TransitionToLevel, _loadType);
            }
        }
    }
}
