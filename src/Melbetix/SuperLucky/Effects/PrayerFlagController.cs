/*
 * Places a prayer-flag rope between two marker objects and works out points along it that follow
 * its sag and the wind. In edit mode, LateUpdate centres, rotates and scales the flag object
 * between the markers. In play mode, Start stores the marker positions and destroys the markers,
 * and Update sends Traversal and LuckyStand to the renderer through a property block. FindPos
 * returns a point on the rope. It combines the sag from the material, wind from the WindZoneShader
 * instance and its WindZone, and a dip around Traversal. PrayerFlagWalk sets the controller's
 * values every frame and moves its own transform to FindPos(Traversal).
 */
using System;

using Playful.SuperLucky.Global;
using Playful.Unity.Debug;
using Playful.Unity.Utility;

using UnityEngine;
using UnityEngine.Rendering;

namespace Playful.SuperLucky.Effects
{
    [ExecuteInEditMode]
    public class PrayerFlagController : MonoBehaviour
    {
        /// <summary>
        /// Traversal is the point along the rope (0 start, 1 end) where the dip in FindPos is
        /// deepest, and LuckyStand is how far that point drops; a negative value raises it.
        /// </summary>
        [Range(0, 1)]
        public float Traversal = 0.5f;
        [Range(-5, 5)]
        public float LuckyStand;
        [SerializeField] private float _length = 8f;
        [SerializeField] private GameObject flagStart;
        private Vector3 _flagStartPos;
        [SerializeField] private GameObject flagEnd;
        private Vector3 _flagEndPos;
        private WindZone _windZone;
        private WindZoneShader _windZoneShader;
        private Material _flagMaterial;
        private MeshRenderer _flagRenderer;
        private MaterialPropertyBlock _mpb;
        [SerializeField] bool _doTraversal;
        [SerializeField] bool _showDebug;
        private float _ropeSag;

        private void Start() {
            _flagRenderer = gameObject.GetComponent<MeshRenderer>();
            // The sag is read once from the shared material's _BendDown, so later changes to that
            // value are not picked up.
            _flagMaterial = _flagRenderer.sharedMaterial;
            _ropeSag = _flagMaterial.GetFloat("_BendDown");

            // In play mode the marker positions are cached before the markers are destroyed; these
            // cached values are all FindPos has afterwards. In edit mode the markers are kept
            // because LateUpdate follows them.
            if( Application.isPlaying ) {
                _mpb = new MaterialPropertyBlock();
                _flagStartPos = flagStart.transform.position;
                _flagEndPos = flagEnd.transform.position;
                Destroy( flagStart );
                Destroy( flagEnd );
            } else {
                gameObject.isStatic = false;
                _flagRenderer.lightProbeUsage = LightProbeUsage.BlendProbes;
                _flagRenderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
            }

            FindInstance();
        }

        /// <summary>
        /// Can leave both references null; FindPos calls this again until a WindZoneShader exists.
        /// </summary>
        private void FindInstance() {
            _windZoneShader = WindZoneShader.Instance;
            if( _windZoneShader != null ) {
                _windZone = _windZoneShader.gameObject.GetComponent<WindZone>();
            }
        }

        public void SetVariables( float _traversal, float _luckyStand ) { 
            Traversal = _traversal;
            LuckyStand = _luckyStand;
        }

        /// <summary>
        /// Maps input from start..end to 0..1 and clamps it: LinearStep(0, 0.5, 0.25) = 0.5.
        /// </summary>
        private float LinearStep( float start, float end, float input ) {
            return Mathf.Clamp01( (input-start)*(1f/(end-start)) );
        }

