/*
 * Supplies an ordered series of transforms by index, such as a chain of jump targets. Without a
 * TargetProvider, the series is the serialized list. With a provider, the count is a fixed number,
 * each index asks the provider for a target, and an optional fixed transform replaces the last
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using Playful.SuperLucky.Gameplay.BossBattle;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Sequences {
    /// <summary>
    /// NodeSequence is a helper component for interating through specific transforms in a chronological sequence,
    /// such as a chain of targets or platforms.
    /// </summary>
    
    public class NodeSequence : MonoBehaviour {
        /// <summary>
        /// When a provider is set, the list's length is ignored and the configured count is
        /// returned.
        /// </summary>
        public int TransformCount {
            get { 
                if (_targetProvider != null) {
                    return _jumpCountWithTargetProvider;
                }
                return _transforms.Count;
            }
        }

        public TargetProvider TargetProviderProperty => _targetProvider;

        /// <summary>
        /// Example with a provider, count 4 and _finalReturnTarget set: indices 0 to 2 ask the
        /// provider, and index 3 returns _finalReturnTarget. Without a provider, the index must be
        /// within 0 to Count-1 of the list.
        /// </summary>
        public Transform GetTransform(int sequence) {
            if (_targetProvider != null) {
                if (sequence == _jumpCountWithTargetProvider -1 && _finalReturnTarget != null) {
                    return _finalReturnTarget;
                } 
                
                return _targetProvider.GetTargetTransform();
            }
            else {
                return _transforms[sequence];
            }
        }

        [SerializeField] TargetProvider _targetProvider;
        [SerializeField] int _jumpCountWithTargetProvider;
        [SerializeField] Transform _finalReturnTarget;

        [SerializeField] List<Transform> _transforms = new List<Transform>();

        /// <summary>
        /// Draws only the list, skipping null entries. A line is drawn only between adjacent
        /// entries that are both present.
        /// </summary>
        void OnDrawGizmosSelected() {
            for (int i = 0; i < _transforms.Count; i++) {
                Transform tform = _transforms[i];
                if (tform == null) {
                    continue;
                }

                Gizmos.DrawSphere(tform.position, 0.25f);

                if (i > 0) {
                    Transform prevTform = _transforms[i-1];
                    if (prevTform != null) {
                        Gizmos.DrawLine(prevTform.position, tform.position);
                    }
                }
            }
        }
    }
}
