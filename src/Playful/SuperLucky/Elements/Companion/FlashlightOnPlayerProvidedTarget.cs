/*
 * Switches a companion between an aimed spotlight and a dim point-light lantern. In normal mode,
 * Update follows the player's reticle: it fades between the lights when aiming starts or stops,
 * and while aiming it smooths the spotlight range toward the reticle distance. A companion fire
 * press enters glow-lantern mode. It places a reused target object back from the aim point toward
 * the companion, fades to the lantern and sends the companion there. When the companion's movement
 * ends, GlowAtDestination ramps the point light up, holds, ramps it back down and only then leaves
 * lantern mode. Start must run first so the original intensities and range are cached before the
 * spotlight is zeroed.
 */
using Playful.SuperLucky.Gameplay.Npc.Companion;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
namespace Playful.SuperLucky.Elements.Companion {

    public class FlashlightOnPlayerProvidedTarget : NPCModifier
    {
        /// <summary>
        /// Added to the reticle distance so the spotlight reaches 3 units past the aimed point.
        /// </summary>
        private const float _spotLightRangeExtension = 3f;

        [SerializeField] private float _lightTransitionDuration = 0.5f;
        /// <summary>
        /// Smoothing time passed to SmoothDamp for the spotlight range.
        /// </summary>
        private float _flashlightRangeLerpDuration = 0.5f;
        [SerializeField] private float _glowLampIntensityPointLight = 1.5f;
        [SerializeField] private float _glowLampRangePointLight = 30f;
        [SerializeField] private float _glowDurationRampUp = 0.5f;
        [SerializeField] private float _glowDurationBeforeReturning = 3.5f;
        /// <summary>
        /// How far back from the aimed surface, toward the companion, the lantern target is placed.
        /// </summary>
        [SerializeField] private float _offsetFromSurfaceGlowLantern = 15f;

        [TooltipAttribute("The aimed flashlight activated by alt-action trigger")]
        [SerializeField] private Light _spotLight;
        [TooltipAttribute("The passive dim 'lantern' light when trigger isn't held")]
        [SerializeField] private Light _pointLight;
        private bool _isAiming;
        private float _distanceToAimTarget;
        /// <summary>
        /// SmoothDamp's velocity state, carried between frames by ref.
        /// </summary>
        private float _flashlightRangeMeasuredLerpSpeed;
        private float _originalIntensitySpotLight;
        private float _originalIntensityPointLight;
        private float _originalRangePointLight;
        private GameObject _glowTarget;
        private bool _isGlowLanternMode;
        private CompanionFollowPlayerElement _followElement;
        private CompanionElement _companion;

        private void Start()
        {
            PlayerController.Instance.Events.RegisterEventHandler<PlayerCompanionFireEvent>(OnFirePressedEvent);
            Events.RegisterEventHandler<PlatformActionEvent>(OnArrivedAtGoToDestination);
            _followElement = transform.parent.GetComponent<CompanionFollowPlayerElement>();

            _companion = HelperFunctions.FindComponentUpwards<CompanionElement>(this);

            // The original values are cached before the spotlight is zeroed, so fades can return
            // to the designed intensities.
            _originalIntensitySpotLight = _spotLight.intensity;
            _originalIntensityPointLight = _pointLight.intensity;
            _originalRangePointLight = _pointLight.range;

            _spotLight.intensity = 0;
        }

        private void OnArrivedAtGoToDestination(PlatformActionEvent e)
        {
            if (e.ActionType == PlatformActionType.OnEndMovement)
            {
                StartCoroutine(GlowAtDestination());
            }
        }

