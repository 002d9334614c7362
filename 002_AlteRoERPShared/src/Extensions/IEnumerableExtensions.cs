/*
 * Adds two ForEach extensions that run an action on each element in enumeration order, one also
 * passing the element's zero-based position; both throw ArgumentNullException for a null source or
 * action before enumerating anything.
 */
using System;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Extensions
{
    public static class IEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            foreach (T element in source)
                action(element);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Position starts at 0 and rises after each call: for a, b, c the action gets (a,0),
            // (b,1), (c,2).
            int index = 0;
            foreach (T element in source)
                action(element, index++);
        }


    }
}
