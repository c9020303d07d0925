/*
 * Drives a day-to-night transition by writing the sun light's rotation and color and the global
 * fog's fog, sky, horizon and god-ray values. The sun and fog singletons are fetched lazily and
 * their starting values are saved, so OnDisable can put them back. Update consumes the inspector
 * trigger flags and then runs at most two phases. The first is an optional lerp that eases the
 * current look toward the start of the gradients. The second is a timed cycle that maps progress
 * through _lerpCurve onto the gradients and a sun angle. LerpToStart and StartCycle share the same
 * start and end times, so whichever was called last owns them.
 */
using UnityEngine;
using Playful.SuperLucky;
using System;
using Playful.Unity.Audio;

namespace Playful.SuperLucky.PostProcess
{
    public class TimeOfDay : MonoBehaviour
    {

        /// <summary>
        /// Runtime phase flags: set by LerpToStart and StartCycle, and cleared when their phase's
        /// progress reaches 1.
        /// </summary>
        [HideInInspector]
        public bool LerpActive = false;
        [HideInInspector]
        public bool CycleActive = false;
        
        /// <summary>
        /// One-shot inspector switches; Update resets ActivateLerp and ActivateCycle to false as it
        /// acts on them.
        /// </summary>
        [SerializeField]
        public bool ActivateCycleOnPlay = false;
        [SerializeField]
        public bool ActivateLerp = false;
        [SerializeField]
        public bool ActivateCycle = false;

        /// <summary>
        /// Overwritten by the scene singletons whenever they are found, so an inspector assignment
        /// is replaced.
        /// </summary>
        [SerializeField]
        private GlobalFogControl _gfc = null;
        [SerializeField]
        private SunLight _sunlight = null;


        [SerializeField]
        private AnimationCurve _lerpCurve = null;


        [SerializeField]
        private float _cycleTime = 10f;
        [SerializeField]
        private float _lerpTime = 10f;

        /// <summary>
        /// Fraction of the way from the horizontal heading toward straight down: 0.01 leaves the
        /// sun almost level, 0.99 almost vertical.
        /// </summary>
        [Range(0.01f, 0.99f)]
        [SerializeField]
        private float _sunStartAngle = 0.01f;

        [Range(0.01f, 0.99f)]
        [SerializeField]
        private float _sunEndAngle = 0.99f;

        [SerializeField]
        private Gradient _sunColor = null;
        [SerializeField]
        private AnimationCurve _godRays = null;
        [SerializeField]
        private Gradient _fogColor = null;
        [SerializeField]
        private Gradient _skyColor = null;
        [SerializeField]
        private Gradient _horizonColor = null;

        /// <summary>
        /// Shared by both phases; progress is (Time.time - _startTime) / (_endTime - _startTime).
        /// </summary>
        private float _startTime = 0f;
        private float _endTime = 0f;
        private bool _startCycle = false;

        /// <summary>
        /// While set, CycleUpdate runs every frame and uses _testLerp instead of elapsed time, and
        /// the cycle never finishes.
        /// </summary>
        [SerializeField]
        private bool _test = false;

        [SerializeField]
        [Range(0, 1)]
        private float _testLerp = 1f;

        /// <summary>
        /// Captured only when the singleton is first found; OnDisable writes them back.
        /// </summary>
        private Quaternion _origSunRotation;
        private Color _origSunColor;
        private Color _origFogColor;
        private Color _origSkyColor;
        private Color _origHorizonColor;
        private float _origGorRayAmount;


        //-------------------------------------

        private void Start()
        {
            GetSunlight();
            GetGFC();
            if(ActivateCycleOnPlay)
            {
                ActivateCycle = true;
                // Called directly so StartCycle and the first CycleUpdate happen on this frame
                // rather than the next.
                Update();
            }
        }

        private void GetSunlight()
        {
            if (SunLight.Instance != null)
            {
                _sunlight = SunLight.Instance;
                _origSunRotation = _sunlight.Light.transform.rotation;
                _origSunColor = _sunlight.Light.color;
            }
        }

        private void GetGFC()
        {
            if (GlobalFogControl.Instance != null)
            {
                _gfc = GlobalFogControl.Instance;
                _origFogColor = _gfc.FogColor;
                _origSkyColor = _gfc.SkyColor;
                _origHorizonColor = _gfc.HorizonColor;
                _origGorRayAmount = _gfc.GodRayAmount;
            }
        }

        private void OnDisable()
        {
            if (_sunlight != null)
            {
                _sunlight.Light.transform.rotation = _origSunRotation;
                _sunlight.Light.color = _origSunColor;
            }

            if (_gfc != null)
            {
                _gfc.FogColor = _origFogColor;
                _gfc.SkyColor = _origSkyColor;
                _gfc.HorizonColor = _origHorizonColor;
                _gfc.GodRayAmount = _origGorRayAmount;
            }
        }

        public void LerpToStart(bool _startCycleAtEnd)
        {
            LerpActive = true;
            CycleActive = false;
            _startTime = Time.time;
            _endTime = _startTime + _lerpTime;
            _startCycle = _startCycleAtEnd;
        }

