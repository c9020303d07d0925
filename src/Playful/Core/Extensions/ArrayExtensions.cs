using System;

namespace Playful.Core.Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// A new array holding the first array's items followed by the second's.
        /// </summary>
        public static T[] Concat<T>(this T[] first, T[] second)
        {
            var result = new T[first.Length + second.Length];
            Array.Copy(first, result, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }
    }
}
