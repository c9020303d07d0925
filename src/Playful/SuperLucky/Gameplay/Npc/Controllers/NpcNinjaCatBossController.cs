/*
 * Drives a boss that switches between a safe zone, where it fires fast attacks, and a battle zone,
 * where clones spawn and the boss fires slow attacks behind a shell until every clone is dead.
 * Boss state changes arrive through OnBossStateChanged_Internal, which teleports the boss, spawns
 * or kills clones, resets counters and picks the attack packet. DoUpdate keeps the shell and
 * energy lines in place, counts down the battle-zone timer, turns toward the target and starts an
 * attack when the cooldown runs out. Animation keyframe events then fire projectiles, show a swing
 * preview and count finished attacks, and enough finished attacks switch state. Health events from
 * the boss report defeat and advance the battle phase.
 */
namespace Playful.SuperLucky.Gameplay.Npc.Controllers
{
    using System.Collections.Generic;
    using Playful.Events;
    using Playful.SuperLucky.Interactions;
    using Playful.SuperLucky.Gameplay.Character;
    using Playful.SuperLucky.Gameplay.Spawners;
    using Playful.SuperLucky.Gameplay.BossBattle;
    using Playful.SuperLucky.Utilities;
    using Playful.Unity.ProjectileSystem;
    using UnityEngine;

    /// <summary>
    /// The base class owns the state machine; this class reacts to its states and supplies
    /// per-state behaviour.
    /// </summary>
    public class NpcNinjaCatBossController : NpcBossController<NpcNinjaCatBossController.BossState>
    {
        /// <summary>
        /// The two Transition states make IsTransitioning true, and DoUpdate then only updates the
        /// shell and energy lines, with no timer, turning or attacks.
        /// </summary>
        public enum BossState
        {
            SafeZone,
            BattleZone,
            TransitionToBattleZone,
            TransitionToSafeZone,
        }

        /// <summary>
        /// One inspector-configured attack: the fast packet is used in the safe zone and the slow
        /// packet in the battle zone from phase 1 on.
        /// </summary>
        [System.Serializable]
        private class AttackPacket
        {
            [SerializeField] private float _attackCooldown;
            [SerializeField] private string _beginAttackAnimTrigger;
            [SerializeField] private Transform _attackSpawnerRootTransform;
            [SerializeField] private ProjectileSpawner _attackProjectileSpawner;
            /// <summary>
            /// SelectAttack indexes this array by the current phase number; a phase at or past its
            /// length leaves whatever prefab the spawner already holds.
            /// </summary>
            [SerializeField] private Projectile[] _perPhaseProjectilePrefabs;
            /// <summary>
            /// Degrees; a value of zero or less fires straight at the target with no random spread.
            /// </summary>
            [SerializeField] private float _attackConeHalfAngle;
            [SerializeField] private string _fireAttackAnimEvent;
            [SerializeField] private string _spawnSwingPreviewProjectileAnimEvent;
            [SerializeField] private GameObject _swingPreviewProjectilePrefab;
            /// <summary>
            /// IncreaseCompletedAttacks only switches state when this is above zero, so zero
            /// behaves like -1.
            /// </summary>
            [SerializeField] private int _numAttacksBeforeStateChange = -1; // -1 means infinite, ie no change
            [SerializeField] private BossState _stateToSwitchTo = BossState.TransitionToBattleZone;

            public string BeginAttackAnimTrigger { get { return _beginAttackAnimTrigger; } }
            public string FireAttackAnimEvent { get { return _fireAttackAnimEvent; } }
            public Transform AttackSpawnerRootTransform { get { return _attackSpawnerRootTransform; } }
            public ProjectileSpawner AttackSpawner { get { return _attackProjectileSpawner; } }
            public Projectile[] PerPhaseProjectilePrefabs { get { return _perPhaseProjectilePrefabs; } }
            public int NumAttacksBeforeStateChange { get { return _numAttacksBeforeStateChange; } }
            public BossState StateToSwitchTo { get { return _stateToSwitchTo; } }
            public float AttackConeHalfAngle { get { return _attackConeHalfAngle; } }
            public float AttackCooldown { get { return _attackCooldown; } }
            public string SpawnSwingPreviewProjectileAnimEvent { get { return _spawnSwingPreviewProjectileAnimEvent; } }
            public GameObject SwingPreviewProjectilePrefab { get { return _swingPreviewProjectilePrefab; } }
        }

