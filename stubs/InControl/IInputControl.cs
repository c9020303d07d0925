// Stand-in for InControl.IInputControl: an input that can be read as pressed and named for display.
namespace InControl
{
    public interface IInputControl
    {
        string LocTerm { get; }
        bool IsPressed { get; }
        bool WasPressed { get; }
        bool WasReleased { get; }
    }
}
