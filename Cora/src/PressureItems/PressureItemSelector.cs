using System.Collections.Generic;
using System.Linq;

namespace Lanlefen.PressureItems
{
    /// <summary>
    /// Picks the configured pressure items that the connected controller can run.
    /// </summary>
    public class PressureItemSelector : IPressureItemVisitor
    {
        private readonly Range<Pressure> pressureRange;
        private readonly Range<Time> durationRange;
        private bool fits;

        public PressureItemSelector(Range<Pressure> pressureRange, Range<Time> durationRange)
        {
            this.pressureRange = pressureRange;
            this.durationRange = durationRange;
        }

        /// <summary>
        /// Adds copies of the items whose pressures and durations all lie within the ranges.
        /// </summary>
        public void CloneTo(IEnumerable<PressureItem> source, ICollection<PressureItem> target)
        {
            foreach (var item in source.ToList())
            {
                fits = true;
                item.Accept(this);
                if (fits)
                    target.Add(item.DeepCopy());
            }
        }

        void IPressureItemVisitor.Visit(SinglePressure item)
        {
            fits &= pressureRange.IsWithinRange(item.Pressure) && DurationHelper.IsWithinRange(durationRange, item.Duration);
        }

        void IPressureItemVisitor.Visit(PressureSequence item)
        {
            foreach (var subItem in item.Sequence)
                subItem.Accept(this);
        }
    }
}
