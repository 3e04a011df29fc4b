/*
 * Groups pressure items into an ordered, observable list that runs as a whole Repetitions times.
 * Its duration is always computed from the items and cannot be set. DeepCopy and IsSame recurse
 * into the children, and Accept leaves it to the visitor to descend into Sequence.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanlefen.PressureItems
{
    /// <summary>
    /// Pressure items applied one after the other, the whole run Repetitions times
    /// (uint.MaxValue: endlessly). Iteration is the pass being run, from 1.
    /// </summary>
    public class PressureSequence : PressureItem
    {
        private uint repetitions = 1;
        /// <summary>
        /// Nothing in this class changes Iteration; the code running the sequence sets it.
        /// </summary>
        private uint iteration;

        public ObservableCollection<PressureItem> Sequence { get; } = new ObservableCollection<PressureItem>();

        public uint Repetitions
        {
            get => repetitions;
            set
            {
                repetitions = value;
                NotifyPropertyChanged();
            }
        }

        public uint Iteration
        {
            get => iteration;
            set
            {
                iteration = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The items' durations times the repetitions; infinite when one item or the repetition is.
        /// </summary>
        public override Time Duration
        {
            get
            {
                // Checked first, because an infinite item's -1 ms would otherwise only lower the
                // sum.
                if (Repetitions == uint.MaxValue || Sequence.Any(item => DurationHelper.IsInfinite(item.Duration)))
                    return DurationHelper.Infinity;
                // Items of 2 s and 3 s repeated 4 times give (2000 + 3000) × 4 = 20000 ms; an
                // empty sequence or 0 repetitions gives 0.
                return Time.FromMilliseconds(Sequence.Sum(item => item.Duration.ToMilliseconds()) * Repetitions);
            }
            set => throw new InvalidOperationException("The duration of a sequence follows from its items");
        }

        public void Add(PressureItem item)
        {
            Sequence.Add(item);
        }

        public void Remove(PressureItem item)
        {
            Sequence.Remove(item);
        }

        public override PressureItem DeepCopy()
        {
            // Iteration is not copied, so the copy starts out unrun.
            var copy = new PressureSequence { Repetitions = Repetitions };
            foreach (var item in Sequence)
                copy.Add(item.DeepCopy());
            return copy;
        }

        public override bool IsSame(PressureItem other)
        {
            var sequence = other as PressureSequence;
            // The count check is needed because Zip stops at the shorter list; items must match
            // pairwise in the same order.
            return sequence != null && sequence.Repetitions == Repetitions && sequence.Sequence.Count == Sequence.Count
                && Sequence.Zip(sequence.Sequence, (mine, theirs) => mine.IsSame(theirs)).All(same => same);
        }

        internal override void Accept(IPressureItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override string ToString()
        {
            var steps = string.Join(" › ", Sequence);
            // The items are joined in order, and a count is appended only when it is not 1, giving
            // for example "a › b ×3" or "a › b ×∞".
            return Repetitions == 1 ? steps : steps + (Repetitions == uint.MaxValue ? " ×∞" : " ×" + Repetitions);
        }
    }
}
