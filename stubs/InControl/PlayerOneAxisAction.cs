// Stand-in for InControl.PlayerOneAxisAction: one axis made of a negative and a positive action.
namespace InControl
{
    public class PlayerOneAxisAction : IInputControl
    {
        internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction, string locTerm)
        {
            this.negativeAction = negativeAction;
            this.positiveAction = positiveAction;
            LocTerm = locTerm;
        }

        public PlayerAction negativeAction { get; private set; }

        public PlayerAction positiveAction { get; private set; }

        public string LocTerm { get; private set; }

        public float Value { get { return positiveAction.Value - negativeAction.Value; } }

        public bool IsPressed { get { return negativeAction.IsPressed || positiveAction.IsPressed; } }

        public bool WasPressed { get { return negativeAction.WasPressed || positiveAction.WasPressed; } }

        public bool WasReleased { get { return !IsPressed && (negativeAction.WasReleased || positiveAction.WasReleased); } }
    }
}
