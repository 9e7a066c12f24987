/*
 * Splits any sequence lazily into consecutive batches of a fixed size, with a shorter final batch
 * holding what is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Console.Common
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<IEnumerable<T>> InSetsOf<T>(this IEnumerable<T> source, int size)
        {
            var list = new List<T>();

            foreach (var item in source)
            {
                list.Add(item);

                // With a size of zero or less this test never matches, so every item arrives in
                // one final batch; with 5 items and size 2 the batches are [a,b], [c,d], [e].
                if (list.Count == size)
                {
                    yield return list;
                    // A fresh list after each yield keeps an already returned batch from growing.
                    list = new List<T>();
                }
            }

            if (list.Any())
            {
                yield return list;
            }
        }
    }
}
