/*
 * One pressure and its hold time, each raising a change event when set; DeepCopy and IsSame copy
 * or compare exactly these two values.
 */
namespace Lanlefen.PressureItems
{
    /// <summary>
    /// One pressure held for a duration; by default it is held until something else is applied.
    /// </summary>
    public class SinglePressure : PressureItem
    {
        private Pressure pressure;
        /// <summary>
        /// Infinite by default, so a new item holds its pressure until something else is applied.
        /// </summary>
        private Time duration = DurationHelper.Infinity;

        public SinglePressure(Pressure pressure)
        {
            this.pressure = pressure;
        }

        public Pressure Pressure
        {
            get => pressure;
            set
            {
                pressure = value;
                NotifyPropertyChanged();
            }
        }

        public override Time Duration
        {
            get => duration;
            set
            {
                duration = value;
                NotifyPropertyChanged();
            }
        }

        public override PressureItem DeepCopy()
        {
            return new SinglePressure(Pressure) { Duration = Duration };
        }

        public override bool IsSame(PressureItem other)
        {
            var single = other as SinglePressure;
            // Both values must compare equal through CompareTo; any other item type, including a
            // sequence, is never the same.
            return single != null && single.Pressure.CompareTo(Pressure) == 0 && single.Duration.CompareTo(Duration) == 0;
        }

        internal override void Accept(IPressureItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override string ToString()
        {
            // Only the pressure, so a sequence lists its steps as bare pressures.
            return Pressure.ToString();
        }
    }
}
