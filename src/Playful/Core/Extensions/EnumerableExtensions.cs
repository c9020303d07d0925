using System.Collections.Generic;

namespace Playful.Core.Extensions
{
    /// <summary>
    /// Collection helpers written out by hand, so ahead-of-time compiled builds need no generic LINQ code.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static List<T> ToListForAOTCompile<T>(this IEnumerable<T> source)
        {
            var list = new List<T>();
            foreach (T item in source)
                list.Add(item);
            return list;
        }
    }
}
