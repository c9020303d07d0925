/*
 * Maintains a single HUD camera whose visibility follows hide locks kept in an ExistenceLock keyed
 * by owner objects. When the lock state turns on, the HUD object is deactivated and the Swoosh
 * layer is removed from the camera that CameraManager returns; when it turns off, both are
 * restored and visibility listeners are told. The instance holds its own lock from Start until
 * GameConfiguration reports that all scenes have loaded, so the HUD starts hidden. It also runs
 * one coin purchase at a time as a coroutine that spawns effects at the coin display and drains
 * ActivePurchaseCost into TrinketRewardManager in chunks, then records the purchase and calls the
 * caller's callback.
 */
using System;
using System.Collections;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Debug;
using UnityEngine;


namespace Playful.SuperLucky.Camera
{
    public class FlatscreenHUDCamera : MonoBehaviour
    {
        public delegate void OnHudVisiblityChangedDelegate(bool isVisible);

        public const int DefaultCoinsPerPurchaseBloop = 50;

        private static FlatscreenHUDCamera _flatscreenHudCamera;


        private ExistenceLock _hudDisableLockManager;
        public static OnHudVisiblityChangedDelegate OnHudVisibilityChanged;

        private UnityEngine.Camera _camera;
        private int _swooshLayerMask;

        public static FlatscreenHUDCamera Instance
        {
            get
            {
                return _flatscreenHudCamera;
            }
        }

