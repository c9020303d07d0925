/*
 * Records one progress event for an instruction: its type, progress, instruction id and the Unity
 * time when Init was called. Properties can only be set through Init or the copy constructor, so
 * Init can reset an existing object while the copy constructor takes a separate snapshot.
 */
namespace Playful.Unity.DesignerTools
{
    public class TransforminatorInstructionEvent
    {
        public TransforminatorInstructionEvent()
        {
        }

        /// <summary>
        /// Copies the Instruction reference, not the instruction itself; other must not be null.
        /// </summary>
        public TransforminatorInstructionEvent(TransforminatorInstructionEvent other)
        {
            Instruction = other.Instruction;
            Type = other.Type;
            Progress = other.Progress;
            InstructionId = other.InstructionId;
            Timestamp = other.Timestamp;
        }

        public TransforminatorInstruction Instruction { get; private set; }

        public EventType Type { get; private set; }

        public float Progress { get; private set; }

        public int InstructionId { get; private set; }

        public float Timestamp { get; private set; }

        public void Init(TransforminatorInstruction instruction, EventType type, float progress, int instructionId)
        {
            Instruction = instruction;
            Type = type;
            Progress = progress;
            InstructionId = instructionId;
            Timestamp = UnityEngine.Time.time;
        }

        /// <summary>
        /// Progress prints with two decimals, for example "Update&lt;3&gt;[0.50/1.0](...)".
        /// Instruction must be set, as it is after Init, or the call throws.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}<{3}>[{1:0.00}/1.0]({2})", Type, Progress, Instruction.ToString(), InstructionId);
        }

        public enum EventType
        {
            Start = 0,
            Update = 1,
            Stopped = 2,
            Count = 3,
        }
    }
}
