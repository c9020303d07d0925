/*
 * Drives a timed swoosh that travels from this object toward a target transform over _lifeTime
 * seconds. Start settles the target: an explicit Target, or else a UI element or the player found
 * through singletons. It then turns the object away from the target, optionally scales it by
 * distance, and starts an optional follow effect on a child. Update advances the life timer and
 * drops ObjectToSpawn and a landing effect at the target at their set times. It also feeds the
 * target position and a 0..1 ramp into instanced materials, and destroys the object once the life
 * is over. The public setters let a spawner such as SwooshMultipleOverTime configure spawning
 * right after instantiating it.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Triggerable;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Effects
{
    public class Swoosh : MonoBehaviour
    {
        [Header("Targeting")]
        [Tooltip("Use this field for swooshes pre-placed in scene that don't auto-target Lucky")]
        [SerializeField]
        public Transform Target;
        [Tooltip("Should this swoosh end at lucky? true if coin")]
        public bool TargetLucky;
        [Tooltip("Should this swoosh target the UI coin element")]
        public bool TargetUICoin;
        [Tooltip("Should this swoosh target the UI heart element")]
        public bool TargetUIHeart;
        [Tooltip("Should this swoosh target the UI life element")]
        public bool TargetUILife;

        [FormerlySerializedAs("_objectToSpawn")]
        public GameObject ObjectToSpawn;
        public Transform ParentTransform;
        public bool ActivateDisabledSwooshes = false;
        public ArenaTrigger NotifyArenaSpawn;

        [SerializeField]
        protected string _spawnEffect;
        [SerializeField]
        protected GameObject _prefabSpawnEffect;

        [Header("Spawn Object Rotation")]
        [Tooltip("if false, spawns with identity rotation. If true, borrows spawn target rotation.")]
        [SerializeField]
        protected bool _SpawnObjectWithTargetRotation = false;
        [Tooltip("If true, object spawns rotated around Y axis to face player.")]
        [SerializeField]
        protected bool _SpawnObjectFacingPlayer = false;
        [Tooltip("If true, object spawns with random Y axis rotation")]
        [SerializeField]
        protected bool _SpawnObjectWithRandomRotation = false;
        [Tooltip("Disable the NPC Pick Up Data")]
        [SerializeField]
        protected bool _SpawnDisablePickUpData = false;
        [SerializeField]
        [Tooltip("If true, constantly aligns the swoosh to the target")]
        protected bool _constantAlign = false;
        [Tooltip("If true, scales swoosh by distance to target")]
        [SerializeField]
        protected bool _ScaledByDistance = false;

        [Header("Timing & Travel")]
        [SerializeField]
        protected float _lifeTime = 1.0f;
        [Tooltip("Amount per distance to scale object, will only increase scale of object")]
        [SerializeField]
        protected float _ScaledByDistanceAmount = .1f;
        [SerializeField]
        protected float _spawnObjectAtTime = 0.5f;
        [SerializeField]
        protected float _spawnEffectAtTime = 0.5f;
        protected float _currentLife = 0.0f;


        [Header("Swoosh Resources")]
        [SerializeField]
        private GameObject _swoosh;

        [SerializeField]
        private string _followEffect;
        private GameObject _followEffectGo = null;

        private Material[] _swooshMaterials;

        private bool _objectSpawned = false;
        private bool _effectSpawned = false;
        void Start()
        {
            // Have a target assigned
            if (Target == null)
            {
                // Auto-targeting happens only while a player exists. The flags are checked in
                // order, so later ones win, e.g. TargetUICoin and TargetLucky both set give the
                // player's transform.
                if (PlayerController.Instance != null)
                {
                    if (TargetUICoin) Target = UiPlayerCoinDisplay.Instance.transform;
                    if (TargetUIHeart) Target = UIHeartDisplay.Instance.transform;
                    if (TargetUILife) Target = UIPlayerHover.Instance.transform;
                    if (TargetLucky) Target = PlayerController.Instance.transform;
                }
            }

            // Per-instance materials, so the ramp and position written in Update affect only this
            // swoosh's renderers.
            _swooshMaterials = MaterialInstanceController.RequestInstancedMaterials(this, _swoosh.transform);

            // Point at target
            if (Target != null)
            {
                if (!string.IsNullOrEmpty(_followEffect))
                {
                    // The follow effect gets its own child at this origin, so Update can slide it
                    // along the path without moving the swoosh.
                    _followEffectGo = new GameObject();
                    _followEffectGo.transform.parent = this.transform;
                    _followEffectGo.transform.localPosition = Vector3.zero;
                    _followEffectGo.transform.localRotation = Quaternion.identity;
                }

                // Forward runs from the target back toward this swoosh, i.e. the object faces away
                // from the target.
                Vector3 lookdir = this.transform.position - Target.position;
                this.transform.rotation = Quaternion.LookRotation(lookdir, Vector3.up);
                if (_ScaledByDistance == true)
                {
                    Vector3 newScale = this.transform.localScale;
                    // The factor is 1 + amount × distance, so it only grows: with 0.1 and a target
                    // 20 units away, the scale is multiplied by 3.
                    this.transform.localScale = newScale * (_ScaledByDistanceAmount * Vector3.Distance(this.transform.position, Target.position) + 1);
                }

                if (_followEffectGo != null)
                {
                    Effect.Play(_followEffect, _followEffectGo.transform, _followEffectGo.transform.position, true, false, false);
                }
            }
        }

        void Update()
        {
            _currentLife += Time.deltaTime;

            if (Target != null)
            {
                // Re-aiming every frame keeps the swoosh pointed at a target that moves.
                if (_constantAlign)
                {
                    Vector3 lookdir = this.transform.position - Target.position;
                    this.transform.rotation = Quaternion.LookRotation(lookdir, Vector3.up);
                }
                // The object spawn and the effect spawn are chained with else-if, so only one
                // fires per frame. With both times at 0.5, the object appears on the first frame
                // past 0.5 and the effect on the next frame.
                if (_currentLife >= _spawnObjectAtTime && _objectSpawned == false)
                {
                    _objectSpawned = true;
                    if (ObjectToSpawn != null)
                    {
                        Quaternion spawnRotation = Quaternion.identity;
                        // The rotation options take priority in order: facing the player, then the
                        // target's rotation, then random yaw. With none set, the rotation is
                        // identity.
                        if (_SpawnObjectFacingPlayer == true)
                        {
                            Vector3 direction = PlayerController.Instance.transform.position - this.Target.position;
                            // Zeroing y keeps the turn about the vertical axis only, whatever the
                            // height difference.
                            direction.y = 0;
                            spawnRotation = Quaternion.LookRotation(direction, Vector3.up);

                        }
                        else if (_SpawnObjectWithTargetRotation == true)
                        {
                            spawnRotation = Target.rotation;
                        }
                        else if (_SpawnObjectWithRandomRotation == true)
                        {
                            spawnRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                        }

                        GameObject item = Instantiate(ObjectToSpawn, Target.position, spawnRotation);
                        if (item != null)
                        {
                            if (_SpawnDisablePickUpData == true)
                            {
                                NPCElement element = item.GetComponent<NPCElement>();
                                if (element != null)
                                {
                                    // The NPC spawned this way is left without pickup spawn data.
                                    element._pickupSpawnData = null;
                                }
                            }

                            if (NotifyArenaSpawn != null)
                                NotifyArenaSpawn.NotifySpawn(item);

                            if (ParentTransform != null)
                                item.transform.parent = ParentTransform;

                            // Only an instance that arrives inactive is switched on, and only when
                            // the flag asks for it.
                            if (!item.activeSelf && ActivateDisabledSwooshes)
                                item.SetActive(true);
                        }
                    }
                }
                else if (_currentLife >= _spawnEffectAtTime && _effectSpawned == false)
                {
                    _effectSpawned = true;
                    if (!string.IsNullOrEmpty(_spawnEffect))
                    {
                        EffectUtil.PlayEffectAt(this, _spawnEffect, Target.position, false, false);
                    }
                    if (_prefabSpawnEffect != null)
                    {
                        GameObject fx = Instantiate(_prefabSpawnEffect, Target.position, Quaternion.identity);
                    }
                }

                // Fraction of the lifetime elapsed, e.g. 0.25 s of a 1 s life gives 0.25. It stays
                // at 1 once the life is over.
                float ramp = Mathf.Clamp01(_currentLife / _lifeTime);
                if (_followEffectGo != null)
                {
                    // The follow effect sits at that fraction of the way from the swoosh origin to
                    // the target.
                    _followEffectGo.transform.position = Vector3.Lerp(this.transform.position, Target.position, ramp);
                }

                // set shader properties
                if (_swooshMaterials != null)
                {
                    for (int m = 0; m < _swooshMaterials.Length; m++)
                    {
                        Material currenMat = _swooshMaterials[m];
                        if (currenMat != null)
                        {
                            currenMat.SetVector("_PlayerPos", Target.position);
                            currenMat.SetFloat("_Ramp", ramp);
                        }
                    }
                }
            }

            // This check lies outside the Target block, so a swoosh without a target still removes
            // itself after _lifeTime.
            if (_currentLife > _lifeTime)
            {
                // remove the swoosh effect
                Destroy(gameObject);
                return;
            }
        }

        public void SetSpawnObjectWithTargetRotation(bool withRotation)
        {
            _SpawnObjectWithTargetRotation = withRotation;
        }
        public void SetSpawnFacingPlayer(bool facePlayer)
        {
            _SpawnObjectFacingPlayer = facePlayer;
        }
        public void SetSpawnObjectWithRandomRotation(bool randomRotation)
        {
            _SpawnObjectWithRandomRotation = randomRotation;
        }
        public void SetSpawnDisablePickUpData(bool disablePickup)
        {
            _SpawnDisablePickUpData = disablePickup;
        }

    }

}
