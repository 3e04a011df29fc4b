namespace Lanlefen
{
    /// <summary>
    /// One flow reading with the pressure measured and the pressure set at that moment.
    /// </summary>
    public class FlowMeasurementItem
    {
        public FlowMeasurementItem(Pressure flow, Pressure pressure, Pressure setPressure)
        {
            Flow = flow;
            Pressure = pressure;
            SetPressure = setPressure;
        }

        /// <summary>
        /// The differential pressure over the flow sensor.
        /// </summary>
        public Pressure Flow { get; }

        public Pressure Pressure { get; }

        public Pressure SetPressure { get; }
    }
}
