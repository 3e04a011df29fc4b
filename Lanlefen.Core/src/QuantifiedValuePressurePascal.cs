namespace Lanlefen
{
    /// <summary>
    /// Pressure quantity whose text form is in pascals; the base class keeps the title, value and
    /// optional range.
    /// </summary>
    public class QuantifiedValuePressurePascal : QuantifiedValuePressure
    {
        public QuantifiedValuePressurePascal(string title, Pressure pressure) : base(title, pressure)
        {
        }

        public QuantifiedValuePressurePascal(string title, Pressure pressure, Range<Pressure> range) : base(title, pressure, range)
        {
        }

        /// <summary>
        /// Formats each value in pascals, whichever unit the Pressure was built from.
        /// </summary>
        protected override string ToUnitString(Pressure value)
        {
            return value.ToUnitString(Pressure.PressureUnits.Pascal);
        }
    }
}
