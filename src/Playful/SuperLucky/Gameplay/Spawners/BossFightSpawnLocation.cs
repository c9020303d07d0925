/*
 * Marks a boss-fight spawn point, recording the boss state and phase it fits, a hidden Used flag
 * and an override flag.
 */
using Playful.SuperLucky.Gameplay.BossBattle;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Spawners
{
    public class BossFightSpawnLocation : MonoBehaviour
    {
        [HideInInspector]
        public bool Used = false;
        public string ValidBossState;
        public BossBattleManager.BossPhase ValidPhase = BossBattleManager.BossPhase.Invalid;
        public bool BossLocationOverride = false;
    }
}
