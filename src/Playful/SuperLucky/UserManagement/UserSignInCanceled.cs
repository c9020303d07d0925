namespace Playful.SuperLucky.UserManagement
{
    /// <summary>
    /// Raised when the player backs out of a platform sign-in prompt.
    /// </summary>
    public class UserSignInCanceled
    {
    }
}
