/*
 * Sends a shared trigger when the BossBattleManager on the same GameObject reports a phase or
 * state change and its current phase and state both equal the configured ones.
 */
using UnityEngine;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public class SendSharedTriggerOnBossPhaseAndState : MonoBehaviour
    {
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _triggerToSend;
        [SerializeField] private BossBattleManager.BossPhase _phase;
        [SerializeField] private string _state;

        private BossBattleManager _battleManager;

        // Use this for initialization
        void Start()
        {
            // Requires a BossBattleManager on this same GameObject.
            _battleManager = GetComponent<BossBattleManager>();

            _battleManager.Events.RegisterEventHandler<BossBattleManager.BossPhaseChangedEvent>(OnBossPhaseChangedEvent);
            _battleManager.Events.RegisterEventHandler<BossBattleManager.BossStateChangedEvent>(OnBossStateChangedEvent);
        }

        void OnBossPhaseChangedEvent(BossBattleManager.BossPhaseChangedEvent e)
        {
            CheckBossState();
        }

        void OnBossStateChangedEvent(BossBattleManager.BossStateChangedEvent e)
        {
            CheckBossState();
        }

        void CheckBossState()
        {
            // Either event re-checks, so an event fired while both already match sends the trigger
            // again.
            if (_battleManager.GetCurrentPhase() == _phase && _battleManager.GetCurrentState() == _state)
            {
                SharedTrigger.Send(_triggerToSend, gameObject);
            }
        }
    }
}
