/*
 * Runs an enemy wave inside a trigger volume. Enemies join when they enter the collider or when a
 * spawner calls NotifySpawn, and the first one added starts the round. Each frame, Update drops
 * enemies that are destroyed, not alive or, optionally, inactive, and counts each one as a death.
 * Once deaths reach DeathTicker, it shows the final-death effect where the last enemy stood and
 * ends the round, which fires CompletionTrigger after a delay. Repeating arenas reset their counts
 * so they can run another round.
 */
using System.Collections.Generic;
using System.Linq;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Triggerable
{
    public class ArenaTrigger : MonoBehaviour
    {
        private bool _hasArenaRoundBegun;
        private readonly List<NPCElement> _enemiesActive = new List<NPCElement>();
        private int _deathCount;
        private int _spawnCount;
        private Vector3 _lastEnemyPosition;

        /// <summary>
        /// Counts deaths, not remaining enemies; with the default of 8, the round ends on the
        /// eighth removal, however many enemies were spawned.
        /// </summary>
        public int DeathTicker = 8;

        [SerializeField]
        [Tooltip("Should the arena count disabled enemies as dead")]
        private bool _markNPCDeadIfDisabled = true;

        [SerializeField]
        private bool _isRepeating;

        [SerializeField]
        [Tooltip("If true, as enemies are defeated, one of the dummy destruction quest objects will be destroyed.")]
        private bool _updateDestructionQuest;

        [SerializeField]
        private bool _forceAquirePlayerAsTarget;

        [SerializeField]
        private List<GameObject> _destructionQuestDummies = new List<GameObject>();

        [SerializeField]
        private GameObject _effectToPlayOnFinalDeath;

        public float DelayBeforeCompletionTrigger;

        [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        public string CompletionTrigger;

        private void OnTriggerEnter(Collider other)
        {
            TryAddSpawn(other.gameObject);
        }

        private void Update()
        {
            if (!_hasArenaRoundBegun)
            {
                return;
            }

            // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
            for (int i = _enemiesActive.Count - 1; i >= 0; i--)
            {
                // Each tracked enemy is removed once and adds exactly one death, whichever of the
                // conditions caught it.
                if (_enemiesActive[i] == null
                    || !_enemiesActive[i].IsAlive
                    || (_markNPCDeadIfDisabled
                        && (!_enemiesActive[i].gameObject.activeSelf
                            || !_enemiesActive[i].gameObject.activeInHierarchy)))
                {
                    _enemiesActive.RemoveAt(i);
                    _deathCount++;

                    if (_updateDestructionQuest && _destructionQuestDummies.Count > 0)
                    {
                        // Dummies are destroyed in list order, one per death, until the list is
                        // empty.
                        var dummy = _destructionQuestDummies[0];
                        _destructionQuestDummies.RemoveAt(0);

                        Destroy(dummy);
                    }
                }
            }

            if (_enemiesActive.Count == 1)
            {
                // Remembered while exactly one enemy remains, so the final effect appears at its
                // last known spot even after it is removed.
                _lastEnemyPosition = _enemiesActive[0].transform.position;
            }

            if (_deathCount >= DeathTicker)
            {
                if (_effectToPlayOnFinalDeath != null)
                {
                    _effectToPlayOnFinalDeath.transform.position = _lastEnemyPosition;
                    _effectToPlayOnFinalDeath.SetActive(true);
                }

                TryEndRound();
            }
        }

        private void TryEndRound()
        {
            // Clearing the flag first stops Update from ending the round again on every following
            // frame.
            _hasArenaRoundBegun = false;

            HelperFunctions.DelayAction(this,
                delegate
                {
                    SharedTrigger.Send(this, CompletionTrigger, gameObject, ClockworkTriggerType.Manual);
                }
                , DelayBeforeCompletionTrigger);

            // A non-repeating arena keeps its death count, so if another enemy registers later,
            // the round restarts and the next Update ends it at once.
            if (_isRepeating)
            {
                _deathCount = 0;
                _spawnCount = 0;
            }
        }

        public void NotifySpawn(GameObject objectToSpawn)
        {
            TryAddSpawn(objectToSpawn);
        }

        private void TryAddSpawn(GameObject spawned)
        {
            // A spawn-on-death modifier redirects tracking to the NPCElement on the modifier's
            // Instance instead of the spawned object.
            var spawnOnDeath = spawned.GetComponentInChildren<Gameplay.Npc.Modifiers.NpcSpawnOnDeath>();

            NPCElement npcElement = null;

            if (spawnOnDeath == null)
            {
                npcElement = spawned.GetComponent<NPCElement>();
            }
            else
            {
                npcElement = spawnOnDeath.Instance.GetComponent<NPCElement>();
            }

            // Non-NPC objects and enemies already tracked are ignored, so an enemy entering the
            // trigger again is not counted twice.
            if (npcElement == null || npcElement.gameObject == null || _enemiesActive.Contains(npcElement))
            {
                return;
            }

            npcElement.ParentArena = this;
            _enemiesActive.Add(npcElement);
            _spawnCount++;

            if (!_hasArenaRoundBegun)
            {
                _hasArenaRoundBegun = true;
            }

            if (_forceAquirePlayerAsTarget)
            {
                var playerTargeter = spawned.GetComponentInChildren<NPCTargetPlayerElement>();
                // Points both the NPC's target and the targeter's forced target at the player's
                // game object.
                npcElement.Target = playerTargeter.ForcedTarget = Gameplay.Player.PlayerController.Instance.gameObject;
            }

            if (_effectToPlayOnFinalDeath != null)
            {
                // Hidden on every new spawn, so a repeating arena can show the effect again at its
                // next final death.
                _effectToPlayOnFinalDeath.SetActive(false);
            }
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(CompletionTrigger, this);
        }
    }
}
