// Stand-in for InControl.BindingListenOptions: which inputs a listening action may take as a new binding, and whom it tells.
using System;

namespace InControl
{
    public class BindingListenOptions
    {
        public bool IncludeControllers = true;
        public bool IncludeKeys = true;
        public bool IncludeMouseButtons;
        public bool IncludeModifiersAsFirstClassKeys;

        // False leaves the binding out and listening goes on.
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
    }
}
