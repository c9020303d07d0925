/*
 * A swoosh that flies to a point on the screen rather than to a world transform. Every frame it
 * recomputes the destination as a pixel point, either the current position of a HUD element
 * through the HUD camera or the normalised ScreenPos. It turns that point into a world position
 * ScreenDepth units in front of the player camera, so the endpoint follows the camera. It aims the
 * swoosh child and feeds the shader, and at set times spawns an object or a landing effect there.
 * It updates the shamrock display or transfers pending hub coins when those are the targets, and
 * destroys itself after _lifeTime.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Triggerable;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Effects
{
    public class SwooshScreen : MonoBehaviour
    {
        /// <summary>
        /// HubCoins flies to the same coin display as Coins, but on arrival it also transfers
        /// pending coins.
        /// </summary>
        enum UITarget
        {
            None,
            Hearts,
            Coins,
            Lives,
            Shamrocks,
            HubCoins,
        }

        [Header("Targeting")]
        [SerializeField]
        UITarget _uiTarget;

        [FormerlySerializedAs("_objectToSpawn")]
        public GameObject ObjectToSpawn;
        public ArenaTrigger NotifyArenaSpawn;

        [SerializeField]
        protected string _spawnEffect;
        [SerializeField]
        protected GameObject _prefabSpawnEffect;

        [Tooltip("Use this field to tell swooshes where on the screen they should go ( 0.0 to 1.0 )")]
        [SerializeField]
        public Vector2 ScreenPos = Vector2.zero;
        [Tooltip("How far away from the camera these should end")]
        [SerializeField]
        public float ScreenDepth = 10.0f;
        [Tooltip("Amount of random divergence the mid point of the swoosh will have on its path")]
        [SerializeField]
        public float Divergence = 0.2f;

        private Material[] _swooshMaterials;

        [Header("Swoosh Resources")]
        [SerializeField]
        private GameObject _swoosh;

        [Header("Timing & Travel")]
        [SerializeField]
        protected float _lifeTime = 1.0f;
        [SerializeField]
        protected float _spawnObjectAtTime = 0.5f;
        [SerializeField]
        protected float _spawnEffectAtTime = 0.5f;
        /// <summary>
        /// For shamrock targets, chooses between showing the display and notifying it that a swoosh
        /// completed.
        /// </summary>
        [SerializeField]
        protected bool _hackTriggerIndividualShamrockBloop = false;
        protected float _currentLife = 0.0f;

        private bool _objectSpawned = false;
        private bool _effectSpawned = false;
        private Vector2 _screenPosition;
        /// <summary>
        /// Mid-path offset chosen once in Start and kept for the whole flight.
        /// </summary>
        private Vector2 _randomVec2 = Vector2.zero;

        void Start()
        {
            _swooshMaterials = MaterialInstanceController.RequestInstancedMaterials(this, _swoosh.transform);
            // Each component lies within ±Divergence, e.g. up to ±0.2 with the default.
            _randomVec2 = new Vector2(Random.Range(-1f, 1f) * Divergence, Random.Range(-1f, 1f) * Divergence);
        }

        private Vector2 GetTargetScreenPosition()
        {
            Vector2 target;

            // HUD positions are projected with the HUD camera; Update turns the resulting pixels
            // back into world space with the player camera.
            UnityEngine.Camera camera = FlatscreenHUDCamera.Instance.Camera;
            switch (_uiTarget)
            {
                case UITarget.Hearts:
                    // Assigning to a Vector2 drops the depth component of the projected point.
                    target = camera.WorldToScreenPoint(UIHeartDisplay.Instance.transform.position);
                    break;
                case UITarget.Coins:
                case UITarget.HubCoins:
                    target = camera.WorldToScreenPoint(UiPlayerCoinDisplay.Instance.transform.position);
                    break;
                case UITarget.Lives:
                    target = camera.WorldToScreenPoint(UIPlayerHover.Instance.transform.position);
                    break;
                case UITarget.Shamrocks:
                    target = camera.WorldToScreenPoint(UiShamrockDisplay.Instance.transform.position);
                    break;
                // E.g. ScreenPos (0.5, 0.5) on a 1920x1080 camera gives pixel (960, 540).
                case UITarget.None:
                default:
                    // ScreenPos is a 0..1 value, converted to pixels through the player camera.
                    target = CameraMotor.Instance.MyCamera.ViewportToScreenPoint(ScreenPos);
                    break;
            }

            return target;
        }

        void Update()
        {

            _currentLife += Time.deltaTime;

            UnityEngine.Camera playerCamera = CameraMotor.Instance.MyCamera;

            // Recomputed every frame, so the endpoint tracks both camera motion and HUD changes.
            _screenPosition = GetTargetScreenPosition();

            // The z of a screen point is the distance in front of the camera.
            Vector3 targetPos = playerCamera.ScreenToWorldPoint(new Vector3(_screenPosition.x, _screenPosition.y, ScreenDepth));
            Vector3 swooshDir = this.transform.position - targetPos;
            Vector3 camDir = playerCamera.transform.forward;
            // The swoosh child faces away from the endpoint, with the camera's forward as its up
            // hint.
            _swoosh.transform.rotation = Quaternion.LookRotation(swooshDir, camDir);

            float ramp = Mathf.Clamp01(_currentLife / _lifeTime);
            // set shader properties
            if (_swooshMaterials != null)
            {
                for (int m = 0; m < _swooshMaterials.Length; m++)
                {
                    Material currenMat = _swooshMaterials[m];
                    if (currenMat != null)
                    {
                        currenMat.SetVector("_PlayerPos", targetPos);
                        currenMat.SetFloat("_Ramp", ramp);
                        currenMat.SetFloat("_ScreenSquish", 1.0f);
                        currenMat.SetVector("_Divergence", _randomVec2);
                    }
                }
            }

            // As in Swoosh, the spawn and effect steps are chained with else-if, so at most one
            // runs per frame.
            if (_currentLife >= _spawnObjectAtTime && _objectSpawned == false)
            {
                _objectSpawned = true;
                if (ObjectToSpawn != null)
                {
                    // The dropped object takes the camera's rotation rather than a world
                    // orientation.
                    GameObject item = Instantiate(ObjectToSpawn, targetPos, playerCamera.transform.rotation);
                    if (NotifyArenaSpawn != null && item != null)
                        NotifyArenaSpawn.NotifySpawn(item);
                }
                if (_uiTarget == UITarget.Shamrocks)
                {
                    if (_hackTriggerIndividualShamrockBloop)
                    {
                        UiShamrockDisplay.Show(true);
                    }
                    else
                    {
                        UiShamrockDisplay.Instance.NotifySwooshComplete();
                    }
                }
                else if (_uiTarget == UITarget.HubCoins)
                {
                    RecordStatManager.Stat pendingCoins = SuperLuckyRecordManager.Instance.ProfileStats.PendingCoins;
                    // At most 50 pending coins move per swoosh: with 120 pending, 50 are collected
                    // and 70 remain. With none pending, nothing happens.
                    int coinsToCollect = Mathf.Min(pendingCoins.GetIntValue(), 50);
                    if (coinsToCollect > 0)
                    {
                        // The pending stat is reduced before the collect call, so the same coins
                        // are not counted as pending and collected at once.
                        pendingCoins.SetValue(pendingCoins.GetIntValue() - coinsToCollect);
                        TrinketRewardManager.CollectPendingCoins(coinsToCollect, false);
                    }
                }
            }
            else if (_currentLife >= _spawnEffectAtTime && _effectSpawned == false)
            {
                _effectSpawned = true;
                if (!string.IsNullOrEmpty(_spawnEffect))
                {
                    EffectUtil.PlayEffectAt(this, _spawnEffect, targetPos, false, false);
                }
                if (_prefabSpawnEffect != null)
                {
                    GameObject fx = Instantiate(_prefabSpawnEffect, targetPos, playerCamera.transform.rotation);
                }
            }

            if (_currentLife > _lifeTime)
            {
                // remove the swoosh effect
                Destroy(gameObject);
                return;
            }
        }
    }

}
