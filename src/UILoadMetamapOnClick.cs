/*
 * On its first click while not teleporting, this button destroys the enclosing pause screen and
 * reloads the last visited hub scene. While enabled, its label shows the quit-game term in the hub
 * and the return-to-book term elsewhere.
 */
using Playful.Unity.Config;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Audio;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using I2.Loc;

public class UILoadMetamapOnClick : UIButton { 
    private bool _didTheThing = false;
    protected override void OnClick() {
        // A click rejected during a teleport doesn't set the flag, so the button still works
        // later.
        if (Game.Teleporting) {
            PlayfulAudio.PostEvent("UI_MODE_BUTTON_NOPE");
            return;
        }

        // The flag makes the scene load happen at most once per component.
        if(!_didTheThing) {
            _didTheThing = true;

            // Destroy the old gui
            base.OnClick();
            var menu = HelperFunctions.FindComponentUpwards<UIPauseScreen>(this, false);
            if (menu != null) {
                GameObject.Destroy(menu.gameObject);
            }
			
            // Load up another scene
            string latestHubScene = SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue();

            bool isAlreadyInMap = SceneManager.GetSceneByName(latestHubScene).Equals(SceneManager.GetActiveScene());
            if (isAlreadyInMap)
            {
                // When already in the hub scene, ExitGame is called, and the level-end event and
                // reload below still run.
                GameHook.Instance.ExitGame();
            }

            GameConfiguration.Instance.SendLevelEnd("Quit");

            GameHook.Instance.LoadScene(latestHubScene, GameHook.LoadType.Reload);
        }
    }

    [SerializeField] private string _returnToBookTerm;
    [SerializeField] private string _quitGameTerm;
    [SerializeField] private TextMeshPro _label;
    private Localize _loc;

    private void OnEnable()
    {
        _loc = _label.GetComponent<Localize>();

        IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

        bool isInHub = SceneManager.GetSceneByName(worldMapManager.GetLatestHubScene()).Equals(SceneManager.GetActiveScene());

        _loc.SetTerm(isInHub ? _quitGameTerm : _returnToBookTerm);
    }
}
