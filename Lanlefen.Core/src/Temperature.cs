/*
 * Wraps a Celsius value in a struct built only through FromCelsius; CompareTo orders by that value
 * with double ordering, in which NaN sorts below every number.
 */
using System;

namespace Lanlefen
{
    /// <summary>
    /// Temperature, stored in degrees Celsius.
    /// </summary>
    public struct Temperature : IComparable<Temperature>
    {
        private readonly double celsius;

        private Temperature(double celsius)
        {
            this.celsius = celsius;
        }

        public static Temperature FromCelsius(double celsius)
        {
            return new Temperature(celsius);
        }

        public int CompareTo(Temperature other)
        {
            return celsius.CompareTo(other.celsius);
        }
    }
}
