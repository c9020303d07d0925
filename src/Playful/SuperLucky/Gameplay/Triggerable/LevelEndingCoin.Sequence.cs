using System.Collections;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.Unity.Audio;
using PLayful.SuperLucky.Ui;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Triggerable
{
    public partial class LevelEndingCoin
    {
        private const float CelebrationTime = 2f;

        /// <summary>
        /// The coin rises above the player with the celebration, then the level is completed, the tally
        /// screen shows where the level has one, and the game moves on: back into the level on a replay,
        /// else to the level this coin names, or to the score screen.
        /// </summary>
        private IEnumerator RunEndOfLevelSequence()
        {
            PlayerController player = PlayerController.Instance;
            GameObject coin = _coins[(int)_coinType].Coin;
            if (player != null && coin != null)
            {
                coin.transform.position = player.transform.position + Vector3.up * _coinHeightAboveLucky;
            }
            if (_piggy != null)
            {
                _piggy.SetActive(true);
            }
            if (_celebrationEffectOrigin != null)
            {
                EffectUtil.PlayEffect(_celebrationEffectOrigin, _celebrationParticleEffect, false, false);
            }
            PlayfulAudio.PostEvent(_celebrationSfxEffect, null);

            yield return new WaitForSeconds(CelebrationTime);

            Game.Instance.CompleteLevel();
            GameConfiguration.Instance.SendLevelEnd("Victory");
            if (UiTallyScreen.ShouldShow())
            {
                yield return UiTallyScreen.Show();
            }
            if (UiTallyScreen.ShouldReloadCurrentLevel())
            {
                GameHook.Instance.LoadScene(GameScenesInterface.PersistentLevelName, GameHook.LoadType.Reload);
            }
            else if (!string.IsNullOrEmpty(_levelToTransitionTo))
            {
                GameHook.Instance.LoadScene(_levelToTransitionTo);
            }
            else
            {
                GameHook.Instance.LoadScoreScreen();
            }
        }
    }
}
