/*
 * Declares a min/max range over comparable value types, with an optional increment, a membership
 * test, a checking method and coercion.
 */
using System;

namespace Lanlefen
{
    public interface IRange<T> where T : struct, IComparable<T>
    {
        T Min { get; }

        T Max { get; }

        T? Increment { get; }

        void EnsureIsWithinRange(T value);

        bool IsWithinRange(T value);

        T Coerce(T value);
    }
}
