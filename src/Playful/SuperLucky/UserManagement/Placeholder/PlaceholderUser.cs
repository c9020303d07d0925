/*
 * IUser whose id and state are fixed at construction; afterwards only the state can change,
 * through SetState.
 */
namespace Playful.SuperLucky.UserManagement.Placeholder
{
    public class PlaceholderUser : IUser
    {
        private string _name;
        private string _id;
        private UserState _state;

        public PlaceholderUser(string name, string id, UserState state)
        {
            _name = id;
            _id = id;
            _state = state;
        }

        public string GetDisplayName()
        {
            return _name;
        }

        public string GetId()
        {
            return _id;
        }

        /// <summary>
        /// Only stores the value; nothing is notified.
        /// </summary>
        public void SetState(UserState state)
        {
            _state = state;
        }

        public UserState GetState()
        {
            return _state;
        }
    }
}
