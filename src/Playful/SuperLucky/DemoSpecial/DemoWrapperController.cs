using UnityEngine;

namespace Playful.SuperLucky.DemoSpecial
{
    /// <summary>
    /// Runs a demo build around the game: its outro when the demo's game is over, and a restart
    /// from the demo's first scene.
    /// </summary>
    public class DemoWrapperController : MonoBehaviour
    {
        public static DemoWrapperController Instance { get; private set; }

        public string StartScene;
        public string OutroScene;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Outro()
        {
            GameHook.Instance.LoadScene(OutroScene, GameHook.LoadType.Progress);
        }

        public void ResetDemo()
        {
            GameHook.Instance.LoadScene(StartScene, GameHook.LoadType.Start);
        }
    }
}
