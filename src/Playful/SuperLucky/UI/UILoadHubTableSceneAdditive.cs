/*
 * Clicking runs UiHubTable's pause-menu loading coroutine through StaticCoroutine.
 */
namespace Playful.SuperLucky.Ui {
    using UnityEngine;

    public class UILoadHubTableSceneAdditive : UIButton {
        protected override void OnClick() {
            StaticCoroutine.Do(UiHubTable.LoadInPauseMenuMode());
        }
    }
}
