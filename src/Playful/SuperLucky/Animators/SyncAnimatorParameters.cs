/*
 * Copies named float parameters from one Animator to a follower Animator every frame, with
 * damping. Start hashes each name and keeps only those the source animator defines. It enables
 * updating only when both animators are set and at least one name survived. Update then eases each
 * follower value toward the source value with a 0.2 second damp time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Playful.SuperLucky.Animators
{
	public class SyncAnimatorParameters : MonoBehaviour
	{
		[SerializeField, Header("Floats to Sync")] 
		private string[] _paramsToSync;

		private int[] _paramHashes;

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Animator _animatorFollower;

        const float _dampTime = 0.2f;
        private bool _shouldUpdate = false;

		private void Start()
		{
			List<int> tmpHashes = new List<int>();

			foreach (string param in _paramsToSync) {
				int hash = Animator.StringToHash(param);

				if (_animator != null && _animator.parameters.Any(item => item.nameHash == hash)) {
					tmpHashes.Add(hash);
				}
			}

			if (_animator != null &&
				_animatorFollower != null &&
				 tmpHashes.Count > 0) {
				
				_paramHashes = tmpHashes.ToArray();
				_shouldUpdate = true;
			}
		}

		private void Update() {
			if( _shouldUpdate ) {
				for( int i=0; i<_paramHashes.Length; ++i ) {
					_animatorFollower.SetFloat( _paramHashes[i], _animator.GetFloat( _paramHashes[i] ) , _dampTime, Time.deltaTime );
				}
			}
		}
	}
} 
