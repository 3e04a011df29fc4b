using System;
using System.ComponentModel;

namespace Lanlefen.Drivers
{
    /// <summary>
    /// A setting offered on a slider for quick access; the slider works in doubles.
    /// </summary>
    public abstract class QuickSetting : INotifyPropertyChanged
    {
        private bool isEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        public abstract string Title { get; }

        public abstract double Minimum { get; }

        public abstract double Maximum { get; }

        public abstract double Value { get; set; }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A quick setting over a quantified value, converting between its values and the slider.
    /// </summary>
    public class QuickSettingT<T> : QuickSetting where T : struct, IComparable<T>
    {
        private readonly Func<T, double> toSlider;
        private readonly Func<double, T> fromSlider;
        private QuantifiedValueType<T> quantifiedValue;
        private Range<T> range;

        public QuickSettingT(QuantifiedValueType<T> quantifiedValue, Func<T, double> toSlider, Func<double, T> fromSlider, Range<T> range, bool isEnabled)
        {
            this.toSlider = toSlider;
            this.fromSlider = fromSlider;
            IsEnabled = isEnabled;
            Rebind(quantifiedValue, range);
        }

        public override string Title
        {
            get { return quantifiedValue.Title; }
        }

        public override double Minimum
        {
            get { return toSlider(range.Min); }
        }

        public override double Maximum
        {
            get { return toSlider(range.Max); }
        }

        public override double Value
        {
            get { return toSlider(quantifiedValue.QuantifiedValue); }
            set { quantifiedValue.QuantifiedValue = range.Coerce(fromSlider(value)); }
        }

        /// <summary>
        /// Binds the slider to another quantified value and range.
        /// </summary>
        public void Rebind(QuantifiedValueType<T> quantifiedValue, Range<T> range)
        {
            if (this.quantifiedValue != null)
                this.quantifiedValue.PropertyChanged -= QuantifiedValue_PropertyChanged;
            this.quantifiedValue = quantifiedValue;
            this.range = range;
            quantifiedValue.PropertyChanged += QuantifiedValue_PropertyChanged;
            NotifyPropertyChanged(string.Empty);
        }

        private void QuantifiedValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "QuantifiedValue")
                NotifyPropertyChanged(nameof(Value));
        }
    }

    /// <summary>
    /// The quick settings of a driver, or their values, changed.
    /// </summary>
    public class QuickSettingsChangedArgs : EventArgs
    {
    }

    /// <summary>
    /// Describes one kind of spectroscopy phase a builder can produce.
    /// </summary>
    public class SpectroscopyPhaseDescriptor
    {
    }
}
