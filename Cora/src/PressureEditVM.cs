/*
 * Edits a pressure item through a root sequence that is always present: a single item is copied
 * and wrapped, an editable sequence is deep-copied, and an active one is used as is with nothing
 * selected. Text fields for the selected step's pressure and duration, and for the sequence's
 * repetition count, are parsed and range-checked. They are written into the model only when
 * error-free and otherwise kept as typed, so WPF can show the message from the IDataErrorInfo
 * indexer. Each field change, add or remove re-runs Validate, which flags preempting steps and
 * sets IsValid, and then redraws the plot.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Lanlefen.PressureItems;

namespace Lanlefen
{
    public class PressureEditVM : INotifyPropertyChanged, IDataErrorInfo
    {
        private readonly Range<Pressure> pressureRange;
        private string pressureValue;
        private string durationValue;
        private string repetitionsValue;
        private string pressureValueError;
        private string durationValueError;
        private string repetitionsValueError;
        /// <summary>
        /// Starting pressure for the single-argument constructor and for every step added by
        /// AddPressure.
        /// </summary>
        private static readonly Pressure DefaultPressure = Pressure.FromMillibar(20);
        private SinglePressure selectedItem;
        private readonly Range<Time> durationRange;
        private bool isValid;
        public event PropertyChangedEventHandler PropertyChanged;

        public PressureEditVM(Range<Pressure> allowedRange, Range<Time> durationRange)
            : this(new SinglePressure(DefaultPressure), allowedRange, durationRange)
        { }

        public PressureEditVM(PressureItem item, Range<Pressure> pressureRange,
            Range<Time> durationRange)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            AddCmd = new DelegateCmdNoParam(AddPressure);
            RemoveCmd = new DelegateCmd<PressureItem>(RemovePressure);
            this.pressureRange = pressureRange;
            this.durationRange = durationRange;
            this.Plotter = new PressureItemPlotter();
            // An active item is locked: no step gets selected below, and its sequence is used
            // directly rather than copied.
            this.IsEditable = !item.IsActive;

            var sequenceItem = item as PressureSequence;
            if (sequenceItem != null)
            {
                // Editable sequences are deep-copied, so edits change only the copy that GetResult
                // returns.
                if (IsEditable)
                {
                    RootItem = (PressureSequence)sequenceItem.DeepCopy();
                }
                else
                {
                    RootItem = sequenceItem;
                }
            }
            else
            {
                // A single item is always copied and wrapped, so the rest of the class treats
                // every edit as a sequence edit.
                RootItem = new PressureSequence();
                RootItem.Add(item.DeepCopy());
            }

            // First() throws on an empty sequence; a nested sequence as first step, or a locked
            // item, leaves nothing selected and the text fields empty.
            var selected = RootItem.Sequence.First() as SinglePressure;
            if (selected != null && IsEditable)
                SelectedItem = selected;
            // ReFormat fills the text fields from the model before Validate derives IsValid and
            // the preempt flags.
            ReFormat();
            Validate();
        }

        public ICommand AddCmd { get; }

        public DelegateCmdBase RemoveCmd { get; }

        public PressureSequence RootItem { get; }

        public bool IsSequence => RootItem.Sequence.Count > 1;

        public PressureItemPlotter Plotter { get; }

        public PressureItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                // Re-selecting the same step is ignored, which keeps any half-typed invalid text
                // in the fields.
                if (Equals(selectedItem, value))
                    return;
                // Anything other than a SinglePressure, such as a nested sequence, ends up as no
                // selection.
                selectedItem = value as SinglePressure;
                if (selectedItem != null)
                {
                    pressureValue = selectedItem.Pressure.ToString();
                    durationValue = DurationHelper.ToString(selectedItem.Duration);
                    // Errors are recomputed from the model for the new step: the pressure against
                    // the allowed range, and the duration from the PreemptsSequence flag that
                    // Validate set last.
                    pressureValueError = pressureRange.IsWithinRange(selectedItem.Pressure)
                            ? string.Empty
                            : string.Format("{0} is not within {1} and {2}", selectedItem.Pressure, pressureRange.Min, pressureRange.Max);
                    durationValueError = selectedItem.PreemptsSequence
                            ? "only the last item in a sequence can have infinite duration"
                            : string.Empty;
                }
                else
                {
                    pressureValue = string.Empty;
                    durationValue = string.Empty;
                }
                // While the root is active, the fields still show the step's values, but no step
                // stays selected.
                if (RootItem.IsActive)
                    selectedItem = null;
                Validate();
                // An empty name tells WPF that every property changed, so all bindings and their
                // error lookups are refreshed.
                NotifyPropertyChanged(string.Empty);
            }
        }

        public string RepetitionsValue
        {
            get { return repetitionsValue; }
            set
            {
                if (repetitionsValue == value)
                    return;
                // For example, "0" parses but fails the greater-than-zero check, while "5" sets
                // Repetitions to 5.
                repetitionsValueError = string.Empty;
                uint uintValue;
                if (!TryParseRepetition(value, out uintValue))
                    repetitionsValueError = string.Format("Value must be an integer greater than 0 or '{0}'", "\u221E");
                else if (uintValue <= 0)
                    repetitionsValueError = "Value must be greater than 0";
                if (string.IsNullOrEmpty(repetitionsValueError))
                    RootItem.Repetitions = uintValue;
                // The typed text is kept even when invalid, so the user keeps seeing and
                // correcting it.
                repetitionsValue = value;
                NotifyPropertyChanged("RepetitionsValue");
                Validate();
            }
        }

        public string PressureValue
        {
            get { return pressureValue; }
            set
            {
                if (pressureValue == value)
                    return;
                // The range check runs after the parse check, so when both fail, the range message
                // is the one shown.
                pressureValueError = string.Empty;
                Pressure pressureToApply;
                if (!TryParsePressure(value, out pressureToApply))
                    pressureValueError = "Value could not be converted to mbar";
                if (!pressureRange.IsWithinRange(pressureToApply))
                    pressureValueError = string.Format("Value must be within {0} and {1}", pressureRange.Min, pressureRange.Max);
                if (string.IsNullOrEmpty(pressureValueError))
                    selectedItem.Pressure = pressureToApply;
                pressureValue = value;
                NotifyPropertyChanged("PressureValue");
                Validate();
                Plot();
            }
        }

        public string DurationValue
        {
            get { return durationValue; }
            set
            {
                if (durationValue == value)
                    return;
                durationValueError = string.Empty;
                Time timeParsed;
                if (!TryParseDuration(value, out timeParsed))
                    durationValueError = "Value could not be converted to a time";
                // Each later check overwrites the message of an earlier one.
                if (!DurationHelper.IsWithinRange(durationRange, timeParsed))
                    durationValueError = string.Format("Value must be within {0} and {1} or '{2}'", durationRange.Min, durationRange.Max, "\u221E");
                // An infinite duration is allowed only on the step that is, by reference, the last
                // of the sequence; with three steps, an infinite value typed into the second gives
                // this error, while the third accepts it.
                if (!ReferenceEquals(selectedItem, RootItem.Sequence.LastOrDefault())
                  && DurationHelper.IsInfinite(timeParsed))
                    durationValueError = "only the last item of a sequence can have infinite duration";
                if (string.IsNullOrEmpty(durationValueError))
                    selectedItem.Duration = timeParsed;
                durationValue = value;
                NotifyPropertyChanged("DurationValue");
                Validate();
                Plot();
            }
        }

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (Equals(isValid, value))
                    return;
                isValid = value;
                NotifyPropertyChanged("IsValid");
            }
        }

        /// <summary>
        /// There is no object-level error; all messages come per field from the indexer below.
        /// </summary>
        public string Error => "";

        public bool IsEditable { get; }

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "RepetitionsValue":
                        // The repetition count matters only with more than one step, because
                        // otherwise GetResult returns the lone step and not the sequence, so its
                        // error is hidden then.
                        return IsSequence ? repetitionsValueError : string.Empty;
                    case "PressureValue":
                        return pressureValueError;
                    case "DurationValue":
                        return durationValueError;
                    default:
                        return string.Empty;
                }
            }
        }

        private void AddPressure()
        {
            // Appends a default step and selects it, which also refreshes the text fields;
            // IsSequence is re-announced because the count may have gone from one to two.
            var item = new SinglePressure(DefaultPressure);
            RootItem.Add(item);
            SelectedItem = item;
            NotifyPropertyChanged("IsSequence");
            Validate();
            Plot();
        }

        private void RemovePressure(PressureItem item)
        {
            var indexToSelect = -1;
            // Only removing the selected step moves the selection, and the neighbour index is
            // taken before removal. With three steps, removing index 2 gives Min(2, 1) = 1, the
            // new last step; removing index 0 gives 0, the former second step.
            if (ReferenceEquals(item, SelectedItem))
            {
                // Nothing stays selected when the only item goes.
                indexToSelect = Math.Min(RootItem.Sequence.IndexOf(item), RootItem.Sequence.Count - 2);
                // The selection is cleared before removal so the text fields no longer point at
                // the removed step.
                SelectedItem = null;
            }
            RootItem.Remove(item);
            NotifyPropertyChanged("IsSequence");
            Validate();
            Plot();
            if (indexToSelect < 0)
                return;
            // Reselection comes after Validate so the setter reads up-to-date PreemptsSequence
            // flags when building the duration error.
            SelectedItem = RootItem.Sequence[indexToSelect];
        }

        private void Validate()
        {
            var sequence = RootItem.Sequence;
            // An empty sequence is invalid.
            if (sequence.Count <= 0)
            {
                IsValid = false;
                return;
            }
            // A field error returns early and leaves the PreemptsSequence flags as they were; the
            // repetition error counts only for a sequence.
            if (!string.IsNullOrEmpty(durationValueError) || !string.IsNullOrEmpty(pressureValueError)
              || IsSequence && !string.IsNullOrEmpty(repetitionsValueError))
            {
                IsValid = false;
                return;
            }

            var valid = true;
            for (var i = 0; i < sequence.Count; i++)
            {
                // Any step but the last with an infinite duration would never hand over to the
                // next, so it is flagged and makes the result invalid: durations [infinite, 5 s]
                // flag step 0, while [5 s, infinite] are valid.
                var preempting = i < sequence.Count - 1 && DurationHelper.IsInfinite(sequence[i].Duration);
                sequence[i].PreemptsSequence = preempting;
                if (preempting)
                    valid = false;
            }
            IsValid = valid;
        }

        /// <summary>
        /// Returns the sequence or its single step. A lone step gets an infinite duration, so it is
        /// held rather than timed out, and with no steps the result is null.
        /// </summary>
        internal PressureItem GetResult()
        {
            var result = GetResultInternal();
            var singlePressure = result as SinglePressure;
            if (singlePressure != null)
                singlePressure.Duration = DurationHelper.Infinity;
            return result;
        }

        /// <summary>
        /// Lets the view pass its render size; internal redraws pass none.
        /// </summary>
        internal void UpdatePlot(Size renderSize)
        {
            Plot(renderSize);
        }

        /// <summary>
        /// Rewrites the fields from the model in canonical form, except fields with an error, whose
        /// typed text stays visible. Repetitions above int.MaxValue, including the uint.MaxValue
        /// that infinite input parses to, are shown as the infinity sign, so an entered 3000000000
        /// is displayed that way too.
        /// </summary>
        internal void ReFormat()
        {
            if (selectedItem != null)
            {
                if (string.IsNullOrEmpty(pressureValueError))
                    pressureValue = selectedItem.Pressure.ToString();
                if (string.IsNullOrEmpty(durationValueError))
                    durationValue = DurationHelper.ToString(selectedItem.Duration);
            }
            else
            {
                pressureValue = string.Empty;
                durationValue = string.Empty;
            }
            if (string.IsNullOrEmpty(repetitionsValueError))
                repetitionsValue = RootItem.Repetitions <= int.MaxValue
                        ? RootItem.Repetitions.ToString()
                        : "\u221E";
            NotifyPropertyChanged(string.Empty);
        }

        private void NotifyPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private PressureItem GetResultInternal()
        {
            // The sequence is returned only with more than one step; otherwise its first step, or
            // null when it is empty.
            return IsSequence
                ? RootItem
                : RootItem.Sequence.FirstOrDefault();
        }

        private void Plot(Size? renderSize = null)
        {
            Plotter.UpdatePlot(GetResultInternal(), renderSize);
        }

        private static bool TryParseRepetition(string value, out uint uintValue)
        {
            // Digit-only text that uint.TryParse rejects can only have overflowed, so it is taken
            // as uint.MaxValue like infinity; "-5" contains a non-digit and fails.
            if (uint.TryParse(value, out uintValue))
                return true;
            if (value.Length > 0)
            {
                if (value.All(c => char.IsDigit(c)))
                {
                    uintValue = uint.MaxValue;
                    return true;
                }
            }
            // Any text beginning with the infinity sign is accepted, whatever follows; empty text
            // ends up false.
            if (value.StartsWith("\u221E"))
            {
                uintValue = uint.MaxValue;
                return true;
            }
            return false;
        }

        private static bool TryParsePressure(string value, out Pressure pressureToApply)
        {
            int intValue;
            // A bare integer is taken as millibar, so "20" is 20 mbar.
            if (int.TryParse(value, out intValue))
            {
                pressureToApply = Pressure.FromMillibar(intValue);
                return true;
            }
            // Other text goes through Pressure.TryParse, and its millibar value is rounded with
            // midpoints away from zero, so 12.34567 becomes 12.346.
            if (!Pressure.TryParse(value, out pressureToApply))
                return false;
            // round to 3 decimals
            pressureToApply = Pressure.FromMillibar(
              Math.Round(pressureToApply.ToMillibar(), 3, MidpointRounding.AwayFromZero));
            return true;
        }

        private static bool TryParseDuration(string value, out Time duration)
        {
            int intValue;
            // A bare integer counts as seconds, so "90" is 90 s; anything else is left to
            // DurationHelper.
            if (int.TryParse(value, out intValue))
            {
                duration = Time.FromSeconds(intValue);
                return true;
            }
            return DurationHelper.TryParse(value, out duration);
        }
    }
}
