/*
 * Indexes for four controller players, plus the pressed and released button states.
 */
namespace XInputDotNetPure
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public enum ButtonState
    {
        Pressed,
        Released
    }
}
