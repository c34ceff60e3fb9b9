/*
 * Holds small LINQ and string helpers; Duplicates groups items by a key and returns every item of
 * each group that IsMultiple finds to hold at least two elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Diagnostics.Contracts;
using System.Globalization;

namespace VALTABEX.Repository.Nodes
{
    public static class OtherExtensions
    {

        public static IEnumerable<TSource> Duplicates<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            var grouped = source.GroupBy(selector);
            // Keys a, b, a give a group for a with two items, both returned, and a group for b
            // with one item, which is dropped.
            var duplicates = grouped.Where(i => i.IsMultiple());
            return duplicates.SelectMany(i => i);
        }

        public static bool IsMultiple<T>(this IEnumerable<T> source)
        {
            var enmr = source.GetEnumerator();
            // Stops after at most two MoveNext calls, so a long group is never fully enumerated
            // just to learn it has more than one item.
            return enmr.MoveNext() && enmr.MoveNext();
        }

        public static IEnumerable<T> ToIEnumarable<T>(this T item)
        {
            yield return item;
        }

        public static string FormatInvariant(this string text, params object[] parameters)
        {
            return string.Format(CultureInfo.InvariantCulture, text, parameters);
        }
    }
}
