/*
 * Describes a closed interval of comparable values in which both ends count as inside. Coerce
 * clamps a value into it, and Increment stays null unless the three-argument constructor sets it.
 */
using System;

namespace Lanlefen
{
    /// <summary>
    /// A closed range Min..Max, optionally stepped by Increment.
    /// </summary>
    public class Range<T> : IRange<T> where T : struct, IComparable<T>
    {
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public Range(T min, T max, T increment) : this(min, max)
        {
            Increment = increment;
        }

        public T Min { get; private set; }

        public T Max { get; private set; }

        public T? Increment { get; private set; }

        public bool IsWithinRange(T value)
        {
            return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
        }

        /// <exception cref="ArgumentOutOfRangeException">The value lies outside Min..Max.</exception>
        public void EnsureIsWithinRange(T value)
        {
            if (!IsWithinRange(value))
                throw new ArgumentOutOfRangeException(nameof(value), value, "The value must lie within " + this);
        }

        public T Coerce(T value)
        {
            // Clamps: for 0..10, -1 gives 0, 12 gives 10 and 5 stays 5.
            if (value.CompareTo(Min) < 0) return Min;
            if (value.CompareTo(Max) > 0) return Max;
            return value;
        }

        public override string ToString()
        {
            // Uses T's own ToString, so numbers are written in the current culture.
            return Min + " .. " + Max;
        }
    }
}
