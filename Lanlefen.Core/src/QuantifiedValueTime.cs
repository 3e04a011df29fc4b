/*
 * Holds a Time setting with a range and a sync strategy, leaving the reading and writing of its
 * text to Time.TryParse and Time.ToString.
 */
namespace Lanlefen
{
    public class QuantifiedValueTime : QuantifiedValueType<Time>
    {
        public QuantifiedValueTime(string title, Time t, Range<Time> r, SynchStrategies synchStrategy) : base(title, t, r, synchStrategy)
        {
        }

        protected override bool TryParse(string text, out Time value)
        {
            return Time.TryParse(text, out value);
        }

        protected override string ToUnitString(Time t)
        {
            return t.ToString();
        }
    }
}
