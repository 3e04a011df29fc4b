/*
 * Represents a length as a double count of millimetres, with micrometre conversions, and with
 * arithmetic and comparison that work on that count. Text comes in two forms: ToString gives the
 * round-trip form that FromUnitString reads, while ToUnitString rounds to three decimals in a unit
 * chosen by size and can lose digits.
 */
using System;
using System.Globalization;

namespace Lanlefen
{
    /// <summary>
    /// Length, stored in mm. ToString writes "number mm" without loss in the invariant culture, and
    /// FromUnitString reads it back (also µm); ToUnitString picks µm or mm by size for
    /// display.
    /// </summary>
    public struct Length : IComparable<Length>, IEquatable<Length>
    {
        /// <summary>
        /// Zero is also what default(Length) holds.
        /// </summary>
        public static readonly Length Zero = new Length(0);

        private readonly double millimeter;

        private Length(double millimeter)
        {
            this.millimeter = millimeter;
        }

        public static Length FromMillimeter(double millimeter)
        {
            return new Length(millimeter);
        }

        public static Length FromMicrometer(double micrometer)
        {
            // E.g. 250 µm gives 0.25 mm.
            return new Length(micrometer / 1000);
        }

        public double ToMillimeter()
        {
            return millimeter;
        }

        public double ToMicrometer()
        {
            return millimeter * 1000;
        }

        /// <exception cref="FormatException">The text is no number followed by a known unit.</exception>
        public static Length FromUnitString(string text)
        {
            // Splits on any whitespace, so the number and the unit must be separated: "1.5 mm"
            // reads, but "1.5mm" throws. A null reads as empty and throws.
            var parts = (text ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            double value;
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new FormatException("Not a length: " + text);
            switch (parts[1])
            {
                // The unit match is exact and case-sensitive, so "MM" throws.
                case "µm": return FromMicrometer(value);
                case "mm": return FromMillimeter(value);
                default: throw new FormatException("Unknown length unit: " + text);
            }
        }

        public string ToUnitString()
        {
            // Below 1 mm in absolute value the text is in µm: 0.0125 mm gives "12.5 µm", 0.0001234
            // mm gives "0.123 µm", and 2.5 mm gives "2.5 mm".
            if (Math.Abs(millimeter) < 1)
                return ToMicrometer().ToString("0.###", CultureInfo.InvariantCulture) + " µm";
            return millimeter.ToString("0.###", CultureInfo.InvariantCulture) + " mm";
        }

        public override string ToString()
        {
            // "R" writes enough digits to read back the same double, e.g. 0.1 gives "0.1 mm".
            return millimeter.ToString("R", CultureInfo.InvariantCulture) + " mm";
        }

        public static Length operator +(Length l1, Length l2)
        {
            return new Length(l1.millimeter + l2.millimeter);
        }

        public static Length operator -(Length l1, Length l2)
        {
            return new Length(l1.millimeter - l2.millimeter);
        }

        public static Length operator *(Length l, double d)
        {
            return new Length(l.millimeter * d);
        }

        public static Length operator *(double d, Length l)
        {
            return new Length(l.millimeter * d);
        }

        public static Length operator /(Length l, double d)
        {
            return new Length(l.millimeter / d);
        }

        public static bool operator <(Length l1, Length l2)
        {
            return l1.CompareTo(l2) < 0;
        }

        public static bool operator >(Length l1, Length l2)
        {
            return l1.CompareTo(l2) > 0;
        }

        public static bool operator <=(Length l1, Length l2)
        {
            return l1.CompareTo(l2) <= 0;
        }

        public static bool operator >=(Length l1, Length l2)
        {
            return l1.CompareTo(l2) >= 0;
        }

        /// <summary>
        /// Equality is exact on the double, so 0.1 mm + 0.2 mm does not equal 0.3 mm.
        /// </summary>
        public bool Equals(Length other)
        {
            return millimeter.Equals(other.millimeter);
        }

        public override bool Equals(object obj)
        {
            return obj is Length && Equals((Length)obj);
        }

        public override int GetHashCode()
        {
            return millimeter.GetHashCode();
        }

        /// <summary>
        /// Orders by the millimetre count; double.CompareTo sorts NaN below every other value.
        /// </summary>
        public int CompareTo(Length other)
        {
            return millimeter.CompareTo(other.millimeter);
        }
    }
}
