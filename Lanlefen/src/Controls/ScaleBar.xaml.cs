using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Lanlefen.Controls
{
    /// <summary>
    /// A visual representation of a coordinate ruler. Scales to its parent size if using Auto
    /// </summary>
    public partial class ScaleBar : INotifyPropertyChanged
    {
        /// <summary>Parallel field to the "MicrometersPerPixel" property.</summary>
        /// <remarks>It is not recommended to bind to this property - please use the wrapper. It is public only for style binding purposes.</remarks>
        public static readonly DependencyProperty MicrometersPerPixelProperty = DependencyProperty.Register("MicrometersPerPixel", typeof(double), typeof(ScaleBar), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        private string maxValueText;
        private string minValueText;

        public ScaleBar()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double MicrometersPerPixel
        {
            get { return (double)GetValue(MicrometersPerPixelProperty); }
            set { SetValue(MicrometersPerPixelProperty, value); }
        }

        public string MaxValueText
        {
            get { return maxValueText; }
            set
            {
                // Measure runs often, so an unchanged text raises no PropertyChanged.
                if (Equals(maxValueText, value)) return;
                maxValueText = value;
                NotifyPropertyChanged();
            }
        }

        public string MinValueText
        {
            get { return minValueText; }
            set
            {
                if (Equals(minValueText, value)) return;
                minValueText = value;
                NotifyPropertyChanged();
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Zero is the registered default and means no scale is set yet. Returning here also
            // avoids dividing by zero below.
            if (MicrometersPerPixel == 0d)
                return new Size(0, 0); // not initialized-magic value, to prevent empty renders and return values.

            // Auto sizing passes an infinite width, so the parent's width stands in and the bar
            // scales to its parent.
            var micrometersInWidth = (double.IsInfinity(constraint.Width) ? (Parent as FrameworkElement)?.ActualWidth ?? 0 : constraint.Width) * MicrometersPerPixel;

            // Picks the largest power of ten not above the available length, then halves it if it
            // would fill more than half. For example, 300 px at 2 µm/px gives 600 µm, so 100 µm
            // (50 px); 1800 µm gives 1000, halved to 500.
            double baseLevel = Math.Pow(10.0, Math.Floor(Math.Log10(micrometersInWidth)));
            if (baseLevel > micrometersInWidth/2) baseLevel /= 2;
            else if(baseLevel < micrometersInWidth/10) baseLevel*= 5;


            // measure the scale bar itself
            var scaleBarWidth = baseLevel/MicrometersPerPixel;

            MaxValueText = Length.FromMicrometer(baseLevel).ToUnitString();
            // Every run of digits and dots becomes "0", so the zero label keeps the same unit text
            // as the maximum label.
            MinValueText = System.Text.RegularExpressions.Regex.Replace(MaxValueText, @"[\d.]+", "0");

            // respect padding and border
            var paddedWidth = scaleBarWidth + Padding.Left + Padding.Right + BorderThickness.Left + BorderThickness.Right;
            // measure the label
            var labelSize = base.MeasureOverride(new Size(paddedWidth, constraint.Height));

            return new Size(paddedWidth, labelSize.Height);
        }

        private void NotifyPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
