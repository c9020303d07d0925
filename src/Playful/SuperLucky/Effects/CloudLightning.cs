/*
 * Simulates lightning inside clouds with a two-state machine. While waiting, it counts down to a
 * random time. A burst then plays a random number of flashes; each picks a random configured point
 * light, publishes its position, range and color as shader globals, and fades the color up and
 * back down. During a flash, materials with the HAS_RIM_LIGHT keyword get rim light only while the
 * flat-screen camera is inside a rim light volume. After the last flash, the point light keyword
 * is turned off and waiting resumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Playful.Unity.Debug;
using Playful.SuperLucky.Utilities;
using Playful.SuperLucky.Camera;

namespace Playful.SuperLucky.Effects
{
    public class CloudLightning : MonoBehaviour
    {
        [SerializeField]
        private List< LightningFX > _lightningFXList;
        
        [SerializeField]
        private float _minSecondsBetweenBursts;
        
        [SerializeField]
        private float _maxSecondsBetweenBursts;
        
        [SerializeField]
        private int _minNumFlashesDuringBursts;
        
        [SerializeField]
        private int _maxNumFlashesDuringBursts;
        
        [SerializeField]
        private float _maxFlashLengthSeconds;
        
        [SerializeField]
        private float _minFlashLengthSeconds;
        
        /// <summary>
        /// Scales the 0..1 rim ramp before it is written to _Rimlight.
        /// </summary>
        [SerializeField] 
        private float _rimLightIntensity = 1.0f;
        
        /// <summary>
        /// Written to _RimPower only when the effects are switched off, in Start and after each
        /// burst.
        /// </summary>
        [SerializeField]
        private float _rimLightPower = 2.0f;
        
        [SerializeField]
        private List<MeshRenderer> _renderersToRimLight;
        
        [SerializeField]
        private List<BoxCollider> _rimLightVolumes;

        /// <summary>
        /// Instanced materials from _renderersToRimLight that have HAS_RIM_LIGHT enabled, gathered
        /// once in Start.
        /// </summary>
        private List<Material> _materialsToLight;
        
        private float _curFlashStart;
        private float _curFlashLength;
        private Color _curflashColor;
        
        /// <summary>
        /// An absolute Time.time value at which the next burst starts, not a duration.
        /// </summary>
        private float _timeTillNextUpdate;
        /// <summary>
        /// Flashes still to play in the current burst.
        /// </summary>
        private int _numBurstsLeft;
        
        private LightningState _lightningState;
        
        private void OnValidate()
        {
            if ( !IsDataValid() )
            {
                DebugPlayful.LogError( this + " contains bad data" );
            }
        }
        
        /// <summary>
        /// Rejects zero flash counts or lengths, a null or empty light list, and any entry without
        /// a PointLight.
        /// </summary>
        private bool IsDataValid()
        {
            bool isValid = true;
            
            if ( _minNumFlashesDuringBursts == 0 ||
                 _maxNumFlashesDuringBursts == 0 ||
                 _minFlashLengthSeconds == 0 ||
                 _maxFlashLengthSeconds == 0 ||
                 _lightningFXList == null ||
                 _lightningFXList.Count == 0 )                 
            {
                isValid = false;
            }
            else
            {
                for ( int i = 0; i < _lightningFXList.Count; ++i )
                {
                    if ( _lightningFXList[ i ].PointLight == null )
                    {
                        isValid = false;
                        break;
                    }
                }
            }
                 

            return isValid;
        }
        
        private void Start()
        {
            // Bad data disables the component, so Update never runs with an empty list or a
            // missing light.
            if ( !IsDataValid() )
            {
                DebugPlayful.LogError( this + " contains bad data. Disabling..." );
                this.enabled = false;
                return;
            }

            _timeTillNextUpdate = Time.time + UnityEngine.Random.Range( _minSecondsBetweenBursts, _maxSecondsBetweenBursts );
            _lightningState = LightningState.WaitingForBurst;

            if ( _renderersToRimLight != null )
            {
                _materialsToLight = new List< Material >();
                for ( int i = 0; i < _renderersToRimLight.Count; ++i )
                {
                    Renderer renderer = _renderersToRimLight[ i ];
                    
                    Material[] materials = MaterialInstanceController.RequestInstancedMaterials( this, renderer );

                    if ( materials == null )
                        continue;
                    
                    for ( int j = 0; j < materials.Length; ++j )
                    {
                        Material mat = materials[ j ]; 
     
                        // Only materials already using the rim light keyword are driven; other
                        // materials on the same renderer are left alone.
                        if ( mat.IsKeywordEnabled( "HAS_RIM_LIGHT" ) )
                        {
                            _materialsToLight.Add( mat );
                        }
                    }
                }
            }
                        
            // Starts dark and sets _RimPower on every collected material.
            DisableAllFX();
        }
        
        
        private void Update()
        {
            switch ( _lightningState )
            {
                case LightningState.WaitingForBurst:
                {
                    if ( Time.time > _timeTillNextUpdate )
                    {
                        _lightningState = LightningState.Bursting;
                        // Integer Random.Range excludes the maximum: min 2 and max 5 give 2, 3 or
                        // 4 flashes, and equal values give exactly that count.
                        _numBurstsLeft = UnityEngine.Random.Range( _minNumFlashesDuringBursts, _maxNumFlashesDuringBursts );
                        
                        SetRandomLight();
                    }
                    
                    break;
                }
                
                case LightningState.Bursting:
                {
                    float curElapsedTime = Time.time - _curFlashStart;
                    float totalTime = _curFlashLength;
                    
                    // Flash progress, going from 0 to 1 over _curFlashLength.
                    float timeUpdate = curElapsedTime / totalTime;
                    
                    if ( timeUpdate >= 1.0f )
                    {
                        //Done with burst
                        _numBurstsLeft--;
                        // Reaching zero ends the burst: the next one is scheduled, and
                        // DisableAllFX also switches the state back to waiting.
                        if ( _numBurstsLeft == 0 )
                        {
                            _timeTillNextUpdate = Time.time + UnityEngine.Random.Range( _minSecondsBetweenBursts, _maxSecondsBetweenBursts );
                            DisableAllFX();
                        }
                        else
                        {
                            SetRandomLight();
                        }
                        
                        // No color is set on this frame; a new flash starts from the black set in
                        // SetRandomLight.
                        return;
                    }
                    else
                    {
                        float newIntensity = 0;
                        
                        // Triangle ramp: progress 0.25 gives intensity 0.5, 0.5 gives 1, and 0.75
                        // gives 0.5 again.
                        if ( timeUpdate <= 0.5f )
                        {
                            newIntensity = timeUpdate / 0.5f;
                        }
                        else
                        {
                            newIntensity = 1.0f - ( timeUpdate - 0.5f )  / 0.5f;
                        }       
                       
                        Color colorToUse = _curflashColor * newIntensity; 
                        
                        Shader.SetGlobalColor( "_CloudPointLightColor" , colorToUse );
                        
                        float rimIntensity = 0.0f;
                        // Rim light follows the same ramp but stays 0 unless the flat-screen
                        // camera is inside at least one volume. It also stays 0 when there is no
                        // camera manager or camera.
                        if ( _rimLightVolumes != null )
                        {
                            if ( CameraManager.Instance != null && CameraManager.Instance.FlatScreenCamera != null )
                            {
                                Vector3 cameraPosition = CameraManager.Instance.FlatScreenCamera.transform.position;
                                
                                for ( int i = 0; i < _rimLightVolumes.Count; ++i )
                                {
                                    if ( _rimLightVolumes[ i ].bounds.Contains( cameraPosition ) )
                                    {
                                        rimIntensity = newIntensity;
                                        break;
                                    }
                                }
                            }
                        }
                        
                        if ( _materialsToLight != null )
                        {
                            for ( int i = 0; i < _materialsToLight.Count; ++i )
                            {
                                // Written on every flash frame, so the materials go dark when the
                                // camera leaves a volume mid-flash.
                                _materialsToLight[ i ].SetFloat( "_Rimlight", rimIntensity * _rimLightIntensity );
                            }
                        }
                    }
                    break;
                }
            }
        }
        
        private void SetRandomLight()
        {
            int randomLight = UnityEngine.Random.Range( 0, _lightningFXList.Count );
            
            LightningFX fx = _lightningFXList[ randomLight ];
            
            _curFlashStart = Time.time;
            // Float Random.Range includes both ends, so the length lies between the two settings.
            _curFlashLength = UnityEngine.Random.Range( _minFlashLengthSeconds, _maxFlashLengthSeconds );
            
            // Color and intensity are read once per flash, so later changes to the light apply
            // from the next flash.
            _curflashColor = fx.PointLight.color * fx.PointLight.intensity;
            
            Vector3 position = fx.PointLight.transform.position;
            
            
            Shader.EnableKeyword( "USE_POINT_LIGHT" );
            // The light's range travels in the w component alongside the position.
            Shader.SetGlobalVector( "_CloudPointLightPosition", new Vector4( position.x, position.y, position.z, fx.PointLight.range ) );
            Shader.SetGlobalColor( "_CloudPointLightColor" , Color.black );
        }
        
        private void DisableAllFX()
        {
            // Shader keywords set this way are global, so this affects every shader using
            // USE_POINT_LIGHT, not only the collected materials.
            Shader.DisableKeyword( "USE_POINT_LIGHT" );
            _lightningState = LightningState.WaitingForBurst;
            
            if ( _materialsToLight != null )
            {
                for ( int i = 0; i < _materialsToLight.Count; ++i )
                {
                    _materialsToLight[ i ].SetFloat( "_Rimlight", 0.0f );
                    _materialsToLight[ i ].SetFloat( "_RimPower", _rimLightPower );
                }
            }
        }
        
        
        
        /// <summary>
        /// Serializable so the list can be filled in the inspector, one point light per possible
        /// flash origin.
        /// </summary>
        [Serializable]
        private struct LightningFX
        {
            public Light PointLight;
        }
        private enum LightningState
        {
            WaitingForBurst,
            Bursting
        }
    }
}
