/*
 * Runs a one-time cutscene where a spawned cat poofs a treasure chest into view while the player
 * is held on a placement marker and the main camera is pinned to a scene camera's position.
 * OnEnable spawns the cat, chest, treasure and poof particle at their anchors, hides the extras,
 * and deactivates this object, so Start and the cutscene wait until something reactivates it.
 * DoSequence fades out, calls StartSequence to lock the player, and hooks animation-event
 * callbacks: the cat's event starts the chest appearance, and the chest's event reveals the
 * treasure. It then fades in, waits the configured times, fades out again and calls EndSequence to
 * return control. While _isCutSceneActive is set, Update reapplies the player and camera positions
 * every frame.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using UnityEngine;
using System.Collections;
using Playful.SuperLucky.Gameplay;
using Playful.Unity.Audio;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Sequences {
    public class NinjaCatTreasureSequence : PlayerControlOverride {
        [SerializeField] GameObject _chest;
        GameObject _chestInstance;
        [SerializeField] Transform _chestAnchor;
        GameObject _ninjaCat;

        [SerializeField] GameObject _ninjaCatPrefab;
        [Tooltip("A dummy for help placing this within a scene. Actual cat spawned in this location")]
        [SerializeField] GameObject _ninjaCatVisual;

        [Tooltip("Reposition this camera in scene to change the view during the cinematic")]
        [SerializeField] UnityEngine.Camera _ninjaCatCam;
        [SerializeField] GameObject _poofParticlePrefab;

        ParticleSystem _poofParticle;
        [SerializeField] Transform _poofParticleAnchor;
        [Tooltip("This prefab is the reward Lucky receives from the chest")]
        [SerializeField] GameObject _treasure;
        GameObject _treasureInstance;
        [SerializeField] Transform _treasureAnchor;
        [SerializeField] Collider _interactTrigger;
        [SerializeField] GameObject _enableOnMagic;
        /// <summary>
        /// Seconds DoSequence waits after firing the poof trigger before hiding the cat.
        /// </summary>
        [SerializeField] float _catTotalAnimTime;
        /// <summary>
        /// Further seconds the chest stays on screen after the cat is hidden, before the closing
        /// fade begins.
        /// </summary>
        [SerializeField] float _chestViewTimeAfterOpen;
        [SerializeField] bool _shouldMoveLucky;
        [SerializeField] GameObject _luckyVisual;
        [SerializeField] GameObject _luckyVisualMeshParent;
        Vector3 _luckyOriginalScale;

        Animator _ninjaCatAnimator;
        Animator _chestAnimator;

        AnimationEffects _ninjaCatAnimationEffects;
        AnimationEffects _chestAnimationEffects;

        #region Animation and Sound Hookup
        [SerializeField] string _chestOpenTrigger = "Action";
        [SerializeField] string _chestDisappearTrigger = "Reset";
        [SerializeField] string _chestAppearSound = "GentCat_Chest_Open";
        [SerializeField] string _ninjaCatPoofTrigger = "Action";
        [SerializeField] string _ninjaCatChestAppearEvent = "GentCat_TwirlPoof_Magic";
        [SerializeField] string _chestTreasureAppearEvent = "spawnTreasure";
        [SerializeField] float _delayAfterPoofBeforeChestSpawn = 0.1f;

        CameraZone _cutSceneZone;
        #endregion

        /// <summary>
        /// Set by StartSequence and cleared by EndSequence; Update uses it to decide whether to
        /// override the player and camera each frame.
        /// </summary>
        bool _isCutSceneActive = false;

        void OnEnable() {
            // The null check makes setup happen once: OnEnable runs again when the object is
            // reactivated to play the cutscene, and by then _ninjaCat exists.
            if (_ninjaCat == null) {
                _ninjaCat = Instantiate(_ninjaCatPrefab, _ninjaCatVisual.transform.position, _ninjaCatVisual.transform.rotation, transform.parent);
                _ninjaCatAnimator = _ninjaCat.GetComponentInChildren<Animator>();
                _ninjaCatAnimationEffects = _ninjaCat.GetComponentInChildren<AnimationEffects>();

                // Only the marker's mesh is destroyed; _luckyVisual remains and is still read each
                // frame as the pose the player is snapped to.
                Destroy(_luckyVisualMeshParent);
                _ninjaCatVisual.SetActive(false);

                if (_chest != null && _chestAnchor != null) {
                    _chestInstance = Instantiate(_chest, _chestAnchor.position, _chestAnchor.rotation, transform.parent);
                    _chestAnimator = _chestInstance.GetComponentInChildren<Animator>();
                    _chestAnimationEffects = _chestInstance.GetComponentInChildren<AnimationEffects>();
                    _chestInstance.SetActive(false);
                }

                if (_treasure != null && _treasureAnchor != null) {
                    _treasureInstance = Instantiate(_treasure, _treasureAnchor.position, _treasureAnchor.rotation, transform.parent);
                        _treasureInstance.SetActive(false);
                }

                if (_poofParticlePrefab != null && _poofParticleAnchor != null) {
                    _poofParticle = Instantiate(_poofParticlePrefab, _poofParticleAnchor.position, _poofParticleAnchor.rotation, transform.parent).GetComponent<ParticleSystem>();
                    _poofParticle.gameObject.SetActive(false);
                }

                // Deactivating here defers Start, and with it the whole cutscene, until this
                // object is activated again.
                gameObject.SetActive(false);
             }
        }

        /// <summary>
        /// Waits until the player and a ready camera motor exist, because DoSequence and
        /// StartSequence use both right away.
        /// </summary>
        private IEnumerator Start() {
            while (PlayerController.Instance == null) { yield return null; }
            while (Playful.SuperLucky.Camera.CameraMotor.Instance == null || !Playful.SuperLucky.Camera.CameraMotor.Instance.ReadyToGo) { yield return null; }

            // The CameraZone on this same GameObject is pushed onto the camera motor for the
            // cutscene and removed in EndSequence.
            _cutSceneZone = GetComponent<CameraZone>();

            StartCoroutine(DoSequence());
        }

        /// <summary>
        /// Locks and stops the player before teleporting it to the marker. The look direction is
        /// set after the rotation so the visual faces the marker's forward.
        /// </summary>
        void StartSequence() {
            CameraMotor.AddZone(_cutSceneZone);
            _isCutSceneActive = true;

            PlayerController player = PlayerController.Instance;
            player.AddPositionLock(this);
            player.VisualController.UseExternalLookDirection = true;
            player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            player.SetXZVelocity(Vector3.zero);
            
            TakeControl();

            player.transform.position = _luckyVisual.transform.position;
            player.transform.rotation = _luckyVisual.transform.rotation;
            
            player.VisualController.SetLookDirection(player.transform.forward);
        }

        /// <summary>
        /// Restores the player after the cutscene. The zone is removed before Warp so the warp runs
        /// without the cutscene zone active.
        /// </summary>
        void EndSequence() {
            PlayerController player = PlayerController.Instance;
            // The chest only starts removing itself if its prefab has a SelfDestruct component;
            // the disappear sound plays only in that case.
            if (_chestInstance != null && _chestInstance.GetComponent<SelfDestruct>() != null) {
                _chestInstance.GetComponent<SelfDestruct>().enabled = true;
                PlayfulAudio.PostEventAt("TreasureChest_Disappear", transform.position);
            }

            CameraMotor.RemoveZone(_cutSceneZone);
            CameraMotor.Instance.Warp(true, true);

            //Clear all controller change requests
            player.RemovePositionLock(this);
            player.VisualController.UseExternalLookDirection = false;
            ReleaseControl();

            // Both current and target horizontal velocity are zeroed so the player does not carry
            // any movement out of the cutscene.
            player.SetXZVelocity(Vector3.zero);
            player.SetTargetXZVelocity(Vector3.zero);

            _isCutSceneActive = false;
        }

        /// <summary>
        /// Started from the cat's animation event. It shows the magic object and the poof particle,
        /// then waits _delayAfterPoofBeforeChestSpawn (0.1 s by default) before showing the chest.
        /// The chest's own animation event later reveals the treasure.
        /// </summary>
        IEnumerator DoChestAppearSequence() {
            if (_enableOnMagic != null) { _enableOnMagic.SetActive(true); }

            if (_poofParticle != null) { _poofParticle.gameObject.SetActive(true); }

            yield return new WaitForSeconds(_delayAfterPoofBeforeChestSpawn);

            // If there's a chest anchor and something to spawn, spawn it
            if (_chestInstance != null) {
                _chestInstance.SetActive(true);
                _chestAnimator.SetTrigger(_chestOpenTrigger);

                if (!string.IsNullOrEmpty(_chestAppearSound)) {
                    PlayfulAudio.PostEventAt(_chestAppearSound, transform.position);
                    
                }
            }
        }

        /// <summary>
        /// Reapplying the pose and camera position every frame overrides anything else that moves
        /// the player or the main camera's parent while the cutscene plays.
        /// </summary>
        void Update() {
            if (_isCutSceneActive) {
                UnityEngine.Camera luckyCamera = UnityEngine.Camera.main;
                PlayerController.Instance.transform.position = _luckyVisual.transform.position;
                PlayerController.Instance.transform.rotation = _luckyVisual.transform.rotation;
                luckyCamera.transform.parent.position = _ninjaCatCam.transform.position;
            }
        }

        /// <summary>
        /// The player's Animator must exist before StartSequence forces the player's state, so the
        /// coroutine polls for it first.
        /// </summary>
        IEnumerator DoSequence() {
            PlayerController player = PlayerController.Instance;
            while (player.VisualController.Animator == null) {
                yield return null;
            }

            // Disabling the interact trigger keeps the cutscene from being started again.
            _interactTrigger.enabled = false;

            // Setup, the teleport and the camera move all happen while the screen is faded out.
            yield return GlobalFadeController.RequestFadeOut(this);

            StartSequence();
            if (_chestAnimationEffects != null) {
                // Event names that do not match _chestTreasureAppearEvent are ignored. A match
                // activates the treasure only if one was spawned in OnEnable.
                _chestAnimationEffects.AnimationCallback = (eventName) => {
                    if (string.Compare(eventName, _chestTreasureAppearEvent) == 0) {
                        if (_treasureInstance != null) {
                            _treasureInstance.SetActive(true);
                        }
                    }
                };
            }
            else {
                DebugPlayful.LogError("Treasure chest is missing AnimationEffects component for callbacks!");
            }

            if (_ninjaCatAnimationEffects != null) {
                _ninjaCatAnimationEffects.AnimationCallback = (eventName) => {
                    if (string.Compare(eventName, _ninjaCatChestAppearEvent) == 0) {
                        StartCoroutine(DoChestAppearSequence());
                    }
                };
            }
            else {
                DebugPlayful.LogError("Ninja Cat is missing AnimationEffects component for callbacks!");
            }

            // Shown and placed before the fade is released so the first visible frame is already
            // the cutscene view.
            _ninjaCat.SetActive(true);

            UnityEngine.Camera luckyCamera = UnityEngine.Camera.main;
            luckyCamera.transform.parent.position = _ninjaCatCam.transform.position;
            
            yield return GlobalFadeController.ReleaseFadeOut(this);

            // The poof is triggered only after the fade-in is awaited, so it plays on screen.
            _ninjaCatAnimator.SetTrigger(_ninjaCatPoofTrigger);

            // give the animation time to play and then move on
            yield return new WaitForSeconds(_catTotalAnimTime);
            // Timing example: with _catTotalAnimTime 3 and _chestViewTimeAfterOpen 2, the cat
            // disappears 3 s after the poof trigger, and the closing fade starts 2 s after that.
            _ninjaCat.SetActive(false);

            // if we finish, has some time, and then cut back
            yield return new WaitForSeconds(_chestViewTimeAfterOpen);

            // The fade-out is awaited and then released without waiting, so EndSequence restores
            // the player behind the closing fade.
            yield return GlobalFadeController.RequestFadeOut(this);
            GlobalFadeController.ReleaseFadeOutFireAndForget(this);
            EndSequence();
        }
    }
}
