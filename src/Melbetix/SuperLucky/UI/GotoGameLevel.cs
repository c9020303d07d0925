using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class GotoGameLevel : MonoBehaviour
    {
        [SerializeField] private string _nextLevelToLoad = null;
        [SerializeField] private GameHook.LoadType _loadType = GameHook.LoadType.Start;

        private void Awake()
        {
            #if !ENABLE_DEBUG_MENUS
                UnityEngine.Debug.LogError("Hey, I hate to tell you this, but:  Ui.GotoGameLevel is only intended for testing.  You should not have this in Playable Build Scene(s), and do not use 'Ui.GotoGameLevel' is not intended for release.");
            #endif
        }
        
        private void OnEnable()
        {
            GotoScene();
        }

        private void Start()
        {
        }

        public void GotoScene()
        {
            if (!string.IsNullOrEmpty(_nextLevelToLoad))
            {
                if (GameHook.Instance != null)
                {
                    GameHook.Instance.LoadScene(_nextLevelToLoad, _loadType);
                }
            }
            else
            {
                StartCoroutine(Game.LoadNextLevelAsync());
            }
        }
    }
}
