using System;

namespace Playful.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The enum value with this name, ignoring case; the enum's default when no value has it.
        /// </summary>
        public static T ToEnum<T>(this string value) where T : struct
        {
            T result;
            return Enum.TryParse(value, true, out result) ? result : default(T);
        }
    }
}
