/*
 * Adds a LINQ-style extension that yields each element whose selected key has not appeared before,
 * keeping first occurrences in source order.
 */
using System;
using System.Collections.Generic;

namespace mdaTool.actionbar
{
    public static class EnumerableExtender
    {       
        public static IEnumerable<TSource> DistinctByLambda<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // As an iterator method, this check runs only when enumeration begins, not at the
            // call.
            if (source == null || keySelector == null)
                throw new Exception("source or keySelector is null");

            var hashset = new HashSet<TKey>();

            foreach (var item in source)
            {
                // Add returns false for a key already seen, so later duplicates are skipped.
                if(hashset.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }

}
