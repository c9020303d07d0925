/*
 * Base class for bosses whose states are named by a type argument, whose value names become the
 * strings BossBattleManager stores. Start calls Initialization, which subscribes to the manager's
 * state-change event and routes it to OnBossStateChanged_Internal for subclasses to override.
 * OnValidate hands the type to the manager while editing. Spawn helpers search the scene for spawn
 * locations matching the current state and phase. Chosen locations are marked Used until
 * OpenAllSpawnLocations releases them all.
 */
using System;
using System.Collections.Generic;
using Playful.Unity.Debug;
using Playful.SuperLucky.Gameplay.Spawners;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    public abstract class NpcBossController<TStateType> : NPCControllerElement
    {
        [SerializeField]
        private BossBattleManager _bossBattleManager;
        public BossBattleManager BattleManager { get { return _bossBattleManager; } }

        private void Start()
        {
            Initialization();
        }

        protected virtual void Initialization()
        {
            // Without a manager no handler is registered, so subclasses receive no state changes.
            if (_bossBattleManager == null)
            {
                DebugPlayful.LogError("[NpcBossController] Missing reference to BossBattleManager. Boss will not function correctly.");
                return;
            }

            _bossBattleManager.Events.RegisterEventHandler<BossBattleManager.BossStateChangedEvent>(OnBossStateChanged);
        }

        // Update valid boss states as class changes in editor.  
        private void OnValidate()
        {
            if (_bossBattleManager == null)
                return;

            _bossBattleManager.InitValidStates(typeof(TStateType));
        }

        private void OnBossStateChanged(BossBattleManager.BossStateChangedEvent e)
        {
            OnBossStateChanged_Internal(e);
        }

        protected virtual void OnBossStateChanged_Internal(BossBattleManager.BossStateChangedEvent e)
        {
        }

        protected void GoToState(TStateType state)
        {
            _bossBattleManager.GoToState(state.ToString());
        }

        protected bool IsInState(TStateType state)
        {
            return _bossBattleManager.IsInState(state.ToString());
        }

        /// <summary>
        /// Compares by name, the same form in which states are passed to the manager.
        /// </summary>
        protected bool IsState(string stateString, TStateType stateType)
        {
            return stateString == stateType.ToString();
        }

        protected BossBattleManager.BossPhase GetCurrentPhase()
        {
            return _bossBattleManager.GetCurrentPhase();
        }

        protected GameObject GetSpawnLocation()
        {
            List<BossFightSpawnLocation> validSpawnLocations = GetValidSpawnLocations(BattleManager.GetCurrentState(), GetCurrentPhase());

            // Return location if valid location
            if (validSpawnLocations.Count == 0) return null;

            // A location flagged BossLocationOverride is taken before any random choice; the first
            // such one found wins.
            BossFightSpawnLocation location = validSpawnLocations.Find(x => x.BossLocationOverride);

            if (location == null)
            {
                int randomIndex = UnityEngine.Random.Range(0, validSpawnLocations.Count);

                // Marking it Used removes it from later searches until OpenAllSpawnLocations is
                // called.
                validSpawnLocations[randomIndex].Used = true;

                return validSpawnLocations[randomIndex].gameObject;
            }
            else
            {
                location.Used = true;
                return location.gameObject;
            }
        }

        protected List<BossFightSpawnLocation> GetValidSpawnLocations(TStateType state, BossBattleManager.BossPhase phase)
        {
            return GetValidSpawnLocations(state.ToString(), phase);
        }

        protected List<BossFightSpawnLocation> GetValidSpawnLocations(string state, BossBattleManager.BossPhase phase)
        {
            // Searches the loaded scene objects again on every call.
            BossFightSpawnLocation[] locations = GameObject.FindObjectsOfType<BossFightSpawnLocation>();

            List<BossFightSpawnLocation> validSpawnLocations = new List<BossFightSpawnLocation>();

            for (int i = 0; i < locations.Length; i++)
            {
                if (!locations[i].Used && locations[i].ValidBossState == state)
                {
                    // A location whose phase is Invalid accepts every phase; the state must match
                    // exactly, and used locations are skipped.
                    if (locations[i].ValidPhase == phase || locations[i].ValidPhase == BossBattleManager.BossPhase.Invalid)
                    {
                        validSpawnLocations.Add(locations[i]);
                    }
                }
            }

            return validSpawnLocations;
        }

        protected void OpenAllSpawnLocations()
        {
            BossFightSpawnLocation[] locations = GameObject.FindObjectsOfType<BossFightSpawnLocation>();

            for (int i = 0; i < locations.Length; i++)
            {
                locations[i].Used = false;
            }
        }
    }
}