        /// <summary>
        /// A true state means the hide lock is engaged, so the camera object is deactivated; false
        /// reactivates it.
        /// </summary>
        void OnHudDisableLockStateChanged(bool state)
        {
            if (state)
            {
                DisableHUDCamera();
            }
            else
            {
                EnableHUDCamera();
            }

            // Notify the hud visiblity change listeners
            if (OnHudVisibilityChanged != null)
            {
                // Listeners get the inverse of the lock state, i.e. visibility, and each one is
                // called on its own so that an exception is logged without skipping the rest.
                foreach (OnHudVisiblityChangedDelegate d in OnHudVisibilityChanged.GetInvocationList())
                {
                    try
                    {
                        d(!state);
                    }
                    catch (Exception e)
                    {
                        DebugPlayful.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// The camera that renders the hud
        /// </summary>
        public UnityEngine.Camera Camera
        {
            get { return _camera; }
        }

        /// <summary>
        /// The amount to be bought by a vending machine
        /// </summary>
        public int ActivePurchaseCost { get; set; }

        public static bool IsHudVisible()
        {
            // Visibility is judged by whether the object is active, which is exactly what
            // EnableHUDCamera and DisableHUDCamera toggle.
            return Instance != null && Instance.gameObject.activeInHierarchy;
        }

        private void EnableHUDCamera()
        {
            gameObject.SetActive(true);

            // The whole mask is replaced, so the HUD camera renders only the HUD layer.
            Camera.cullingMask = 1 << LayerMask.NameToLayer("HUD");

            UnityEngine.Camera cameraComponent = CameraManager.Instance.GetCameraComponent();
            if (cameraComponent != null)
            {
                // _swooshLayerMask holds a layer index rather than a mask, hence the shift; only
                // that bit is added to the camera's existing mask.
                cameraComponent.cullingMask |= 1 << _swooshLayerMask;
            }
        }

        private void DisableHUDCamera()
        {
            gameObject.SetActive(false);

            // Also remove the swoosh layer
            UnityEngine.Camera cameraComponent = CameraManager.Instance.GetCameraComponent();
            if (cameraComponent != null)
            {
                // Clears only the Swoosh bit and leaves the camera's other layers untouched.
                CameraManager.Instance.GetCameraComponent().cullingMask &= ~(1 << _swooshLayerMask);
            }
        }

        /// <summary>
        /// Hides the HUD
        /// </summary>
        public void AddHideHudLock(UnityEngine.Object owner)
        {
            _hudDisableLockManager.AddLock(owner);
        }

        /// <summary>
        /// Removes lock on hiding the hud. When all locks are removed, the hud will reappear
        /// </summary>
        public void RemoveHideHudLock(UnityEngine.Object owner)
        {
            _hudDisableLockManager.RemoveLock(owner);
        }

        /// <summary>
        /// A second call while a purchase is running is logged and ignored, and its callback never
        /// runs. The coroutine runs on owner, or on this object when owner is null.
        /// </summary>
        public void DoPurchase(int cost, Action _completeCallback = null, int? coinsPerBloop = null, MonoBehaviour owner = null)
        {
            if (_activePurchaseCoroutine != null)
            {
                DebugPlayful.LogError("Failed to start purchase coroutine because one is already running");
                return;
            }

            ActivePurchaseCost = cost;
            _purchaseCompleteAction = _completeCallback;
            MonoBehaviour mb = owner == null ? this : owner;
            _activePurchaseCoroutine = mb.StartCoroutine(DoPurchaseInternal(coinsPerBloop));
        }

        private IEnumerator DoPurchaseInternal(int? coinsPerBloop)
        {

            // Figure out where on the screen to show the effect
            var fxWorldPos = Camera.WorldToScreenPoint(UiPlayerCoinDisplay.Instance.transform.position);
            // A screen point from the HUD camera is given depth 10, so converting it with the
            // flat-screen camera gives a world point 10 units in front of that camera. If that
            // camera is missing, the screen-space point is used as the position.
            fxWorldPos.z = 10;

            if (CameraManager.Instance != null && CameraManager.Instance.FlatScreenCamera != null)
            {
                var cam = CameraManager.Instance.FlatScreenCamera.GetComponent<UnityEngine.Camera>();

                if (cam != null)
                {
                    fxWorldPos = cam.ScreenToWorldPoint(fxWorldPos);
                }
            }

            // Keep a copy for records
            var originalPurchaseAmount = ActivePurchaseCost;

            // Start the coin sink flyoff
            UiPlayerCoinDisplay.Instance.StartPurchaseFlyoff(-originalPurchaseAmount);

            if (_purchaseFx != null)
            {
                // Determine how large each bloop is and how many we will have
                int perBloop = coinsPerBloop != null ? coinsPerBloop.Value : DefaultCoinsPerPurchaseBloop;
                if (perBloop == 0)
                {
                    // Only zero is clamped, which keeps the division below valid.
                    perBloop = 1; // Divide by zero protection
                }

                // For example, a cost of 120 with 50 per bloop gives ceil(2.4) = 3 bloops, which
                // grant 50, 50 and 20. A cost of 0 gives no bloops and no effects.
                int bloops = Mathf.CeilToInt((float)ActivePurchaseCost / (float)perBloop);

                for (int i = 0; i < bloops; i++)
                {
                    // Create an effect on the coin counter
                    Instantiate(_purchaseFx, fxWorldPos, UiPlayerCoinDisplay.Instance.transform.rotation, transform);

                    // Transfer the coins to the coin sink
                    var toGrant = Mathf.Min(ActivePurchaseCost, perBloop);
                    if(toGrant > 0)
                    {
                        // ActivePurchaseCost counts down the remaining amount during the
                        // animation, while originalPurchaseAmount keeps the full cost for the
                        // stats call.
                        ActivePurchaseCost -= toGrant;
                        TrinketRewardManager.CollectPendingCoins(-toGrant, wasPurchase: true);
                    }

                    // Wait a little breath
                    yield return new WaitForSeconds(0.15f);
                }
            }
            else
            {
                // we can use this simple transfer for debugging when we don't really need the actual effects
                TrinketRewardManager.CollectPendingCoins(-ActivePurchaseCost, wasPurchase: true);
                // Without an effect prefab, the whole cost moves at once and pending coins are
                // reset to zero.
                SuperLuckyRecordManager.Instance.ProfileStats.PendingCoins.SetValue(0);
            }

            if (SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.ProfileStats != null)
            {
                SuperLuckyRecordManager.Instance.ProfileStats.PurchaseCompleted(originalPurchaseAmount);
            }

            // Cleared before the callback so that the callback can start another purchase through
            // DoPurchase.
            _activePurchaseCoroutine = null;

            if (_purchaseCompleteAction != null)
            {
                _purchaseCompleteAction();
            }
            
            UiPlayerCoinDisplay.Instance.EndPurchaseFlyoff();
        }

        void Awake()
        {
            // Resolved for every instance, before the singleton check.
            _swooshLayerMask = LayerMask.NameToLayer("Swoosh");

            // The first instance becomes the singleton. Later duplicates destroy their GameObject
            // and return before they create a lock manager or subscribe to scene loading.
            if (_flatscreenHudCamera == null)
            {
                _flatscreenHudCamera = this;

                _camera = GetComponent<UnityEngine.Camera>();

                GameConfiguration.UpdateCameraRect(_camera);
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            // Built in Awake so the lock manager exists before Start adds the first lock.
            _hudDisableLockManager = new ExistenceLock(OnHudDisableLockStateChanged);

            GameConfiguration.OnAllScenesLoaded += RemoveHudLockSelf;
        }


        void Start()
        {
            // The HUD's own lock keeps it hidden until RemoveHudLockSelf runs after all scenes
            // load.
            AddHideHudLock(this);
        }

        private  void OnDestroy()
        {
            // Unsubscribing matters because the event is static and would otherwise keep calling
            // into a destroyed instance. Removing a handler that was never added, as for a
            // destroyed duplicate, has no effect.
            GameConfiguration.OnAllScenesLoaded -= RemoveHudLockSelf;
        }

        private void RemoveHudLockSelf()
        {
            RemoveHideHudLock(this);
        }

        /// <summary>
        /// FX used for purchasing
        /// </summary>
        [SerializeField, Tooltip("FX used for purchasing")]
        private GameObject _purchaseFx;

        /// <summary>
        /// Set by DoPurchase and read when the coroutine finishes.
        /// </summary>
        private Action _purchaseCompleteAction;
        /// <summary>
        /// Non-null while a purchase coroutine runs; this is what blocks concurrent purchases.
        /// </summary>
        private Coroutine _activePurchaseCoroutine;
    }
}
