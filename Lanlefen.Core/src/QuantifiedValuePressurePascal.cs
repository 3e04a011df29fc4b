namespace Lanlefen
{
    public class QuantifiedValuePressurePascal : QuantifiedValuePressure
    {
        public QuantifiedValuePressurePascal(string title, Pressure p) : base(title, p)
        {
        }

        public QuantifiedValuePressurePascal(string title, Pressure p, Range<Pressure> r) : base(title, p, r)
        {
        }

        /// <summary>
        /// Every value this instance formats, including range bounds, is shown in pascals.
        /// </summary>
        protected override string ToUnitString(Pressure t)
        {
            return t.ToUnitString(Pressure.PressureUnits.Pascal);
        }
    }
}
