/*
 * Serializable settings for one transform instruction, edited in the Unity inspector and read
 * through get-only properties. They hold the type, time, a distance vector or destination
 * transform, an axis mask, a velocity acceleration time and a direction hint. GetDirectionHint
 * turns Auto into Forward or Backward, using the destination or the sign of the largest distance
 * component.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.Unity.DesignerTools
{
    [Serializable]
    public class TransforminatorInstruction
    {
        [SerializeField]
        private float _time;

        [SerializeField]
        private Vector3 _distance;

        [SerializeField]
        private InstructionType _instructionType;

        /// <summary>
        /// Values saved earlier under the field name _target still load into this field.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_target")]
        private Transform _destinationTransform;

        [SerializeField]
        private string _name;

        /// <summary>
        /// Defaults to all three axes, value 7.
        /// </summary>
        [SerializeField]
        private Axis _targetMask = Axis.X | Axis.Y | Axis.Z;

        [SerializeField]
        private float _velocityAccelerationTime = 1f;

        [SerializeField]
        private DirectionHint _directionHint = DirectionHint.Auto;

        public float Time
        {
            get { return _time; }
        }

        public Vector3 Distance
        {
            get { return _distance; }
        }

        public InstructionType Type
        {
            get { return _instructionType; }
        }

        public Axis TargetMask
        {
            get { return _targetMask; }
        }

        public Transform DestinationTransform
        {
            get { return _destinationTransform; }
        }

        public float VelocityAccelerationTime
        {
            get { return _velocityAccelerationTime; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The caption for the _distance value depends on the type; Move, Rotate and Reset all get
        /// "Distance".
        /// </summary>
        private string DistanceLabel
        {
            get
            {
                switch (_instructionType)
                {
                    case InstructionType.Velocity:
                        return "Velocity";
                    case InstructionType.AngularVelocity:
                        return "Angular Velocity";
                    default:
                        return "Distance";
                }
            }
        }

        /// <summary>
        /// Any destination means Forward. Otherwise the component with the largest magnitude wins:
        /// (2, -5, 1) gives max 2 and min -5, and |2| &gt; |-5| is false, so the negative min gives
        /// Backward. An all-zero distance gives Forward. None and Inherit are returned unchanged.
        /// </summary>
        public DirectionHint GetDirectionHint()
        {
            if (_directionHint == DirectionHint.Auto)
            {
                if (_destinationTransform != null)
                {
                    return DirectionHint.Forward;
                }
                float max = Mathf.Max(_distance.x, _distance.y, _distance.z);
                float min = Mathf.Min(_distance.x, _distance.y, _distance.z);
                if (Mathf.Abs(max) > Mathf.Abs(min))
                {
                    return max > 0f ? DirectionHint.Forward : DirectionHint.Backward;
                }
                return min < 0f ? DirectionHint.Backward : DirectionHint.Forward;
            }
            return _directionHint;
        }

        /// <summary>
        /// With a destination, the transform and axis mask are shown in place of the distance
        /// vector; the name is printed first in brackets.
        /// </summary>
        public override string ToString()
        {
            if (_destinationTransform != null)
            {
                return string.Format("[{4}]{0}(T:{1},D:{2},M:{3})", _instructionType, _time, _destinationTransform, _targetMask, _name);
            }
            return string.Format("[{3}]{0}(T:{1},D:{2})", _instructionType, _time, _distance, _name);
        }

        /// <summary>
        /// Flags, so axes combine bitwise, with X|Y|Z equal to 7.
        /// </summary>
        [Flags]
        public enum Axis
        {
            None = 0,
            X = 1,
            Y = 2,
            Z = 4,
        }

        public enum DirectionHint
        {
            None = 0,
            Forward = 1,
            Backward = 2,
            Auto = 3,
            Inherit = 4,
        }

        public enum InstructionType
        {
            Move = 0,
            Rotate = 1,
            Velocity = 2,
            AngularVelocity = 3,
            Reset = 4,
        }
    }
}
