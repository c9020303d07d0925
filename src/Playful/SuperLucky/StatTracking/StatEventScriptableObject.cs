/*
 * Base asset for stat event templates; subclasses override GetCopyOfStatEvent, which returns null
 * here.
 */
using UnityEngine;

namespace Playful.SuperLucky.StatTracking
{
    public class StatEventScriptableObject : ScriptableObject
    {
        public virtual IStatEvent GetCopyOfStatEvent()
        {
            return null;
        }
    }
}
