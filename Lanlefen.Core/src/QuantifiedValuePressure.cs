namespace Lanlefen
{
    public class QuantifiedValuePressure : QuantifiedValueType<Pressure>
    {
        public QuantifiedValuePressure(string title, Pressure p) : this(title, p, null)
        {
        }

        public QuantifiedValuePressure(string title, Pressure p, Range<Pressure> r) : base(title, p, r, SynchStrategies.None)
        {
        }

        protected override bool TryParse(string text, out Pressure value)
        {
            return Pressure.TryParse(text, out value);
        }

        protected override string ToUnitString(Pressure t)
        {
            return t.ToString();
        }
    }
}
