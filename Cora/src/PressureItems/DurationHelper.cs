using System.Globalization;

namespace Lanlefen.PressureItems
{
    /// <summary>
    /// Durations of pressure items, which may be infinite: held until something else is applied.
    /// Infinity is a finite -1 ms: not above 0 ms, so the scheduler starts no timer for it, and the
    /// plotter can still scale by it.
    /// </summary>
    public static class DurationHelper
    {
        private const string InfinitySign = "\u221E";

        public static Time Infinity => Time.FromMilliseconds(-1);

        public static bool IsInfinite(Time duration)
        {
            return duration.ToMilliseconds() == Infinity.ToMilliseconds();
        }

        public static bool IsFinite(Time duration)
        {
            return !IsInfinite(duration);
        }

        public static string ToString(Time duration)
        {
            return IsInfinite(duration) ? InfinitySign : duration.ToString();
        }

        /// <summary>
        /// Reads what ToString writes; a bare number is taken as seconds.
        /// </summary>
        public static bool TryParse(string text, out Time duration)
        {
            double seconds;
            if (text != null && text.Trim() == InfinitySign)
            {
                duration = Infinity;
                return true;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                duration = Time.FromSeconds(seconds);
                return true;
            }
            return Time.TryParse(text, out duration);
        }

        /// <summary>
        /// An infinite duration is always allowed.
        /// </summary>
        public static bool IsWithinRange(Range<Time> range, Time duration)
        {
            return IsInfinite(duration) || range.IsWithinRange(duration);
        }
    }
}
