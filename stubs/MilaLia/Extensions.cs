/*
 * Stand-in for the maker's shared library: the collection and statistics extension methods that
 * the library calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLia.Core.Extensions.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>The distinct keys that the selector gives, in first-seen order.</summary>
        public static IEnumerable<TKey> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
        {
            return source.Select(selector).Distinct();
        }
    }
}

namespace MilaLia.Core.Extensions.Statistical
{
    public static class StatisticalExtensions
    {
        /// <summary>The arithmetic mean, 0 for an empty sequence.</summary>
        public static double Mean(this IEnumerable<double> values)
        {
            var list = values.ToList();
            return list.Count == 0 ? 0 : list.Sum() / list.Count;
        }
    }
}
