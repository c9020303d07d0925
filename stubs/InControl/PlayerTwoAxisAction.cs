// Stand-in for InControl.PlayerTwoAxisAction: two axes (X, Y) made of four actions, such as a stick or four keys.
using UnityEngine;

namespace InControl
{
    public class PlayerTwoAxisAction : IInputControl
    {
        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY, string locTerm)
        {
            negativeXAction = negativeX;
            positiveXAction = positiveX;
            negativeYAction = negativeY;
            positiveYAction = positiveY;
            LocTerm = locTerm;
        }

        public PlayerAction negativeXAction { get; private set; }
        public PlayerAction positiveXAction { get; private set; }
        public PlayerAction negativeYAction { get; private set; }
        public PlayerAction positiveYAction { get; private set; }

        public string LocTerm { get; private set; }

        public float X { get { return positiveXAction.Value - negativeXAction.Value; } }

        /// <summary>
        /// Y is always up minus down in this stub; InControl's PlayerTwoAxisAction can also invert
        /// the Y axis.
        /// </summary>
        public float Y { get { return positiveYAction.Value - negativeYAction.Value; } }

        public Vector2 Value { get { return new Vector2(X, Y); } }

        public bool IsPressed { get { return X != 0f || Y != 0f; } }

        public bool WasPressed { get { return negativeXAction.WasPressed || positiveXAction.WasPressed || negativeYAction.WasPressed || positiveYAction.WasPressed; } }

        public bool WasReleased { get { return !IsPressed && (negativeXAction.WasReleased || positiveXAction.WasReleased || negativeYAction.WasReleased || positiveYAction.WasReleased); } }

        // The kind of input that last moved one of the four actions.
        public BindingSourceType LastInputType
        {
            get
            {
                InputManager.UpdateIfNeeded();
                return _lastInputType;
            }
        }

        internal BindingSourceType _lastInputType;
    }
}
