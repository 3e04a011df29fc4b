/*
 * Adds a range check and generic text conversion to a quantified value. A parsed value outside
 * Range gets an error text naming the bounds, and text is converted through Convert.ChangeType in
 * the invariant culture.
 */
using System;
using System.Globalization;

namespace Lanlefen
{
    /// <summary>
    /// A quantified value with an optional range; text is the invariant culture's.
    /// </summary>
    public class QuantifiedValueType<T> : QuantifiedValueT<T> where T : struct, IComparable<T>
    {
        public QuantifiedValueType(string title, T value, Range<T> range, SynchStrategies synchStrategy)
            : base(title, value, synchStrategy)
        {
            Range = range;
        }

        /// <summary>
        /// Null allows every value.
        /// </summary>
        public Range<T> Range { get; private set; }

        protected override string Validate(T value)
        {
            if (Range == null || Range.IsWithinRange(value))
                return null;
            // E.g. for an int range 0..10, "12" gives "The value must lie within 0 .. 10".
            return "The value must lie within " + ToUnitString(Range.Min) + " .. " + ToUnitString(Range.Max);
        }

        protected override bool TryParse(string text, out T value)
        {
            try
            {
                // A null text makes Trim throw NullReferenceException, and a T that Convert cannot
                // produce throws InvalidCastException; both are caught and count as a failed
                // parse.
                value = (T)Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is NullReferenceException)
            {
                value = default(T);
                return false;
            }
        }

        protected override string ToUnitString(T value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
