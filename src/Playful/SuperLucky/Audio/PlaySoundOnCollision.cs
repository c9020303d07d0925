/*
 * Plays an impact sound when a collision is fast enough and the other object is not on the ignored
 * layer. Start resolves the layer name and builds a lookup from surface material type to effect
 * name. On each qualifying collision, the other object's SurfaceModifier can pick a
 * surface-specific event; otherwise the default impact event plays. The impact speed is optionally
 * passed as an RTPC on this object.
 */
using System.Collections.Generic;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Audio
{
	public class PlaySoundOnCollision : MonoBehaviour
	{
        [System.Serializable]
        public class MaterialTypeToEffectPair
        {
            public SurfaceMaterialType MaterialType;
            public string Effect;
        }

		public string ImpactEventName;
		public string ImpactRTPCName;
		private Dictionary<SurfaceMaterialType, string> _surfaceSounds = new Dictionary<SurfaceMaterialType, string>();
		private int _ignoreLayer;
		[Range(0,100)]
		public float magnitudeThreshold = 1.0f;
		public string IgnoreLayerName = "Player";
        public List<MaterialTypeToEffectPair> SoundEffectPairs = new List<MaterialTypeToEffectPair>();

        void RebuildEffectDictionary()
        {
            _surfaceSounds.Clear();
            for (int i = 0; i < SoundEffectPairs.Count; ++i)
            {
                var map = SoundEffectPairs[i];
                string val;
                // Only the first pair for a material type is kept; later duplicates are ignored.
                if (!_surfaceSounds.TryGetValue(map.MaterialType, out val))
                {
                    _surfaceSounds[map.MaterialType] = map.Effect;
                }
            }
        }

		void Start()
		{
			// An unknown layer name yields -1, which no object's layer matches, so nothing is
			// ignored.
			_ignoreLayer = LayerMask.NameToLayer( IgnoreLayerName );

            RebuildEffectDictionary();
		}

		private void OnCollisionEnter(Collision collision)
		{
			if (collision.relativeVelocity.magnitude > magnitudeThreshold && collision.gameObject.layer != _ignoreLayer)
			{
				string effectName = ImpactEventName;
				var surfaceMaterialType = SurfaceMaterialType.Default;
				SurfaceModifier surfaceModifier = collision.gameObject.GetComponent<SurfaceModifier>();

				if (surfaceModifier)
				{
					surfaceMaterialType = surfaceModifier.MaterialType;
				}
				
				string surfaceEffect;
				// Default surfaces, unmapped types and empty effect names all keep
				// ImpactEventName.
				if( surfaceMaterialType != SurfaceMaterialType.Default && _surfaceSounds.TryGetValue(surfaceMaterialType, out surfaceEffect) && !string.IsNullOrEmpty(surfaceEffect) )
				{
					effectName = surfaceEffect;
				}
				
				PlayfulAudio.PostEventAttached(effectName, gameObject.transform);
				
				if(!string.IsNullOrEmpty(ImpactRTPCName) )
				{
					PlayfulAudio.SetRTPC(ImpactRTPCName, collision.relativeVelocity.magnitude, gameObject);
				}
			}
		}
	}
}
