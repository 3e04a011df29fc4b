/*
 * Holds a span as one double of milliseconds. FromSeconds and ToSeconds scale by 1000, and
 * ToString and TryParse turn the value to and from text with a unit suffix, so a written value
 * reads back up to the three decimals that ToString keeps.
 */
using System;
using System.Globalization;

namespace Lanlefen
{
    /// <summary>
    /// A time span, stored in ms. Text is "number ms" below one second and "number s" above, in the
    /// invariant culture; TryParse reads both, and a bare number as ms.
    /// </summary>
    public struct Time : IComparable<Time>
    {
        private readonly double milliseconds;

        private Time(double milliseconds)
        {
            this.milliseconds = milliseconds;
        }

        public static Time FromMilliseconds(double milliseconds)
        {
            return new Time(milliseconds);
        }

        public static Time FromSeconds(double seconds)
        {
            return new Time(seconds * 1000);
        }

        public double ToMilliseconds()
        {
            return milliseconds;
        }

        public double ToSeconds()
        {
            return milliseconds / 1000;
        }

        public static Time operator +(Time t1, Time t2)
        {
            return new Time(t1.milliseconds + t2.milliseconds);
        }

        public override string ToString()
        {
            // The test is on the absolute value, so -500 gives "-500 ms" and 1500 gives "1.5 s";
            // "0.###" keeps at most three decimals, so 0.0004 ms prints "0 ms".
            if (Math.Abs(milliseconds) < 1000)
                return milliseconds.ToString("0.###", CultureInfo.InvariantCulture) + " ms";
            return ToSeconds().ToString("0.###", CultureInfo.InvariantCulture) + " s";
        }

        public static bool TryParse(string text, out Time time)
        {
            // On every false return the result is the default, 0 ms.
            time = default(Time);
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            double factor = 1;
            // "ms" is tested before "s" because "ms" also ends in s: the s branch would turn "5ms"
            // into "5m", which fails to parse.
            if (text.EndsWith("ms"))
                text = text.Substring(0, text.Length - 2);
            else if (text.EndsWith("s"))
            {
                text = text.Substring(0, text.Length - 1);
                factor = 1000;
            }
            double value;
            // NumberStyles.Float allows the space left before the unit, a sign and an exponent, so
            // "250 ms" gives 250 and "1e-3 s" gives 1 ms; a thousands separator as in "1,000"
            // fails.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;
            time = new Time(value * factor);
            return true;
        }

        public int CompareTo(Time other)
        {
            return milliseconds.CompareTo(other.milliseconds);
        }
    }
}
