// Stand-in for AK.Wwise.State: a state group and state picked in the inspector.
using System;

namespace AK.Wwise
{
    [Serializable]
    public class State
    {
        public string GroupName = string.Empty;
        public string Name = string.Empty;

        public void SetValue() { AkSoundEngine.SetState(GroupName, Name); }
    }
}
