using System;
using System.Collections.Generic;

namespace Lanlefen.Ruler
{
    /// <summary>
    /// Ticks at round values between min and max, placed from top (max) to bottom (min) with the
    /// same margins as the pressure plot.
    /// </summary>
    public class RulerViewModel
    {
        private const int MaxTickCount = 10;

        private readonly double min;
        private readonly double max;
        private readonly double marginFactor;
        private double rulerHeight;
        private double tickHeight;

        public RulerViewModel(double min, double max, double marginFactor, double height, RulerOrientation orientation)
        {
            this.min = min;
            this.max = max;
            this.marginFactor = marginFactor;
            rulerHeight = height;
            Ticks = new List<Tick>();
            if (max <= min)
                return;
            double step = TickStep(max - min);
            for (double value = Math.Ceiling(min / step) * step; value <= max; value += step)
                Ticks.Add(new Tick(Math.Round(value, 10), orientation));
            Place();
        }

        public IList<Tick> Ticks { get; }

        public double RulerHeight
        {
            get => rulerHeight;
            set
            {
                rulerHeight = value;
                Place();
            }
        }

        public double TickHeight
        {
            get => tickHeight;
            set
            {
                tickHeight = value;
                Place();
            }
        }

        /// <summary>
        /// The smallest step of 1, 2 or 5 times a power of ten that gives at most MaxTickCount
        /// intervals.
        /// </summary>
        private static double TickStep(double span)
        {
            double power = Math.Pow(10, Math.Floor(Math.Log10(span / MaxTickCount)));
            foreach (var factor in new[] { 1, 2, 5, 10 })
                if (span / (factor * power) <= MaxTickCount)
                    return factor * power;
            return 10 * power;
        }

        private void Place()
        {
            foreach (var tick in Ticks)
            {
                double y = rulerHeight * ((max - tick.Value) * marginFactor / (max - min) + (1 - marginFactor) / 2.0);
                tick.MarginTop = y - tickHeight / 2;
            }
        }
    }
}