        [SerializeField] private GameObject _invulnerableShellPrefab;
        [SerializeField] private float _rotationSpeed = 270.0f; // degrees per second
        [SerializeField] private float _battleZoneDuration = 20.0f; // 20 seconds
        [SerializeField] private GameObject _energyLineToClonePrefab;
        [SerializeField] private string _teleportEffect;

        [Header("Attacks")]
        [SerializeField] private AttackPacket _fastAttackPacket;
        [SerializeField] private AttackPacket _slowAttackPacket;
        [SerializeField] private string _attackCompleteAnimEvent = "Attack_Complete";
        [SerializeField] private string _damagedAnimTrigger = "Bopped";

        [Header("Telegraph")]
        [SerializeField] private LayerMask _groundLayerMask;
        [SerializeField] private GameObject _telegraphSpawnLocationVisualPrefab;
        [SerializeField] private GameObject _energyLineToCloneTelegraphPrefab;

        [Header("Clones")]
        [SerializeField] private NpcNinjaCatCloneController _clonePrefab;
        [SerializeField] private Spline _splineForClonesToFollow;

        [Header("Animation Events")]
        [SerializeField] private AnimationEffects _animationEffects;

        /// <summary>
        /// Counts down only while a target exists and no attack is running; BeginAttack and state
        /// changes reload it from the packet.
        /// </summary>
        private float _cooldownTimer;
        /// <summary>
        /// Reset to zero on every boss state change, so the attack limit applies per state.
        /// </summary>
        private int _numAttacksLaunchedThisPhase;
        /// <summary>
        /// Set by BeginAttack; cleared by the attack-complete animation event, by InterruptAttack
        /// or by stunning in MakeVulnerable.
        /// </summary>
        private bool _isAttackInProgress;

        private AttackPacket _currentAttackPacket;
        private GameObject _swingPreviewProjectile;
        private GameObject _invulnerableShell;

        /// <summary>
        /// Set to the full duration on entering BattleZone and to zero otherwise; zero disables the
        /// countdown. MakeVulnerable also uses the time left as the stun length.
        /// </summary>
        private float _battleZoneTimer;
        private Collider _collider;
        private CharacterHealth _characterHealth;
        private ResponseKillsPlayerOnHitElement _responseKillsPlayerOnHitElement;
        /// <summary>
        /// Filled by TrySpawnClones and emptied one clone at a time by OnCloneKilled; killing a
        /// clone must go through OnCloneKilled so its line and list entry go too.
        /// </summary>
        private List<NpcNinjaCatCloneController> _activeClones = new List<NpcNinjaCatCloneController>();
        /// <summary>
        /// One entry per live clone, drawn from the clone (Source) to the boss or the previous
        /// clone (Target).
        /// </summary>
        private List<EnergyLine> _energyLines = new List<EnergyLine>();
        private List<EnergyLine> _telegraphEnergyLines = new List<EnergyLine>();
        /// <summary>
        /// Telegraph markers and preview lines are created together in
        /// EnableSpawnLocationPreview(true) and destroyed together on every state change.
        /// </summary>
        private List<GameObject> _spawnLocationPreviews = new List<GameObject>();
        private List<EnergyLine> _energyLinePreviews = new List<EnergyLine>();

        public Vector3 Position { get { return NPC.transform.position; } }
        public Quaternion Rotation { get { return NPC.transform.rotation; } }
        public bool IsInBattleZone { get { return IsInState(BossState.BattleZone); } }
        public bool IsInSafeZone { get { return IsInState(BossState.SafeZone); } }
        public bool IsTransitioning { get { return IsInState(BossState.TransitionToBattleZone) || IsInState(BossState.TransitionToSafeZone); } }

        /// <summary>
        /// Initialization runs the base setup first, then subscribes to animation events and caches
        /// the components the vulnerability methods need.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            _animationEffects.AnimationCallback += KeyFrameEventCallback;
            _collider = GetComponent<Collider>();
            _characterHealth = GetComponent<CharacterHealth>();
            _responseKillsPlayerOnHitElement = GetComponent<ResponseKillsPlayerOnHitElement>();
            // Creates the shell hidden and makes the boss invulnerable; the next line then turns
            // contact damage back off, so the boss starts invulnerable but harmless.
            MakeInvulnerable(false);

