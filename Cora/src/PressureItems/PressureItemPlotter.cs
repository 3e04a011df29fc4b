/*
 * Turns a pressure item tree into a stepped polyline for a chart. UpdatePlot resets state and, if
 * the plot is over one pixel in each direction, visits the item. The visit flattens sequences into
 * the pressures list and gathers the min/max pressure and total duration. CalculatePoints then
 * maps each pressure to a y within that range and gives it a width in proportion to its duration.
 * Bindings are then told that every property changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace Lanlefen.PressureItems
{
    public class PressureItemPlotter : IPressureItemVisitor, IRangeVM, INotifyPropertyChanged
    {
        private IList<SinglePressure> pressures = new List<SinglePressure>();

        /// <summary>
        /// The minimum width of a segment, so even very short pressures stay visible.
        /// </summary>
        private const int MIN_PRESSURE_WIDTH_PX = 2;

        private Size plotSize;
        private double pxPerMbar;
        private double topMargin;

        private Pressure minP;
        private Pressure maxP;

        private Time totalDuration;
        /// <summary>
        /// Set by the first pressure of infinite duration; the sequence visit then stops, so
        /// nothing after it is plotted.
        /// </summary>
        private bool hasInfinitePressure;

        public PointCollection Points { get; private set; }
        public Range<Pressure> Range => new Range<Pressure>(minP, maxP);

        public double PressureMarginFactor => 0.9;
        public Point LastPoint => Points?.Count > 0 ? Points.Last() : default(Point);
        public string TotalDuration => DurationHelper.ToString(totalDuration);

        public event PropertyChangedEventHandler PropertyChanged;

        public void UpdatePlot(PressureItem item, Size? plotSize)
        {
            Reset(plotSize);

            if (item != null && this.plotSize.Width > 1 && this.plotSize.Height > 1)
            {
                Init();

                item.Accept(this);

                Points = new PointCollection(CalculatePoints());
            }

            NotifyPropertyChanged(nameof(Range));
            // An empty property name tells listeners that all properties may have changed.
            NotifyPropertyChanged(string.Empty);
        }

        private void Init()
        {
            // Extreme start values ensure that the first visited pressure replaces both bounds.
            minP = Pressure.FromMillibar(double.MaxValue);
            maxP = Pressure.FromMillibar(double.MinValue);
        }

        private void Reset(Size? plotSize)
        {
            if (plotSize != null) this.plotSize = plotSize.Value;
            totalDuration = Time.FromMilliseconds(0);

            pressures.Clear();
            hasInfinitePressure = false;
            Points = new PointCollection();
            minP = maxP = Pressure.FromMillibar(0);
        }


        public void Visit(PressureSequence item)
        {
            foreach (var subItem in item.Sequence)
            {
                subItem.Accept(this);
                // Nested sequences return the same way, because each outer loop checks the flag
                // after its recursive Accept.
                if (hasInfinitePressure) return;
            }
        }

        public void Visit(SinglePressure item)
        {
            pressures.Add(item);
            
            if (DurationHelper.IsFinite(item.Duration))
                totalDuration += item.Duration;
            else
            {
                // The total becomes infinite only when the infinite pressure comes first;
                // otherwise the finite sum so far is kept.
                if (pressures.Count == 1)
                    totalDuration = DurationHelper.Infinity;
                hasInfinitePressure = true;
            }


            if (item.Pressure.CompareTo(minP) < 0)
                minP = item.Pressure;
            if (item.Pressure.CompareTo(maxP) > 0)
                maxP = item.Pressure;
        }


        private IEnumerable<Point> CalculatePoints()
        {
            var points = new List<Point>();
            if (pressures.Count <= 0) return points;
            CalculatePxHeightPerMbar();
            var widths = CalculateWidths();
            var duration = pressures[0].Duration;

            // Coordinates end in .5 so that one-pixel lines fall on pixel centres.
            double xStart = 0.5;
            double yPressure = GetY(pressures[0].Pressure.ToMillibar());
            points.Add(new Point(xStart, yPressure));

            double x = 0.5 + widths[0];
            double y = yPressure;
            for (int i = 1; i < pressures.Count; ++i)
            {
                // Closes the previous segment at x. The next point shares that x with the new y,
                // which draws the vertical step.
                points.Add(new Point(x, y));

                var item = pressures[i];

                xStart = x;
                yPressure = GetY(item.Pressure.ToMillibar());
                points.Add(new Point(xStart, yPressure));
                x = xStart + widths[i];
                y = yPressure;

                if (DurationHelper.IsFinite(item.Duration))
                    duration += item.Duration;

                // Once the right edge is reached, the line is clamped to the last pixel centre and
                // any later pressures are dropped.
                if (x >= plotSize.Width)
                {
                    x = plotSize.Width - 0.5;
                    break;
                }
            }

            points.Add(new Point(x, y));

            // Replaces the visit's total with the sum of the pressures actually drawn before the
            // cut-off; durations that are not finite are skipped, apart from the first.
            totalDuration = duration;
            return points;
        }


        private void CalculatePxHeightPerMbar()
        {
            double range = maxP.ToMillibar() - minP.ToMillibar();

            if (range <= 0) // both pressures are the same i.e. straight line
            {
                // A flat line gets the range 0 to 2p, or 2p to 0 for negative p, or -1 to 1 mbar at
                // 0 mbar, so it sits mid-height.
                var p = pressures[0].Pressure.ToMillibar();
                if (p > 0)
                {
                    minP = Pressure.FromMillibar(0);
                    maxP = Pressure.FromMillibar(2 * p);
                }
                else if (p == 0)
                {
                    minP = Pressure.FromMillibar(-1);
                    maxP = Pressure.FromMillibar(1);
                }
                else
                {
                    minP = Pressure.FromMillibar(2 * p);
                    maxP = Pressure.FromMillibar(0);
                }
                range = maxP.ToMillibar() - minP.ToMillibar();
            }
            // Example: a height of 101 gives plotHeight 100. With factor 0.9 the range spans 90
            // px, and 5 px stay free above and below.
            double plotHeight = plotSize.Height - 1;
            pxPerMbar = plotHeight * PressureMarginFactor / range;
            topMargin = plotHeight * (1 - PressureMarginFactor) / 2; 
        }

        private IList<double> CalculateWidths()
        {
            double[] widths = new double[pressures.Count];
            // Example: a width of 1001 px and a total of 10 s give 0.1 px per ms.
            double pxPerMs = (plotSize.Width - 1) / totalDuration.ToMilliseconds();
            double sum = 0;
            for (int i = 0; i < pressures.Count; ++i)
            {
                var idealWidth = pressures[i].Duration.ToMilliseconds() * pxPerMs;
                var width = Math.Floor(idealWidth);
                if (width < MIN_PRESSURE_WIDTH_PX)
                {
                    // sum counts pixels used beyond the ideal widths. Raising a 0.4 px segment to
                    // 2 adds 1.6, and flooring 10.7 to 10 takes back 0.7.
                    sum += MIN_PRESSURE_WIDTH_PX - idealWidth;
                    width = MIN_PRESSURE_WIDTH_PX;
                }
                else
                {
                    sum -= idealWidth - width;
                }
                widths[i] = width;
            }

            if (sum <= 0.5) return widths;
            // If even the minimum widths cannot fit, trimming cannot help, so the overflow is left
            // to the cut-off in CalculatePoints.
            if (pressures.Count * MIN_PRESSURE_WIDTH_PX > plotSize.Width - 1) return widths;

            var trimmed = true;
            // Each pass takes one pixel from every segment above the minimum. Passes repeat until
            // the excess is 0.5 px or less or no segment can shrink.
            while (sum > 0.5 && trimmed)
            {
                trimmed = false;
                for (int i = 0; i < widths.Length; ++i)
                {
                    if (widths[i] <= MIN_PRESSURE_WIDTH_PX) continue;
                    widths[i]--;
                    sum--;
                    trimmed = true;
                }
            }

            return widths;
        }


        private double GetY(double pressure)
        {
            // Higher pressure gives a smaller y: maxP maps to topMargin and minP to topMargin plus
            // 90% of the height. The result is floored and shifted to a pixel centre.
            return Math.Floor(topMargin + (maxP.ToMillibar() - pressure) * pxPerMbar) + 0.5;
        }


        private void NotifyPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
