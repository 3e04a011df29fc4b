/*
 * Holds a pressure setting that reads typed text with Pressure.TryParse and shows it in mbar, so
 * "0.2 Pa" shows as "0.002 mbar". Under SynchStrategies.None a user change calls no handlers.
 */
namespace Lanlefen
{
    public class QuantifiedValuePressure : QuantifiedValueType<Pressure>
    {
        public QuantifiedValuePressure(string title, Pressure pressure) : this(title, pressure, null)
        {
        }

        public QuantifiedValuePressure(string title, Pressure pressure, Range<Pressure> range) : base(title, pressure, range, SynchStrategies.None)
        {
        }

        protected override bool TryParse(string text, out Pressure value)
        {
            return Pressure.TryParse(text, out value);
        }

        protected override string ToUnitString(Pressure value)
        {
            return value.ToString();
        }
    }
}
