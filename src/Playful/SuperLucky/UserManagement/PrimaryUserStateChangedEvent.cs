/*
 * Message sent on the application event node, carrying the affected user.
 */
namespace Playful.SuperLucky.UserManagement
{
    public class PrimaryUserStateChangedEvent
    {
        public PrimaryUserStateChangedEvent(IUser user)
        {
            User = user;
        }

        public IUser User { get; private set; }
    }
}
