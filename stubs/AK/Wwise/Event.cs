// Stand-in for AK.Wwise.Event: a Wwise event picked in the inspector, posted by name.
using System;
using UnityEngine;

namespace AK.Wwise
{
    [Serializable]
    public class Event
    {
        public string Name = string.Empty;

        public uint Id { get { return AkSoundEngine.GetIDFromString(Name); } }

        public bool IsValid() { return !string.IsNullOrEmpty(Name); }

        public uint Post(GameObject gameObject) { return IsValid() ? AkSoundEngine.PostEvent(Name, gameObject) : AkSoundEngine.AK_INVALID_PLAYING_ID; }

        /// <summary>
        /// Always fades linearly; Wwise's Stop also takes the curve as an argument.
        /// </summary>
        public void Stop(GameObject gameObject, int transitionDuration = 0) { AkSoundEngine.ExecuteActionOnEvent(Id, AkActionOnEventType.AkActionOnEventType_Stop, gameObject, transitionDuration, AkCurveInterpolation.AkCurveInterpolation_Linear); }
    }
}
