/*
 * Ends a level when the player touches this coin, reached either through the player-trigger base
 * class or through a registered PlayerCollisionEvent handler. TryTrigger runs at most once: if the
 * active game mode allows it, TryTrigger reports the scene complete, freezes the player facing the
 * camera and starts the RunEndOfLevelSequence coroutine. Start registers the collision handler and
 * shows either the gold or the silver coin, depending on whether the level was already completed.
 * CelebrateNewLevel updates the progress bar text, plays confetti, fireworks and a sound, and
 * records the new level's chart info when a list for it exists.
 */
using Playful.Unity.Audio;
using Playful.Unity.Utility;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gsfu;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using Playful.Events;
using System.Collections.Generic;
using Playful.SuperLucky.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Triggerable
{
    public partial class LevelEndingCoin : TriggerOnPlayerTrigger
    {
        [SerializeField]
        private UnityEngine.Transform _celebrationEffectOrigin;

        [SerializeField]
        private GameObject _celebrationFireworks;

        [SerializeField]
        private float _coinHeightAboveLucky;

        [SerializeField]
        private GameObject _piggy;

        [SerializeField]
        private string _celebrationParticleEffect = "EndLevelConfetti";

        [SerializeField]
        private string _celebrationSfxEffect = "EndOfLevelBalloon";

        [SerializeField]
        private string _levelToTransitionTo;

        [SerializeField]
        private int _missionNumber;

        /// <summary>
        /// Set only after the game-mode check passes, so both entry paths together start the
        /// sequence at most once.
        /// </summary>
        private bool _triggered = false;

        private MegaCoinType _coinType = MegaCoinType.Gold;

        /// <summary>
        /// Indexed by MegaCoinType, so slot 0 is the gold coin and slot 1 the silver one; Count
        /// sizes the array at two.
        /// </summary>
        [SerializeField]
        private MegaCoin[] _coins = new MegaCoin[(int) MegaCoinType.Count];
        private List<GsfuDataSerializer.LevelingChartInfo> _levelsAttained;

        private void OnPlayerCollision(PlayerCollisionEvent e)
        {
            TryTrigger(e.Controller);
        }

        protected override void OnPlayerEnter(PlayerController player)
        {
            TryTrigger(player);
        }

        private void TryTrigger(PlayerController player)
        {
            if (!_triggered)
            {
                // With no active mode the check is skipped and the level always ends.
                if(Game.ActiveMode != null)
                {
                    if(Game.ActiveMode.CanContinueToNextLevel() == false)
                    {
                        // Returns before _triggered is set, so a later touch tries again.
                        return;
                    }
                }
                
                Game.NotifySceneComplete();

                _triggered = true;

                var lookDir = Vector3.back;

                var visControl = player.GetComponent<PlayerVisualController>();
                // The look direction is set before the visual controller is disabled, so the
                // controller does not overwrite the forced facing afterwards.
                visControl.SetLookForward(lookDir);
                visControl.enabled = false;

                var luckyHeadLook = player.GetComponent<PlayerHeadLookController>();

                player.transform.rotation = Quaternion.LookRotation(lookDir);
                // The head tracks the main camera while the body faces Vector3.back.
                luckyHeadLook.ForcedLookTarget = UnityEngine.Camera.main.transform;
                luckyHeadLook.InteractWithCamera = false;

                // The control override and the position lock are both registered under this coin
                // as owner.
                player.AddControlOverride(this);
                player.MovementEnabled = false;
                player.Input.InputEnabled = false;

                player.transform.ToggleAllColliders(false, true, false);


                player.AddPositionLock(this);


                StartCoroutine(RunEndOfLevelSequence());
            }
        }

        /// <summary>
        /// Gold is the default; silver is chosen when the record manager reports the level as
        /// already completed. Only the chosen coin's object stays active.
        /// </summary>
        private void DetermineCoinType()
        {
            _coinType = MegaCoinType.Gold;

            if (SuperLuckyRecordManager.Instance.LevelStats.WasLevelComplete())
            {
                _coinType = MegaCoinType.Silver;
            }

            for (var i = 0; i < _coins.Length; i++)
            {
                _coins[i].Coin.SetActive(i == (int)_coinType);
            }
        }

        private void Start()
        {
            this.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);

            DetermineCoinType();
        }
        
        private void CelebrateNewLevel(int newLevel)
        {
            UiProgressBar.Instance.Text = newLevel.ToString();

            if (_celebrationEffectOrigin != null)
            {
                EffectUtil.PlayEffect(_celebrationEffectOrigin, _celebrationParticleEffect, false, false);
            }

            if (_celebrationFireworks != null)
            {
                const int numFireworks = 3;

                var fireworks = Instantiate(_celebrationFireworks, _celebrationFireworks.transform.position,
                    Quaternion.identity);

                // The copy becomes a child of the coin, and the template object itself is not
                // modified.
                fireworks.transform.parent = transform;
                fireworks.SetActive(true);

                var particleSystem = fireworks.GetComponent<ParticleSystem>();

                if (particleSystem != null)
                {
                    // Spreads three bursts over one cycle of the system; for example, a duration
                    // of 1.5 seconds gives a rate of 2 per second.
                    particleSystem.emissionRate = numFireworks/particleSystem.duration;
                }
            }

            PlayfulAudio.PostEvent(_celebrationSfxEffect, null);

            if (_levelsAttained != null)
            {
                _levelsAttained.Add(GsfuDataSerializer.Instance.GetLevelInfo(newLevel));
            }
        }

        [System.Serializable]
        public class MegaCoin
        {
            public GameObject Coin;
            public Animator Animator;
            public int XpReward;
        }

        public enum MegaCoinType
        {
            Gold,
            Silver,
            /// <summary>
            /// Not a coin kind; Count only gives the number of kinds.
            /// </summary>
            Count
        }
    }
}
