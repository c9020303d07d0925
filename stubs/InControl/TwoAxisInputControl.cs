// Stand-in for InControl.TwoAxisInputControl: a stick read as X (right minus left) and Y (up minus down).
using UnityEngine;

namespace InControl
{
    public class TwoAxisInputControl
    {
        readonly InputControl _left, _right, _down, _up;

        internal TwoAxisInputControl(InputControl left, InputControl right, InputControl down, InputControl up)
        {
            _left = left;
            _right = right;
            _down = down;
            _up = up;
        }

        public float X { get { return _right.Value - _left.Value; } }

        public float Y { get { return _up.Value - _down.Value; } }

        public Vector2 Value { get { return new Vector2(X, Y); } }
    }
}
