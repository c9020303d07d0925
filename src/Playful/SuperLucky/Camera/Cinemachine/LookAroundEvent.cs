/*
 * Look-around on/off event. The rotation constructor always sets Active along with a home
 * rotation, while the bool constructor defaults to inactive and leaves HomeRotation unset.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Camera.Cinemachine {
    public class LookAroundEvent : CoreEvent
    {
        public Quaternion HomeRotation;
        public bool Active;

        public LookAroundEvent(Quaternion homeRotation) {
            HomeRotation = homeRotation;
            Active = true;
        }

        public LookAroundEvent(bool active = false) {
            Active = active;
        }
    }
}
