/*
 * Maps a death type to its matching damage type, returning false with Default for any death type
 * not listed. Damage and Self also map to Default but return true, which is how callers tell them
 * apart from unmapped types.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public static class DeathTypeHelper
    {
        public static bool ConvertToDamageType(this DeathType deathType, out DamageType damageType)
        {
            switch(deathType)
            {
                case DeathType.Damage:
                case DeathType.Self:
                    damageType = DamageType.Default;
                    return true;
                case DeathType.Fall:
                    damageType = DamageType.BottomlessPit;
                    return true;
                case DeathType.Squished:
                    damageType = DamageType.Squished;
                    return true;
                case DeathType.Kicked:
                    damageType = DamageType.Kicked;
                    return true;
                case DeathType.Swiped:
                    damageType = DamageType.TailSwiped;
                    return true;
            }

            // The out value must be assigned on every path; here Default comes paired with false.
            damageType = DamageType.Default;
            return false;
        }
    }
}