        public void StartCycle()
        {
            CycleActive = true;
            LerpActive = false;
            _startTime = Time.time;
            _endTime = _startTime + _cycleTime;
        }

        private void LerpUpdate()
        {
            // Checking to see how far along in the lerp it is in terms of time.
            float lerp = (Time.time - _startTime) / (_endTime - _startTime);
            // Clamping at 1 makes the final frame land exactly on the target and ends the phase.
            if (lerp >= 1)
            {
                lerp = 1;
                LerpActive = false;
            }

            // Evaluating the animation curve to more smoothly move through the lerp.
            lerp = _lerpCurve.Evaluate(lerp);
            lerp = Mathf.Clamp01(lerp);

            // Lerps between the fog colors based on the curve, sun position, and time progressed in the lerp.
            _gfc.FogColor = Color.Lerp(_gfc.FogColor, _fogColor.Evaluate(0f), lerp);
            _gfc.SkyColor = Color.Lerp(_gfc.SkyColor, _skyColor.Evaluate(0f), lerp);
            _gfc.HorizonColor = Color.Lerp(_gfc.HorizonColor, _horizonColor.Evaluate(0f), lerp);
            // Same blend written by hand for the float: current*(1-lerp) + target*lerp.
            _gfc.GodRayAmount = _gfc.GodRayAmount * (1 - lerp) + _godRays.Evaluate(0f) * lerp;

            _sunlight.Light.color = Color.Lerp(_sunlight.Light.color, _sunColor.Evaluate(0f), lerp);

            // Flattening keeps only the sun's compass heading, so the sun keeps its yaw and only
            // its tilt changes.
            Vector3 forward = _sunlight.Light.transform.forward;
            forward.y = 0;
            forward.Normalize();

            // Vector3.Lerp does not normalize, but LookRotation only uses the direction.
            Vector3 startForward = Vector3.Lerp(forward, Vector3.down, _sunStartAngle);
            Vector3 lerpForward = Vector3.Lerp(_sunlight.Light.transform.forward, startForward, lerp);

            _sunlight.Light.transform.rotation = Quaternion.LookRotation(lerpForward, Vector3.up);

            // Starts the cycle after the lerp completes if need be.
            if(!LerpActive && _startCycle)
            {
                StartCycle();
            }
        }

        private void CycleUpdate()
        {
            // The variable to represent the lerp
            float lerp = 0f;
            if(_test)
            {
                lerp = _testLerp;
            }
            else
            {
                // Checks the progress through the time transition from day to night.
                lerp = (Time.time - _startTime) / (_endTime - _startTime);
                if (lerp >= 1)
                {
                    lerp = 1;
                    CycleActive = false;
                }
            }

            lerp = _lerpCurve.Evaluate(lerp);
            lerp = Mathf.Clamp01(lerp);

            // Lerps between the fog colors based on the curve, sun position, and time progressed in the lerp.
            _gfc.FogColor = _fogColor.Evaluate(lerp);
            _gfc.SkyColor = _skyColor.Evaluate(lerp);
            _gfc.HorizonColor = _horizonColor.Evaluate(lerp);
            _gfc.GodRayAmount = _godRays.Evaluate(lerp);

            _sunlight.Light.color = _sunColor.Evaluate(lerp);

            // Lerps between the start and end position and then lerps depending on time spent lerping.
            Vector3 forward = _sunlight.Light.transform.forward;
            forward.y = 0;
            forward.Normalize();

            Vector3 startForward = Vector3.Lerp(forward, Vector3.down, _sunStartAngle);
            // Both ends share the current heading, so the sun sweeps downward within one vertical
            // plane.
            Vector3 endForward = Vector3.Lerp(forward, Vector3.down, _sunEndAngle);
            Vector3 lerpForward = Vector3.Lerp(startForward, endForward, lerp);

            _sunlight.Light.transform.rotation = Quaternion.LookRotation(lerpForward, Vector3.up);

            // Feeds the same curved progress to the audio system as a real-time parameter.
            PlayfulAudio.SetRTPC("RTPC_DayCycle", lerp);
        }

        private void Update()
        {
            // Retries the lookup every frame until the singleton exists; nothing below runs
            // without both sun and fog.
            if (_sunlight == null)
            {
                GetSunlight();
            }
            if (_sunlight == null)
            {
                UnityEngine.Debug.Log("No SunLight.Instance");
                return;
            }

            if (_gfc == null)
            {
                GetGFC();
            }
            if (_gfc == null)
            {
                UnityEngine.Debug.Log("No GlobalFogControl.Instance");
                return;
            }

            if (ActivateLerp)
            {
                ActivateLerp = false;
                LerpToStart(false);
            }

            if (ActivateCycle)
            {
                ActivateCycle = false;
                StartCycle();
            }
            
            // Lerp runs before cycle, so a finished lerp can hand straight over to the cycle.
            if(LerpActive)
            {
                LerpUpdate();
            }

            if(CycleActive || _test)
            {
                CycleUpdate();
            }
        }   

    }
}