        private System.Collections.IEnumerator GlowAtDestination()
        {
            NPC.Target = gameObject;
            float timer = Time.time;
            // t runs from 0 toward 1 over the ramp; example: 0.25 s into a 0.5 s ramp gives t 0.5,
            // halfway between the original and glow values.
            while (Time.time - timer < _glowDurationRampUp)
            {
                float t = (Time.time - timer) / _glowDurationRampUp;
                _pointLight.range = Mathf.Lerp(_originalRangePointLight, _glowLampRangePointLight, t);
                _pointLight.intensity = Mathf.Lerp(_originalIntensityPointLight, _glowLampIntensityPointLight, t);
                yield return null;
            }
            if (_followElement != null)
            {
                // With a follow element, the hold lasts the ramp time plus the glow duration (0.5
                // + 3.5 = 4 s by default) and also covers its return; without one, it is 3.5 s.
                yield return StartCoroutine(_followElement.PauseThenReturn(_glowDurationBeforeReturning + _glowDurationRampUp));
            }
            else
            {
                yield return new WaitForSeconds(_glowDurationBeforeReturning);
            }
            timer = Time.time;
            while (Time.time - timer < _glowDurationRampUp)
            {
                float t = (Time.time - timer) / _glowDurationRampUp;
                _pointLight.range = Mathf.Lerp(_glowLampRangePointLight, _originalRangePointLight, t);
                _pointLight.intensity = Mathf.Lerp(_glowLampIntensityPointLight, _originalIntensityPointLight, t);
                yield return null;
            }
            // Lantern mode ends only after the ramp-down, so fire presses are ignored for the
            // whole glow cycle.
            _isGlowLanternMode = false;
        }

        private void OnFirePressedEvent(PlayerCompanionFireEvent e)
        {
            // Only one glow cycle at a time, and only when a companion was found in the parents.
            if (!_isGlowLanternMode && _companion != null)
            {
                _isGlowLanternMode = true;
                if (_glowTarget == null)
                {
                    _glowTarget = new GameObject("LanternTarget");
                }
                // Example: if the companion is 20 units from the aim point, the target lands 15
                // units from the aim point along the line back toward the companion.
                Vector3 normalOfTarget = (transform.position - e.PlayerAimTarget).normalized * _offsetFromSurfaceGlowLantern;
                _glowTarget.transform.position = e.PlayerAimTarget + normalOfTarget;
                _glowTarget.transform.rotation = transform.localRotation;
                // false fades the spotlight out and the lantern in.
                StartCoroutine(TransitionBetweenLights(false));
                PlayerController.Instance.Events.SendEvent(new PlayerCompanionGoToEvent(_glowTarget.transform));
            }
        }

        private System.Collections.IEnumerator TransitionBetweenLights(bool isFlashlightOn)
        {
            float spotLightLerpTarget = isFlashlightOn ? _originalIntensitySpotLight: 0f;
            float pointLightLerpTarget = isFlashlightOn ? 0f: _originalIntensityPointLight;
            // Each fade starts from the current intensities, so a fade that replaces an
            // interrupted one continues smoothly.
            float startingPointLightIntensity = _pointLight.intensity;
            float startingSpotLightIntensity = _spotLight.intensity;
            float timer = Time.time;
            // A fade stops early once _isAiming no longer matches the requested state, so an older
            // fade stops fighting a newer one; in lantern mode it always runs to the end.
            while (Time.time - timer < _lightTransitionDuration && (isFlashlightOn == _isAiming || _isGlowLanternMode))
            {
                float t = (Time.time - timer) / _lightTransitionDuration;
                _spotLight.intensity = Mathf.Lerp(startingSpotLightIntensity, spotLightLerpTarget, t);
                _pointLight.intensity = Mathf.Lerp(startingPointLightIntensity, pointLightLerpTarget, t);
                yield return null;
            }
        }

        private void Update()
        {
            // Reticle-driven aiming is suspended during lantern mode.
            if (!_isGlowLanternMode && _companion.ReticleState != null)
            {
                if (_isAiming)
                {
                    _spotLight.GetComponent<Light>().range = Mathf.SmoothDamp(
                        _spotLight.GetComponent<Light>().range,
                        _distanceToAimTarget,
                        ref _flashlightRangeMeasuredLerpSpeed,
                        _flashlightRangeLerpDuration
                        );
                }
                // Fades start only on a change of reticle state, not every frame.
                if (_isAiming != _companion.ReticleState.IsReticleActive)
                {
                    _isAiming = _companion.ReticleState.IsReticleActive;
                    StartCoroutine(TransitionBetweenLights(_companion.ReticleState.IsReticleActive));
                }
                // Measured after the range update, so the range chases the previous frame's
                // distance.
                _distanceToAimTarget = Vector3.Distance(_companion.ReticleState.ReticleWorldPosition, _spotLight.transform.position)+ _spotLightRangeExtension;
            }
        }
    }
}