            _responseKillsPlayerOnHitElement.CanDamagePlayer = false;

            // Health events for the boss drive phase changes and defeat through
            // OnHealthStateChangeEvent.
            Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChangeEvent);
        }

        private void OnDestroy()
        {
            // Walks backward because KillClone removes the clone from this same list; Unity's null
            // check skips clones already destroyed.
            for (int i = _activeClones.Count - 1; i >= 0; --i)
            {
                if (_activeClones[i] != null)
                {
                    KillClone(_activeClones[i]);
                }
            }
            if (_invulnerableShell != null) { Destroy(_invulnerableShell); }
        }

        /// <summary>
        /// Order matters: shell and lines first so they keep tracking during transitions, then the
        /// transition early-out, then the timer, the preview, turning and attacks.
        /// </summary>
        public override void DoUpdate(float deltaTime)
        {
            if (BattleManager == null) { return; }
            var bossPosition = Position;

            // Animate the shell
            if (_invulnerableShell != null)
            {
                // Energy lines are lifted by half the collider height so they meet the body rather
                // than the feet; zero without a collider.
                float npcHalfHeight = _collider != null ? _collider.bounds.size.y / 2.0f : 0.0f;
                if (_invulnerableShell != null)
                {
                    _invulnerableShell.transform.position = bossPosition;
                }
                // Lines only follow their clones while a shell object exists, which
                // MakeInvulnerable creates when a prefab is assigned.
                for (int i = 0; i < _energyLines.Count; ++i)
                {
                    var energyLineTransform = _energyLines[i].Line.transform;
                    var energyLineSource = _energyLines[i].Source;

                    var energyLineTarget = _energyLines[i].Target.position;

                    // Every energy line is drawn from its Target to its source, whether that Target
                    // is the boss or another clone.
                    Vector3 LineToClone = (energyLineTarget - energyLineSource.position);
                    float line2CloneMagnitude = LineToClone.magnitude;
                    Vector3 LineToCloneDir = LineToClone;
                    // A zero-length vector stays zero here rather than dividing by zero when a
                    // source sits exactly on its target.
                    if (line2CloneMagnitude > 0.0f) { LineToCloneDir /= line2CloneMagnitude; }
                    // The line is scaled to half the distance and placed half that distance back
                    // from its target, so its pivot sits at its midpoint. With a source 8 units
                    // away, the scale is 4 and the centre is 4 units from the target toward the
                    // source.
                    float targetScale = line2CloneMagnitude / 2.0f;

                    // Ease the line's z scale toward half the target-to-source distance instead of
                    // snapping, so a clone moving along its spline doesn't make the line jump. At
                    // 60 fps the blend factor is about 0.17 per frame.
                    float newScale = Mathf.SmoothStep(energyLineTransform.localScale.z, targetScale, deltaTime * 10.0f);

                    energyLineTransform.position = energyLineTarget + Vector3.up * npcHalfHeight - LineToCloneDir * newScale;  // Slightly inset because of the way model is built
                    energyLineTransform.rotation = Quaternion.LookRotation(LineToCloneDir);
                    energyLineTransform.localScale = new Vector3(energyLineTransform.localScale.x, energyLineTransform.localScale.y, newScale);
                    // Turns the clone to face along its line toward its target.
                    energyLineSource.rotation = energyLineTransform.rotation;
                }
            }

            // Transition states freeze the timer, turning and attacks until the next state
            // arrives.
            if (IsTransitioning) { return; }

            // Check if we've been in the mini game too long
            if (_battleZoneTimer > 0.0f)
            {
                _battleZoneTimer -= deltaTime;
                // Once time runs out the boss leaves the battle zone and skips the rest of this
                // frame.
                if (_battleZoneTimer <= 0.0f)
                {
                    GoToState(BossState.TransitionToSafeZone);
                    return;
                }
            }

            // Animate the preview projectile if applicable
            if (_swingPreviewProjectile != null)
            {
                // The preview grows from the zero scale it spawns with toward the spawner's
                // Size.x, moving about 7% of the gap per frame at 60 fps, and stays on the
                // spawner.
                _swingPreviewProjectile.transform.localScale = Vector3.Lerp(_swingPreviewProjectile.transform.localScale, Vector3.one * _currentAttackPacket.AttackSpawner.Size.x, deltaTime * 4.0f);
                _swingPreviewProjectile.transform.position = _currentAttackPacket.AttackSpawner.transform.position;

                // Fade up our preview
                var previewMesh = _swingPreviewProjectile.GetComponentInChildren<MeshRenderer>();
                if (previewMesh != null)
                {
                    var afterImageMaterial = MaterialInstanceController.RequestFirstInstancedMaterial(this, previewMesh);
                    var currentColor = afterImageMaterial.GetColor("_Color");
                    // Keeps the colour and eases alpha toward 1 by a factor of deltaTime each
                    // frame, so the preview fades in over roughly a second or more.
                    afterImageMaterial.SetColor("_Color", Color.Lerp(currentColor, new Color(currentColor.r, currentColor.g, currentColor.b, 1.0f), deltaTime));
                }
            }

            if (NPC.Target != null)
            {
                // Rotation
                if (!_isAttackInProgress || IsInBattleZone)
                {
                    var targetPosition = NPC.Target.transform.position;
                    var lookDir = targetPosition - bossPosition;
                    lookDir.y = 0.0f;
                    // A flat distance under about 0.32 units (squared 0.1) keeps the current
                    // rotation, so LookRotation never gets a near-zero vector.
                    var targetRotation = lookDir.sqrMagnitude > 0.1f ? Quaternion.LookRotation(lookDir, NPC.UpVector) : Rotation;
                    var newRotation = Quaternion.RotateTowards(Rotation, targetRotation, _rotationSpeed * deltaTime);
                    NPC.transform.rotation = newRotation;
                    // Aims the spawner root at the ground-level target point so straight shots fly
                    // toward the target's feet.
                    if (_currentAttackPacket != null) { _currentAttackPacket.AttackSpawnerRootTransform.rotation = Quaternion.LookRotation(GetDirectionToTarget()); }
                }

                // Attack logic
                if (!_isAttackInProgress)
                {
                    if (_cooldownTimer > 0.0f)
                    {
                        _cooldownTimer -= deltaTime;
                    }

                    // If no packet is selected, BeginAttack returns without reloading the
                    // cooldown, so this retries every frame until a packet exists.
                    if (_cooldownTimer <= 0.0f)
                    {
                        BeginAttack();
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per actual change; a repeated state is ignored.
        /// </summary>
        protected override void OnBossStateChanged_Internal(BossBattleManager.BossStateChangedEvent e)
        {
            if (!e.StateChanged) { return; }
            _numAttacksLaunchedThisPhase = 0;
            // Clones only survive while the boss is out of the safe zone; killing the last one
            // here hides the shell without a stun, since IsInBattleZone is false.
            if (IsInSafeZone)
            {
                for (int i = _activeClones.Count - 1; i >= 0; --i)
                {
                    KillClone(_activeClones[i]);
                }
            }
            // All spawn locations are reopened before picking, so the boss and the clones that
            // follow can claim locations again.
            OpenAllSpawnLocations();

            var newSpawnLocation = GetSpawnLocation();
            if (newSpawnLocation != null)
            {
                // The teleport effect plays at the old position, before the move.
                if (transform.position != newSpawnLocation.transform.position) { Effect.Play(_teleportEffect, null, transform.position, false, false, false); }   // Only bother with this effect if we're actually moving
                transform.position = newSpawnLocation.transform.position;
                var attackTargetPosition = NPC.Target.transform.position; 
                var lookDir = attackTargetPosition - Position; lookDir.y = 0.0f;
                transform.rotation = Quaternion.LookRotation(lookDir);
            }
            // Clears any telegraph left from the attack that triggered this change.
            EnableSpawnLocationPreview(false);
            TrySpawnClones();

            // Only the battle zone is timed; other states set zero so DoUpdate stops counting.
            _battleZoneTimer = IsInBattleZone ? _battleZoneDuration : 0.0f;
            if (_isAttackInProgress && !IsState(e.PreviousState, BossState.SafeZone))
            {
                // Should be interrupting attack if it is in progress and we're moving away from the safe zone
                // Only remaining in-progress attacks should be from the safe zone
                InterruptAttack();
            }
            // The packet depends on the new state and phase, so it is picked after them;
            // transition states get no packet.
            SelectAttack();
            if (!IsTransitioning)
            {
                // Entering a stable state waits a full cooldown before the first attack.
                TriggerAttackCooldown();
            }
        }

        /// <summary>
        /// Every keyframe event is ignored while no packet is selected, including attack-complete.
        /// </summary>
        private void KeyFrameEventCallback(string eventName)
        {
            if (_currentAttackPacket == null) { return; }
            // The attack-complete name is checked first, so it wins if a packet's event names
            // match it.
            if (string.Compare(eventName, _attackCompleteAnimEvent) == 0)
            {
                IncreaseCompletedAttacks();
            }
            else if (string.Compare(eventName, _currentAttackPacket.FireAttackAnimEvent) == 0)
            {
                TriggerAttackProjectileSpawner();
            }
            else if (string.Compare(eventName, _currentAttackPacket.SpawnSwingPreviewProjectileAnimEvent) == 0)
            {
                // Replaces any preview still alive from an earlier swing.
                if (_swingPreviewProjectile != null)
                {
                    Destroy(_swingPreviewProjectile);
                    _swingPreviewProjectile = null;
                }

                var go = Instantiate(_currentAttackPacket.SwingPreviewProjectilePrefab, _currentAttackPacket.AttackSpawnerRootTransform.position, _currentAttackPacket.AttackSpawnerRootTransform.rotation);
                _swingPreviewProjectile = go;
                // Spawned at zero scale so DoUpdate can grow it to the spawner's size.
                _swingPreviewProjectile.transform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// With true, shows where the next battle-zone clones will appear for the current phase;
        /// with false, removes every marker and preview line.
        /// </summary>
        private void EnableSpawnLocationPreview(bool enable)
        {
            if (enable)
            {
                var validSpawnLocations = GetValidSpawnLocations(BossState.BattleZone, GetCurrentPhase());
                // A location flagged BossLocationOverride stands in for the boss, so lines run to
                // it instead of to the boss's current position, and it gets no line of its own.
                var bossOffset = validSpawnLocations.Find(x => x.BossLocationOverride);
                Vector3 attackOriginPosition = bossOffset != null ? bossOffset.transform.position : Position; 
                // Uses a quarter of the collider height here, unlike the half used in DoUpdate.
                float npcHalfHeight = _collider != null ? _collider.bounds.size.y / 4.0f : 0.0f;
                for (int i = 0; i < validSpawnLocations.Count; ++i)
                {
                    _spawnLocationPreviews.Add(Instantiate(_telegraphSpawnLocationVisualPrefab, validSpawnLocations[i].transform.position, Quaternion.identity));
                    if (_energyLineToCloneTelegraphPrefab != null && bossOffset != validSpawnLocations[i])
                    {
                        var energyLineGo = Instantiate(_energyLineToCloneTelegraphPrefab);
                        var energyLineTransform = energyLineGo.transform;
                        var energyLineSource = validSpawnLocations[i].transform;

                        Vector3 LineToClone = (attackOriginPosition - energyLineSource.position);
                        float line2CloneMagnitude = LineToClone.magnitude;
                        Vector3 LineToCloneDir = LineToClone;
                        if (line2CloneMagnitude > 0.0f) { LineToCloneDir /= line2CloneMagnitude; }
                        float targetScale = line2CloneMagnitude / 2.0f;

                        // Same midpoint placement as DoUpdate, but at full length at once with no
                        // easing, since telegraph lines never move.
                        energyLineTransform.position = attackOriginPosition + Vector3.up * npcHalfHeight - LineToCloneDir * targetScale;  // Slightly inset because of the way model is built
                        energyLineTransform.rotation = Quaternion.LookRotation(LineToCloneDir);
                        energyLineTransform.localScale = new Vector3(energyLineTransform.localScale.x, energyLineTransform.localScale.y, targetScale);
                        var energyLine = new EnergyLine()
                        {
                            Source = energyLineSource,
                            Line = energyLineGo
                        };
                        _energyLinePreviews.Add(energyLine);
                    }
                }
            }
            else
            {
                for (int i = 0; i < _spawnLocationPreviews.Count; ++i)
                {
                    Destroy(_spawnLocationPreviews[i]);
                    // Fewer lines than markers exist when the override location or a missing
                    // prefab skips a line, so the index is checked before each line is destroyed.
                    if (i < _energyLinePreviews.Count)
                    {
                        Destroy(_energyLinePreviews[i].Line);
                    }
                }
                _spawnLocationPreviews.Clear();
                _energyLinePreviews.Clear();
            }
        }

        /// <summary>
        /// Every health state change of the boss, fatal or not, ends by asking the manager to
        /// advance the phase.
        /// </summary>
        private void OnHealthStateChangeEvent(HealthStateChangeEvent e)
        {
            if (e.NewState == HealthState.Dead)
            {
                BattleManager.OnBossDefeated();
            }

            // Check to play "I got hurt" sound anim if boss is hurt
            if (e.DamageInteractionEvent != null && e.IsDamaging)
            {
                // Only events with a damage interaction that actually dealt damage play the hurt
                // animation.
                NPC.Visual.TriggerAnim(_damagedAnimTrigger);
            }
            
            // Go to next phase of battle or die
            BattleManager.GoToNextPhase();
        }

        /// <summary>
        /// The shell is created once and reused; the flag only controls whether it shows. While
        /// invulnerable the boss also kills the player on contact.
        /// </summary>
        private void MakeInvulnerable(bool showShell = true)
        {
            if (_invulnerableShellPrefab != null && _invulnerableShell == null)
            {
                _invulnerableShell = Instantiate(_invulnerableShellPrefab);
            }
            _characterHealth.Invulnerable = true;
            _responseKillsPlayerOnHitElement.CanDamagePlayer = true;
            if (_invulnerableShell != null) { _invulnerableShell.SetActive(showShell); }
        }

        /// <summary>
        /// With stun in the battle zone the attack is cancelled and the packet cleared, so
        /// BeginAttack does nothing until SelectAttack runs on the next state change.
        /// </summary>
        private void MakeVulnerable(bool stun = true)
        {
            _characterHealth.Invulnerable = false;
            _responseKillsPlayerOnHitElement.CanDamagePlayer = false;
            if (_invulnerableShell != null) { _invulnerableShell.SetActive(false); }
            if (IsInBattleZone && stun)
            {
                InterruptAttack();
                _currentAttackPacket = null;
                // Stuns for whatever battle-zone time is left, e.g. 12 seconds if the last clone
                // dies with 12 of 20 seconds remaining.
                NPC.StunFor(_battleZoneTimer, false);
            }
        }

        private void SelectAttack()
        {
            // Phase 0 of the battle zone, and both transition states, get no attack.
            if (IsInBattleZone && (int)GetCurrentPhase() > 0)
            {
                _currentAttackPacket = _slowAttackPacket;
            }
            else if (IsInSafeZone)
            {
                _currentAttackPacket = _fastAttackPacket;
            }
            else
            {
                _currentAttackPacket = null;
            }

            if (_currentAttackPacket != null)
            {
                var phase = (int)GetCurrentPhase();
                // For example, in phase 2 with three prefabs the spawner gets element 2; in phase
                // 3 it keeps the phase-2 prefab.
                if (phase < _currentAttackPacket.PerPhaseProjectilePrefabs.Length)
                {
                    _currentAttackPacket.AttackSpawner.ProjectilePrefab = _currentAttackPacket.PerPhaseProjectilePrefabs[phase];
                }
            }
        }

        /// <summary>
        /// Only starts the animation; projectiles come later from the fire keyframe event.
        /// </summary>
        private void BeginAttack()
        {
            if (_currentAttackPacket == null) { return; }

            NPC.Visual.TriggerAnim(_currentAttackPacket.BeginAttackAnimTrigger);
            _isAttackInProgress = true;

            // The cooldown is reloaded at attack start but only counts down after the attack
            // completes, so the full cooldown falls between attacks.
            TriggerAttackCooldown();
        }

        private void TriggerAttackCooldown()
        {
            if (_currentAttackPacket == null) { return; }
            _cooldownTimer = _currentAttackPacket.AttackCooldown;
        }

        /// <summary>
        /// Does nothing when no packet is selected; otherwise forces the idle animation, clears the
        /// queued start trigger and destroys every Projectile found in the scene along with the
        /// preview.
        /// </summary>
        private void InterruptAttack()
        {
            if (_currentAttackPacket == null) { return; }
            _isAttackInProgress = false;
            NPC.Visual.TriggerAnim("ForceIdle");
            NPC.Visual.ResetTrigger(_currentAttackPacket.BeginAttackAnimTrigger);
            var activeProjectiles = FindObjectsOfType<Projectile>();
            for (int i = 0; i < activeProjectiles.Length; ++i)
            {
                Destroy(activeProjectiles[i].gameObject);
            }

            if (_swingPreviewProjectile != null)
            {
                Destroy(_swingPreviewProjectile);
                _swingPreviewProjectile = null;
            }
        }

        /// <summary>
        /// With NumAttacksBeforeStateChange of 3, the third completion switches to StateToSwitchTo
        /// and shows the spawn telegraph.
        /// </summary>
        private void IncreaseCompletedAttacks()
        {
            _numAttacksLaunchedThisPhase++;
            if (_currentAttackPacket.NumAttacksBeforeStateChange > 0 && _numAttacksLaunchedThisPhase >= _currentAttackPacket.NumAttacksBeforeStateChange)
            {
                GoToState(_currentAttackPacket.StateToSwitchTo);
                EnableSpawnLocationPreview(true);
            }
            // Cleared after the state switch, so the next frame can start a new attack.
            _isAttackInProgress = false;
        }

        private void TriggerAttackProjectileSpawner()
        {
            if (_currentAttackPacket == null) { return; }
            if (_swingPreviewProjectile != null)
            {
                Destroy(_swingPreviewProjectile);
                _swingPreviewProjectile = null;
            }

            // The root is turned to a random direction only for this spawn and then restored, so
            // DoUpdate's aim at the target is left as it was.
            if (_currentAttackPacket.AttackConeHalfAngle > 0)
            {
                var prevRot = _currentAttackPacket.AttackSpawnerRootTransform.rotation;
                _currentAttackPacket.AttackSpawnerRootTransform.rotation = GetRandomRotationWithinCone(_currentAttackPacket.AttackConeHalfAngle, GetDirectionToTarget(), _groundLayerMask.value);
                _currentAttackPacket.AttackSpawner.Spawn(-1.0f);
                _currentAttackPacket.AttackSpawnerRootTransform.rotation = prevRot;
            }
            else
            {
                _currentAttackPacket.AttackSpawner.Spawn(-1.0f);
            }
        }

        private Vector3 GetDirectionToTarget()
        {
            // With no target, attacks aim along world forward.
            if (NPC.Target == null) { return Vector3.forward; }

            return GetDirectionToTargetLocation(NPC.Target.transform.position);
        }

        private Vector3 GetDirectionToTargetLocation(Vector3 targetPosition)
        {
            // Casts down from the target to find the ground under it; with no ground hit the
            // height falls back to zero.
            if (Physics.Raycast(new Ray(targetPosition, Vector3.down), out var hitInfo, float.MaxValue, _groundLayerMask))
            {
                targetPosition.y = hitInfo.point.y;
            }
            else
            {
                targetPosition.y = 0.0f;
            }
            // The result keeps a vertical part when the boss stands above or below that ground
            // point.
            return (targetPosition - Position).normalized;
        }

        /// <summary>
        /// Picks a random direction within coneHalfAngle degrees of directionToTarget and tries to
        /// find one whose ray from the spawner root hits hitLayerMask. Callers must have a packet
        /// selected, since its root transform is used.
        /// </summary>
        private Quaternion GetRandomRotationWithinCone(float coneHalfAngle, Vector3 directionToTarget, int hitLayerMask)
        {
            Quaternion result;
            int numTries = 20;
            while (true)
            {
                // Calculate random direction within the cone around the target direction
                float angleRad = Random.Range(Mathf.Cos(coneHalfAngle * Mathf.Deg2Rad), 1.0f);
                float azimuth = Random.Range(0.0f, 2.0f * Mathf.PI);

                float sqrt = Mathf.Sqrt(1.0f - angleRad * angleRad);
                float x = Mathf.Cos(azimuth);
                float y = Mathf.Sin(azimuth);

                result = Quaternion.LookRotation(new Vector3(sqrt * x, sqrt * y, angleRad).normalized);

                // Try to set position to the rotation with additional checks to see if there's actually something there to hit
                // For bosses where this is a factor
                --numTries;
                // The ray uses the offset applied to the target direction, which is the same
                // forward the returned rotation has.
                if (Physics.Raycast(new Ray(_currentAttackPacket.AttackSpawnerRootTransform.position, result * directionToTarget), out var hitInfo, float.MaxValue, hitLayerMask))
                {
                    break;
                }
                else if (numTries < 0)
                {
                    break;
                }
            }

            // Actually want to return to the original rotation
            return result * Quaternion.LookRotation(directionToTarget);
        }

        /// <summary>
        /// Spawns one clone on every valid location for the current state and phase, links each
        /// with an energy line and shells the boss.
        /// </summary>
        private void TrySpawnClones()
        {
            if (ShouldSpawnClones())
            {
                var spawnLocations = GetValidSpawnLocations(BattleManager.GetCurrentState(), GetCurrentPhase());
                // Only the list is cleared; clones still alive were already killed on safe-zone
                // entry.
                _activeClones.Clear();
                for (int i = 0; i < spawnLocations.Count; ++i)
                {
                    var clone = Instantiate(_clonePrefab, spawnLocations[i].transform.position, spawnLocations[i].transform.rotation);
                    // Each clone's death is routed to OnCloneKilled with that clone, so lines and
                    // vulnerability update.
                    clone.RegisterEventHandler<HealthStateChangeEvent>(e => OnCloneHealthStateChangeEvent(clone, e), true);
                    clone.Init(this, _splineForClonesToFollow, null);
                    spawnLocations[i].Used = true;
                    _activeClones.Add(clone);

                    // Spawn an energy line from clone to the clone we just spawned 
                    Transform cloneTargetTransform = transform;
                    // From phase 2 on the clones form a chain: clone i links to clone i-1, which
                    // is made invulnerable. With three clones, only clone 2 can be hurt first,
                    // then 1, then 0.
                    if ((int)GetCurrentPhase() > 1 && i > 0)
                    {
                        // Not spawning in the first case because the energy line from the boss is going to connect to the rear clone
                        cloneTargetTransform = _activeClones[i - 1].transform;
                        _activeClones[i - 1].MakeInvulnerable();
                    }
                    var energyLineGo = Instantiate(_energyLineToClonePrefab);
                    // Starts at zero length, so DoUpdate grows the line out from its target.
                    energyLineGo.transform.localScale = new Vector3(energyLineGo.transform.localScale.x, energyLineGo.transform.localScale.y, 0.0f);
                    var energyLine = new EnergyLine()
                    {
                        Source = _activeClones[i].transform,
                        Line = energyLineGo,
                        Target = cloneTargetTransform,
                    };
                    _energyLines.Add(energyLine);
                }

                MakeInvulnerable(true);
            }
        }

        /// <summary>
        /// Runs the bookkeeping before destroying, so the clone's transform can still be matched
        /// against the energy lines.
        /// </summary>
        void KillClone(NpcNinjaCatCloneController clone)
        {
            OnCloneKilled(clone);
            Destroy(clone.gameObject);
        }

        private void OnCloneKilled(NpcNinjaCatCloneController clone)
        {
            _activeClones.Remove(clone);
            // Finds the line whose Source is this clone; a second call for the same clone finds
            // nothing and only repeats the empty-list check.
            var line = _energyLines.FindIndex(energyLine => { return energyLine.Source == clone.transform; });
            if (line >= 0)
            {
                // When the line targets a clone, that clone becomes hurtable because the clone
                // ahead of it is gone.
                var cloneTarget = _energyLines[line].Target.GetComponent<NpcNinjaCatCloneController>();
                if (cloneTarget != null)
                {
                    cloneTarget.MakeVulnerable();
                }
                Destroy(_energyLines[line].Line);
                _energyLines.RemoveAt(line);
            }
            // The last clone's death removes the shell and, in the battle zone, stuns the boss.
            if (_activeClones.Count == 0)
            {
                MakeVulnerable();
            }
        }

        private bool ShouldSpawnClones()
        {
            return IsInBattleZone && _clonePrefab != null;
        }

        /// <summary>
        /// Only deaths matter; other clone health changes are ignored.
        /// </summary>
        private void OnCloneHealthStateChangeEvent(NpcNinjaCatCloneController clone, HealthStateChangeEvent e)
        {
            if (e.NewState == HealthState.Dead)
            {
                OnCloneKilled(clone);
            }
        }

        /// <summary>
        /// Clone lines set all three fields; telegraph previews leave Target null because they
        /// never move.
        /// </summary>
        private class EnergyLine
        {
            public GameObject Line;
            public Transform Source;
            public Transform Target;
        }
    }
}
