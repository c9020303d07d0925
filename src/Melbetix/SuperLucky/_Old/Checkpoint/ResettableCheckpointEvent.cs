namespace Playful.SuperLucky._Old.Checkpoint
{
    /// <summary>
    /// Sent to a Resettable when a checkpoint has recorded its state.
    /// </summary>
    public class ResettableCheckpointEvent
    {
        public ResettableCheckpointEvent(Resettable resettable)
        {
            Resettable = resettable;
        }

        public Resettable Resettable { get; private set; }
    }
}