        public Vector3 FindPos( float travel ) {

            // Without a wind zone the result is Vector3.zero, not a point on the rope.
            if( _windZone == null ) {
                FindInstance();
                if( _windZone == null ) {
                    return Vector3.zero;
                }
            }

            // The exact ends return the anchor positions with no sag or wind.
            if( travel == 0 ) {
                return _flagStartPos;
            } else if( travel == 1 ) {
                return _flagEndPos;
            }

            Vector3 pos = Vector3.Lerp( _flagStartPos, _flagEndPos, travel );
            Vector3 dir = _windZone.transform.forward;           
            float windStrength = _windZone.windMain;
            float time = _windZoneShader.WindTime;
            Vector3 menObjPos = transform.position;

            // A tent shape that rises from 0 at travel 0 to 1 at travel == Traversal, then falls
            // back to 0 at travel 1. It is scaled by a cosine that is 1 when Traversal is 0.5 and
            // 0 at either end. With Traversal 0.5 and travel 0.25: 0.5 × 1 × 1 = 0.5.
            float luckyIdle = LinearStep( 0f, Traversal, travel );
            luckyIdle *= 1f-LinearStep( Traversal, 1f, travel );
            luckyIdle *= Mathf.Cos( Mathf.Abs( Traversal*2f-1f )*Mathf.PI*0.5f );
            // 1 at mid-rope and 0 at both ends, so sag and wind fade out toward the anchors:
            // travel 0.25 gives cos(π/4) ≈ 0.707.
            float safeCurTravel = Mathf.Cos( Mathf.Abs( travel*2f-1f )*Mathf.PI*0.5f );

            float frequencyTime = time;
            // The three sines use the flag object's position, not the sampled point, so every
            // point on one rope moves in phase. Adding 1 shifts the product from -1..1 to 0..2, so
            // the push along the wind direction never points backward.
            float wind1 = Mathf.Sin( menObjPos.x * 7.346f + frequencyTime );
            wind1 *= Mathf.Sin( menObjPos.y * 4.346f + frequencyTime*0.7f );
            wind1 *= Mathf.Sin( menObjPos.z * 9.346f + frequencyTime*1.5f );
            wind1 += 1f;

            float wind2 = Mathf.Sin( menObjPos.x * 9.346f + frequencyTime*1.5f );
            wind2 *= Mathf.Sin( menObjPos.y * 7.346f + frequencyTime*1.0f );
            // wind2 stays in -1..1, so the vertical bob can go up or down.
            wind2 *= Mathf.Sin( menObjPos.z * 4.346f + frequencyTime*0.7f );

            pos.y -= _ropeSag * safeCurTravel;
            pos += dir * windStrength * wind1 * safeCurTravel * 0.5f;
            pos.y += windStrength * wind2 * safeCurTravel * 0.5f;
            pos.y -= luckyIdle*LuckyStand;

            return pos;
        }


        /// <summary>
        /// The play-mode check also guards _mpb, which is created only when Start runs in play
        /// mode.
        /// </summary>
        private void Update() {
            if( Application.isPlaying && _doTraversal ) {
                _mpb.SetFloat( "_Traversal", Traversal );
                _mpb.SetFloat( "_LuckyStand", LuckyStand );
                _flagRenderer.SetPropertyBlock( _mpb );
            }
        }

        /// <summary>
        /// Only in edit mode: the flag sits midway, faces from the end marker toward the start
        /// marker, and is scaled uniformly by distance over _length, e.g. markers 16 apart with
        /// _length 8 gives scale 2.
        /// </summary>
        void LateUpdate() {
            if( Application.isPlaying == false ) {
                if( flagStart == null || flagEnd == null ) {
                    return;
                }
                _flagStartPos = flagStart.transform.position;
                _flagEndPos = flagEnd.transform.position;
                transform.position = Vector3.Lerp( _flagStartPos, _flagEndPos, 0.5f );
                Vector3 fwdDir = Vector3.Normalize( _flagStartPos-_flagEndPos );
                transform.rotation = Quaternion.LookRotation( fwdDir, Vector3.up );
                float scale = Vector3.Distance( _flagStartPos, _flagEndPos )/_length;
                transform.localScale = new Vector3( scale, scale, scale );
            }
        }

        private void OnDrawGizmos() {
            if (_showDebug)
            {
                Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                // Resets the gizmo matrix so the spheres are drawn at the world positions FindPos
                // returns.
                Gizmos.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);

                // Nine sample points at travel 0.1 to 0.9, plus larger spheres at the two anchors.
                for (int i = 1; i < 10; ++i)
                    Gizmos.DrawSphere(FindPos(i * 0.1f), 0.5f);

                Gizmos.DrawSphere(_flagStartPos, 1.5f);
                Gizmos.DrawSphere(_flagEndPos, 1.5f);
            }
        }
    }

    /// <summary>
    /// Each frame copies its Traversal and LuckyStand into the controller, then moves itself to the
    /// rope point at its Traversal. The values are set first, so FindPos already uses them.
    /// prayerFlagController must be assigned.
    /// </summary>
    public class PrayerFlagWalk : MonoBehaviour
    {
        [Range(0, 3)]
        public float LuckyStand;
        [Range(0, 1)]
        public float Traversal = 0.5f;
        public PrayerFlagController prayerFlagController;

        private void Start() {

        }

        private void Update() {
            prayerFlagController.SetVariables( Traversal, LuckyStand );
            transform.position = prayerFlagController.FindPos( Traversal );
        }
    }

}
