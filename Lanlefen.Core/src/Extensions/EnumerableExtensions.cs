/*
 * Provides a MaxElement extension that scans a sequence once and returns the element with the
 * largest selected value, also giving that value through an out parameter.
 */
using System;
using System.Collections.Generic;

namespace Lanlefen.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Maximal element in a list. Since very tedious to write, here it is in the utils as an extension method.
        /// </summary>
        public static TElement MaxElement<TElement, TValue>(this IEnumerable<TElement> source, Func<TElement, TValue> valueSelector, out TValue maxValue, Comparer<TValue> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (valueSelector == null)
                throw new ArgumentNullException("valueSelector");

            // A null comparer falls back to the default comparer for TValue.
            if (comparer == null)
                comparer = Comparer<TValue>.Default;

            TElement maxElement = default(TElement);
            maxValue = default(TValue);
            bool found = false;
            foreach (TElement element in source)
            {
                TValue value = valueSelector.Invoke(element);
                // The found flag makes the first element win regardless of default(TValue). Only a
                // strictly greater value replaces it, so ties keep the earliest element: values 3,
                // 5, 5 return the first 5.
                if (!found || comparer.Compare(value, maxValue) > 0)
                {
                    maxElement = element;
                    maxValue = value;
                    found = true;
                }
            }
            // An empty source returns default(TElement) and leaves maxValue at default(TValue),
            // with no exception.
            return maxElement;
        }
    }
}
