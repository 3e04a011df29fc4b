/*
 * Runs one leak check at a time. Measure parses TestPressure, applies it through the pressure
 * scheduler, waits SettlingTime, captures flow data for MeasurementDuration and hands the captured
 * readings to Evaluate. Evaluate sets Measurements, MaxFlow, IsLeakTight and Verdict; a failure at
 * any step goes to Error instead. IsMeasuring stays true for the whole run and gates MeasureCmd.
 * All results are set from the background task, so their change events are raised off the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lanlefen
{
    /// <summary>
    /// Leak check: applies the test pressure, lets it settle, captures the flow readings for a
    /// while, and tells whether the flow stayed under the threshold.
    /// </summary>
    public class FlowMeasurementVM : INotifyPropertyChanged, IErrorProvider
    {
        private readonly IPressureControl pressureControl;
        /// <summary>
        /// The default test pressure, 100 mbar, kept as text so the user can type any pressure
        /// string; it is parsed only when a measurement starts.
        /// </summary>
        private string testPressure = Pressure.FromMillibar(100).ToString();
        private bool isMeasuring;
        private IList<FlowMeasurementItem> measurements = new List<FlowMeasurementItem>();
        private Pressure? maxFlow;
        private string verdict;
        private Exception error;

        public FlowMeasurementVM(IPressureControl pressureControl, Pressure threshold)
        {
            this.pressureControl = pressureControl;
            Threshold = threshold;
            // The second delegate, !IsMeasuring, keeps the command unavailable while a measurement
            // runs.
            MeasureCmd = new ConditionalDelegateCmd(() => Measure(), () => !IsMeasuring);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Pressure Threshold { get; }

        public Time MeasurementDuration { get; set; } = Time.FromSeconds(5);

        /// <summary>
        /// How long the test pressure settles before the readings count.
        /// </summary>
        public Time SettlingTime { get; set; } = Time.FromSeconds(1);

        public ICommand MeasureCmd { get; }

        /// <summary>
        /// The pressure applied during the measurement, as text.
        /// </summary>
        public string TestPressure
        {
            get => testPressure;
            set
            {
                testPressure = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsMeasuring
        {
            get => isMeasuring;
            private set
            {
                isMeasuring = value;
                NotifyPropertyChanged();
            }
        }

        public IList<FlowMeasurementItem> Measurements
        {
            get => measurements;
            private set
            {
                measurements = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The largest flow measured, by magnitude.
        /// </summary>
        public Pressure? MaxFlow
        {
            get => maxFlow;
            private set
            {
                maxFlow = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// True when every flow reading stayed under the threshold; null before a measurement.
        /// </summary>
        public bool? IsLeakTight { get; private set; }

        public string Verdict
        {
            get => verdict;
            private set
            {
                verdict = value;
                NotifyPropertyChanged();
                // IsLeakTight raises no event of its own and is announced only here, so Evaluate
                // must set it before setting Verdict.
                NotifyPropertyChanged(nameof(IsLeakTight));
            }
        }

        public Exception Error
        {
            get => error;
            private set
            {
                error = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(HasError));
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool HasError => Error != null;

        public string ErrorMessage => Error?.Message;

        /// <summary>
        /// Runs one measurement in the background.
        /// </summary>
        public Task Measure()
        {
            // Both are set before the task starts, so the command is blocked from the moment
            // Measure returns.
            Error = null;
            IsMeasuring = true;
            return Task.Run(() =>
            {
                try
                {
                    Pressure pressure;
                    if (!Pressure.TryParse(TestPressure, out pressure))
                        throw new FormatException("'" + TestPressure + "' is no pressure");
                    // Through the scheduler, so that a running sequence stops changing the setpoint.
                    pressureControl.PressureScheduler.Apply(pressure);
                    // Blocks the worker for the settling time; capturing starts only afterwards,
                    // so readings taken while the pressure settles are not counted.
                    Task.Delay(TimeSpan.FromMilliseconds(SettlingTime.ToMilliseconds())).Wait();
                    pressureControl.StartCapturingFlowData();
                    Task.Delay(TimeSpan.FromMilliseconds(MeasurementDuration.ToMilliseconds())).Wait();
                    Evaluate(pressureControl.StopCapturingFlowData());
                }
                catch (Exception e)
                {
                    // Task.Delay(...).Wait() rethrows as an AggregateException; the inner
                    // exception is kept so ErrorMessage names the real cause.
                    Error = e is AggregateException ? e.InnerException : e;
                }
                finally
                {
                    // Cleared on success and on failure alike, which makes MeasureCmd available
                    // again.
                    IsMeasuring = false;
                }
            });
        }

        private void Evaluate(IList<FlowMeasurementItem> items)
        {
            // Readings with a NaN flow are left out of the verdict, yet Measurements still lists
            // every captured item.
            var valid = items.Where(item => !double.IsNaN(item.Flow.ToMillibar())).ToList();
            Measurements = items;
            if (!valid.Any())
            {
                // With no valid reading nothing is decided: MaxFlow and IsLeakTight are null, and
                // only the verdict text says why.
                MaxFlow = null;
                IsLeakTight = null;
                Verdict = "No flow was measured";
                return;
            }
            // Ordering by magnitude keeps the sign: flows of +0.3 and -0.8 mbar give a MaxFlow of
            // -0.8 mbar.
            MaxFlow = valid.Select(item => item.Flow).OrderByDescending(flow => Math.Abs(flow.ToMillibar())).First();
            // The comparison is strictly under. With a 0.5 mbar threshold, -0.8 mbar gives 0.8 <
            // 0.5, which is false and means a leak. A flow of exactly 0.5 mbar also counts as a
            // leak.
            IsLeakTight = Math.Abs(MaxFlow.Value.ToMillibar()) < Threshold.ToMillibar();
            Verdict = IsLeakTight.Value
                ? "Leak tight: the flow stayed under " + Threshold.ToUnitString(Pressure.PressureUnits.Pascal)
                : "Leak: the flow reached " + MaxFlow.Value.ToUnitString(Pressure.PressureUnits.Pascal) + ", over " + Threshold.ToUnitString(Pressure.PressureUnits.Pascal);
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
