/*
 * Stores an ordered list of keyframes as an asset, each holding a laser mask, a meta mask, a rail
 * position and a rail rotation. The sequence also carries a maximum laser count and whether meta
 * masks are used. Everything is read through accessors; nothing here plays the sequence back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    [CreateAssetMenu(fileName = "LaserSequence", menuName = "Laser Sequence")]
    public class LaserSequence : ScriptableObject
    {
        [Serializable]
        public class Keyframe
        {
            [SerializeField]
            private int _laserMask;

            [SerializeField]
            private int _metaMask;

            [SerializeField]
            private Vector3 _railPosition = Vector3.zero;

            [SerializeField]
            private Vector3 _railRotation = Vector3.zero;

            public Keyframe()
            { }


            /// <summary>
            /// Copies all four fields; Vector3 is a value type, so the copy does not share state
            /// with other.
            /// </summary>
            public Keyframe(Keyframe other)
            {
                _railPosition = other._railPosition;
                _railRotation = other._railRotation;
                _laserMask = other._laserMask;
                _metaMask = other._metaMask;
            }

            public Vector3 RailPosition => _railPosition;
            public Vector3 RailRotation => _railRotation;
            public int LaserMask => _laserMask;
            public int MetaMask => _metaMask;
        }

        [SerializeField]
        private bool _hasMetaMask;

        [SerializeField]
        private List<Keyframe> _keyFrames = new();

        /// <summary>
        /// Defaults to 1.
        /// </summary>
        [SerializeField]
        private int _maxLasers = 1;

        public int MaxLasers => _maxLasers;
        public bool HasMetaMask => _hasMetaMask;
        public int KeyFrameCount => _keyFrames.Count;
        /// <summary>
        /// The list indexer throws for an index outside 0 to KeyFrameCount - 1.
        /// </summary>
        public Keyframe GetFrame(int index) => _keyFrames[index];
    }
}
