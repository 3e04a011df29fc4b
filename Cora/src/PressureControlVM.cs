using Lanlefen.Devices;
using Lanlefen.PressureItems;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using static Lanlefen.Pressure;

namespace Lanlefen
{
    public class PressureControlVM : IRangeVM, INotifyPropertyChanged, IDisposable, IErrorProvider, IPressureControl
    {

        #region Private Variables
        private bool isPCtrlInitializing;
        private IPressureControllerDriver pctrl;
        private IList<PressureItem> configuredPressureSets;
        private Task pollTask;
        private Action<IEnumerable<Point>> plottingAction;
        private Size plotSize;

        private const int MaxValues = 750;
        private const int Delay = 40;
        private const int MinDuration = 100;
        private const int RollingAverageCount = 3;
        private double[] pressureValues;
        private int pressureValuesCount; 
        private Point[] plotPoints;
        private int plotPointsCount;

        private TargetPressure pressureTarget;
        private PressureSwitch nextPressure;
        private bool isPlottingGraph;
        private Pressure latestPressure;
        private Pressure latestFlow;
        private Range<Pressure> range;
        private double appliedPressure;
        private QuantifiedValueType<float> pPressureGain;
        private QuantifiedValueType<float> iPressureGain;
        private QuantifiedValueType<float> pVacuumGain;
        private QuantifiedValueType<float> iVacuumGain;
        private Exception error;
        private bool isPCtrlRunning;
        private bool captureFlowData;
        private List<FlowMeasurementItem> flowData;
        private bool pressureSetsLoaded;
        #endregion
        public BannerBoxVM BannerBoxVM { get; private set; }
        public QuantifiedValuePressurePascal FlowLeakCheckThreshold { get; private set; }
        public PressureControlVM()
        {
            PressureSets = new ObservableCollection<PressureItem>();
            configuredPressureSets = new List<PressureItem>();
            this.IsPlottingGraph = true;

            PressureExportCmd = new DelegateCmd(OnPressureExport);
            ConnectCmd = new DelegateCmd(_ => BeginInitPCtrl());

            BannerBoxVM = new BannerBoxVM();
            // The scheduler is bound to the application dispatcher, so an Application must exist
            // when this VM is created.
            PressureScheduler = new PressureScheduler(this, Application.Current.Dispatcher);
            FlowLeakCheckThreshold = new QuantifiedValuePressurePascal("Flow Leak Check Threshold", Pressure.FromPascal(0));
        }

        #region Commands

        /// <summary>
        /// Represents a command to export captured pressure values to a CSV file
        /// </summary>
        public ICommand PressureExportCmd { get; }

        /// <summary>
        /// Represents a command to connect to the pressure controller driver
        /// </summary>
        public ICommand ConnectCmd { get; }

        #endregion Commands

        #region Public Properties
        /// <summary>
        /// Gets a bool value indicating whether the plotting task is running
        /// </summary>
        public bool IsPlottingGraph
        {
            get => isPlottingGraph;
            set
            {
                isPlottingGraph = value;
                NotifyPropertyChanged(nameof(IsPlottingGraph));
            }
        }

        /// <summary>
        /// Gets the latest measured pressure value
        /// </summary>
        public Pressure LatestPressure
        {
            get => latestPressure;
            private set
            {
                latestPressure = value;
                NotifyPropertyChanged(nameof(LatestPressure));
            }
        }

        /// <summary>
        /// Gets the latest measured flow value
        /// </summary>
        public Pressure LatestFlow
        {
            get => latestFlow;
            private set
            {
                latestFlow = value;
                NotifyPropertyChanged(nameof(LatestFlow));
            }
        }

        /// <summary>
        /// Indicates whether the pressure controller has a working flowsensor
        /// </summary>
        public bool FlowSensorSupported
        {
            get => pctrl != null && (pctrl.Features & PressureControllerFeatures.FlowSensor) == PressureControllerFeatures.FlowSensor;
        }

        /// <summary>
        /// Gets or sets the next pressure setting to apply
        /// </summary>
        public PressureSwitch NextPressure
        {
            get => nextPressure;
            set
            {
                nextPressure = value;
                NotifyPropertyChanged(nameof(NextPressure));
            }
        }

        /// <summary>
        /// Gets the maximum applicable pressure
        /// </summary>
        public double MaxPressure => Range.Max.ToMillibar();

        /// <summary>
        /// Gets the minimum applicable pressure
        /// </summary>
        public double MinPressure => Range.Min.ToMillibar();

        /// <summary>
        /// Gets or sets the applicable pressure range
        /// </summary>
        public Range<Pressure> Range
        {
            get => range;
            private set
            {
                // MinPressure, MaxPressure and PressureRange derive from Range, so they are
                // re-announced with it.
                range = value;
                NotifyPropertyChanged(nameof(Range));
                NotifyPropertyChanged(nameof(PressureRange));
                NotifyPropertyChanged(nameof(MinPressure));
                NotifyPropertyChanged(nameof(MaxPressure));
            }
        }

        internal Range<Time> DurationRange
        {
            get
            {
                var min = Time.FromMilliseconds(MinDuration);
                // The upper limit is effectively unbounded; only the 100 ms minimum constrains
                // durations.
                var  max = Time.FromMilliseconds(TimeSpan.MaxValue.TotalMilliseconds);
                return new Range<Time>(min, max);
            }
        }
        /// <summary>
        /// Gets or sets the pressure value applied on the pressure controller
        /// </summary>
        public double AppliedPressure
        {
            get => appliedPressure;
            set
            {
                // The setter never stores the value; appliedPressure is assigned only in
                // ApplyPressureTarget. A value equal to an existing SinglePressure preset is
                // applied as that preset item.
                var pressure = Pressure.FromMillibar(value);

                var preset = FindPressureItem(pressure);
                if (preset != null) PressureScheduler.Apply(preset);
                else PressureScheduler.Apply(pressure);
            }
        }

        /// <summary>
        /// Gets a value representing how much screenspace the ruler ticks and the
        /// plotted pressure values are occupying
        /// </summary>
        /// <remarks>
        /// A value of 0.6 will let the min and max pressure values only take up
        /// 20% of the available screenspace at the top and bottom.
        /// A margin factor of 1.0 will occupy the full available screenspace.
        /// </remarks>
        public double PressureMarginFactor => 0.9;

        private double PressureSpan
        {
            get => this.MaxPressure - this.MinPressure;
        }

        /// <summary>
        /// Gets the applicable pressure range
        /// </summary>
        public QuantifiedDisplayValue PressureRange => new QuantifiedDisplayValue("Pressure Range", this.Range);

        /// <summary>
        /// Gets or sets the pressure presets
        /// </summary>
        public ObservableCollection<PressureItem> PressureSets { get; private set; }

        /// <summary>
        /// Gets or sets the proportional pressure gain
        /// </summary>
        public QuantifiedValueType<float> PPressureGain
        {
            get => pPressureGain;
            private set
            {
                pPressureGain = value;
                NotifyPropertyChanged(nameof(PPressureGain));
            }
        }

        /// <summary>
        /// Gets or sets the integral pressure gain
        /// </summary>
        public QuantifiedValueType<float> IPressureGain
        {
            get => iPressureGain;
            private set
            {
                iPressureGain = value;
                NotifyPropertyChanged(nameof(IPressureGain));
            }
        }

        /// <summary>
        /// Gets or sets the proportional vacuum gain
        /// </summary>
        public QuantifiedValueType<float> PVacuumGain
        {
            get => pVacuumGain;
            private set
            {
                pVacuumGain = value;
                NotifyPropertyChanged(nameof(PVacuumGain));
            }
        }

        /// <summary>
        /// Gets or sets the integral vacuum gain
        /// </summary>
        public QuantifiedValueType<float> IVacuumGain
        {
            get => iVacuumGain;
            private set
            {
                iVacuumGain = value;
                NotifyPropertyChanged(nameof(IVacuumGain));
            }
        }

        /// <summary>
        /// Gets exception that happened in background task
        /// </summary>
        public Exception Error
        {
            get => error;
            private set
            {
                error = value;
                NotifyPropertyChanged(nameof(Error));
                NotifyPropertyChanged(nameof(HasError));
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the error field is filled with information
        /// </summary>
        public bool HasError => Error != null;

        /// <summary>
        /// Gets the value of the <see cref="Error"/> message property if available. null otherwise.
        /// </summary>
        public string ErrorMessage => Error?.Message;

        /// <summary>
        /// Initializes the Pressure Controller driver and sets up dispatching values to the instrument.
        /// </summary>
        public void BeginInitPCtrl()
        {
            // The lock and flag reject a second initialisation while one is pending. Clearing
            // IsPCtrlRunning makes any running poll loop exit.
            lock (this)
            {
                if (this.isPCtrlInitializing) throw new InvalidOperationException("Cannot initialize twice");
                IsPCtrlRunning = false;

                ThreadPool.QueueUserWorkItem(_ => InitPCtrl());
                this.isPCtrlInitializing = true;
            }
        }

        /// <summary>
        /// Indicates whether or not the pressure loop thread is running
        /// </summary>
        public bool IsPCtrlRunning
        {
            get => this.isPCtrlRunning;
            private set
            {
                this.isPCtrlRunning = value;
                NotifyPropertyChanged(nameof(IsPCtrlRunning));
            }
        }

        /// <summary>
        /// Gets the pressure scheduler instance
        /// </summary>
        public PressureScheduler PressureScheduler { get; set; }
        /// <summary>
        /// Sets the size of the plotting area on the view control
        /// </summary>
        /// <param name="size"><see cref="Size"/> to determine the plotting area</param>
        public void SetPlotSize(Size size)
        {
            plotSize = size;
            RebuildPoints();
        }

        /// <summary>
        /// Sets the plotting action used to plot pressure across the display
        /// </summary>
        /// <param name="update">An implementation of Action to be used in updating the pressure graph</param>
        public void SetPlottingAction(Action<IEnumerable<Point>> update)
        {
            this.plottingAction = update;
        }

        internal void Activate(PressureItem pressureSet)
        {
            PressureScheduler.Apply(pressureSet);
        }

        public void ApplyPressureTarget(Pressure value)
        {
            this.Range.EnsureIsWithinRange(value);
            // The poll loop picks up this target on its next iteration. The range check comes
            // first, so nothing is queued or stored for a value that fails it.
            Interlocked.Exchange(ref this.pressureTarget, new TargetPressure(value));
            appliedPressure = value.ToMillibar();
            // Invoke blocks the caller until the UI thread has raised the notification.
            Application.Current.Dispatcher.Invoke(() =>
            {
                NotifyPropertyChanged(nameof(AppliedPressure));

            });
        }

        public void SetPressureSetConfig(XmlDocument pressureSetConfig)
        {
            if (pressureSetConfig == null)
                return;
            configuredPressureSets = PressureItemSerializer.ReadFrom(pressureSetConfig);
        }

        public XmlDocument ReadPressureSetConfig()
        {
            // Until a connection fills PressureSets, the configured presets are kept as they are.
            return PressureItemSerializer.WriteToXml(pressureSetsLoaded ? PressureSets : configuredPressureSets);
        }

        #endregion

        #region private methods

        private PressureItem FindPressureItem(Pressure pressure)
        { 
            // Exact match only (CompareTo == 0), and only SinglePressure items are searched.
            // Returns null when nothing matches.
            return PressureSets.OfType<SinglePressure>().FirstOrDefault(item => item.Pressure.CompareTo(pressure) == 0);
        }

        private void InitPCtrl()
        {
            try
            {
                Error = null;

                // The poll loop of an earlier connection releases its driver when it ends, so it
                // is awaited first; a driver left without a poll loop is released here.
                pollTask?.Wait();
                pollTask = null;
                if (pctrl != null)
                {
                    pctrl.Disconnect();
                    pctrl.Dispose();
                    pctrl = null;
                }

                // Reset the sample history; RebuildPoints then pushes an empty graph.
                pressureValues = new double[MaxValues];
                pressureValuesCount = 0;
                RebuildPoints();

                pctrl = DllLoader.LoadDriver<IPressureControllerDriver>();
                try
                {
                    pctrl.Connect();
                }
                catch (Exception ex)
                {
                    // A failed connect is reported through Error without throwing. The finally
                    // block still clears the initialising flag so a retry is possible.
                    Error = ex;
                    return;
                }
                pctrl.Startup(OnAsyncErr);

                // The gains start from the controller's own; a change of one sends all four.
                float pPressure, iPressure, pVacuum, iVacuum;
                pctrl.GetControlLoopConfig(out pPressure, out iPressure, out pVacuum, out iVacuum);
                PPressureGain = CreateGain("P Pressure Gain", pPressure);
                IPressureGain = CreateGain("I Pressure Gain", iPressure);
                PVacuumGain = CreateGain("P Vacuum Gain", pVacuum);
                IVacuumGain = CreateGain("I Vacuum Gain", iVacuum);

                Range = pctrl.Range;

                // With no configured presets, default to range minimum, 0 mbar and range maximum.
                if (!configuredPressureSets.Any())
                {
                    configuredPressureSets.Add(new SinglePressure(Range.Min));
                    configuredPressureSets.Add(new SinglePressure(Pressure.FromMillibar(0)));
                    configuredPressureSets.Add(new SinglePressure(Range.Max));
                }

                // PressureSets is an ObservableCollection bound to the UI, so it is changed on the
                // UI thread. Items already present (IsSame) are skipped, so reconnecting adds no
                // duplicates.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //re-add the config items
                    var selector = new PressureItemSelector(Range, DurationRange);

                    var toadd = configuredPressureSets.Where(item => !PressureSets.Any(item.IsSame));
                    selector.CloneTo(toadd, PressureSets);
                    pressureSetsLoaded = true;
                });

                if (FlowSensorSupported)
                {
                    // A flow sensor that cannot be enabled fails initialisation through the outer
                    // catch.
                    if (!pctrl.EnableFlowSensor())
                        throw new DriverException("Flow sensor could not be enabled", "IPressureControllerDriver");
                }
                // Must be true before the poll task starts, because the loop exits as soon as it
                // reads false.
                IsPCtrlRunning = true;

                NotifyPropertyChanged(nameof(FlowSensorSupported));
                pollTask = Task.Run(PollPCtrl);
            }
            catch (Exception ex)
            {
                Error = ex;
                IsPCtrlRunning = false;
                return;
            }
            finally
            {
                isPCtrlInitializing = false;
            }
        }

        private void PollPCtrl()
        {
            Pressure pressure, measured, flow;
            Temperature temperature;
            double accrued = 0;
            int count = 0;

            try
            {
                while (IsPCtrlRunning)
                {

                    // Take and clear the pending target in one step. Only the newest target queued
                    // since the last loop is sent; earlier ones are dropped.
                    TargetPressure pt = Interlocked.Exchange(ref this.pressureTarget, null);
                    if (pt != null)
                        pctrl.SetPressure(pt.Value);

                    Thread.Sleep(Delay);

                    // Checked again after the sleep so a stop during the delay skips the driver
                    // reads.
                    if (!IsPCtrlRunning)
                        break;

                    pctrl.LoadCurrentPressure(out pressure, out measured, out _);
                    pctrl.LoadFlowDifferentialPressure(out flow, out temperature);

                    // Rolling average of the new sample and up to two previous ones, divided by
                    // the number of samples averaged. It is computed before the shift, so the new
                    // value is not counted twice. Example: stored 10 and 12 mbar, new 14 gives (10
                    // + 12 + 14) / 3 = 12 mbar; the very first sample is its own average.
                    var previousCount = Math.Min(RollingAverageCount - 1, pressureValuesCount);
                    var previousSum = pressureValues.Take(previousCount).Sum();
                    var avg = (previousSum + pressure.ToMillibar()) / (previousCount + 1);

                    // Shift the history one slot right so index 0 always holds the newest raw
                    // sample and the oldest drops off once MaxValues are stored. Array.Copy
                    // handles the overlapping source and target correctly.
                    Array.Copy(pressureValues, 0, pressureValues, 1, pressureValues.Length - 1);
                    pressureValues[0] = pressure.ToMillibar();

                    if (pressureValuesCount < pressureValues.Length)
                    {
                        pressureValuesCount++;
                    }


                    // LatestPressure and LatestFlow are published only on every 8th loop, since
                    // count must exceed 6 before it resets. That is at least 8 × Delay = 320 ms
                    // apart, which limits UI notifications.
                    if (count++ > 6)
                    {
                        LatestPressure = Pressure.FromMillibar(avg);
                        LatestFlow = flow;
                        count = 0;
                    }

                    // Each item pairs the raw, unaveraged pressure with the flow and the setpoint
                    // in effect at that moment.
                    if (captureFlowData)
                    {
                        flowData.Add(new FlowMeasurementItem(flow, pressure, Pressure.FromMillibar(appliedPressure)));
                    }

                    // accrued counts pixels per sample. Example: width 375 gives 0.5 px, so a
                    // point is plotted every second sample. Width 1500 gives 2 px, so a point is
                    // plotted every sample and older points move left 2 px.
                    accrued += (plotSize.Width / MaxValues);
                    if (accrued >= 1 && IsPlottingGraph)
                    {
                        //move old points.
                        var newpoint = ToUIPoint(plotSize.Width, avg);
                        
                        Array.Copy(plotPoints, 0, plotPoints, 1, plotPoints.Length - 1);
                        plotPoints[0] = newpoint;
                        if (plotPointsCount < plotPoints.Length) plotPointsCount++;

                        // Older points move left by the whole pixels accrued and stop at x = 0;
                        // the newest point sits at the right edge.
                        for (int i = 0; i < plotPoints.Length; i++)
                        {
                            var x = plotPoints[i].X - (int)accrued;
                            plotPoints[i].X = Math.Max(0, x);
                        }

                        var plot = plotPointsCount == plotPoints.Length ? plotPoints : plotPoints.Take(plotPointsCount).ToArray();

                        plottingAction.Invoke(plot);

                        accrued -= (int)accrued;
                    }
                }

                // Shutdown runs only when the loop exits normally. Disconnect and Dispose run on
                // every exit path, including after an error.
                pctrl.Shutdown();
            }
            catch (TaskCanceledException)
            {/*ignore*/}
            catch (Exception ex)
            {
                OnAsyncErr(ex);
            }
            finally
            {
                if (pctrl != null)
                {
                    pctrl.Disconnect();
                    pctrl.Dispose();
                    pctrl = null;
                }
            }
        }

        /// <summary>
        /// Captures individual pressure and flow values.
        /// </summary>
        public void StartCapturingFlowData()
        {
            // Each start begins a new list; the list returned by an earlier stop is left alone.
            flowData = new List<FlowMeasurementItem>();
            captureFlowData = true;
        }

        /// <summary>
        /// Converts the captured values to measurement items, contained 
        /// within a list.
        /// </summary>
        public List<FlowMeasurementItem> StopCapturingFlowData()
        {
            captureFlowData = false;
            return flowData;
        }

        /// <summary>
        /// Converts the current captured pressure values to plottable points
        /// </summary>
        private void RebuildPoints()
        {
            // At most one point per pixel and never more than MaxValues points.
            plotPoints = new Point[(int)Math.Min(plotSize.Width, MaxValues)];
            double accrued = 0;
            int count = 0;
            
            // Walks the stored raw samples from newest to oldest and places them from the right
            // edge leftwards, using the same pixels-per-sample step as the poll loop.
            for (int i = 0; i < pressureValuesCount; i++)
            {
                accrued += (plotSize.Width / MaxValues);
                if (accrued >= 1)
                {
                    accrued -= (int)accrued;
                    var newpoint = ToUIPoint(plotSize.Width - i * (plotSize.Width / MaxValues), pressureValues[i]);
                    plotPoints[count++] = newpoint;
                }
            }
            
            plotPointsCount = count;
            var plot = plotPoints.Take(plotPointsCount).ToArray();

            // The plotting action may not be set yet, for example when called during construction
            // or initialisation.
            plottingAction?.Invoke(plot);
        }

        private Point ToUIPoint(double width, double pressure)
        {
            // Maps pressure to y with higher pressure nearer the top, leaving (1 -
            // PressureMarginFactor) / 2 of the height free at each edge. Example: range 0–1000
            // mbar, height 200, factor 0.9, 750 mbar gives 200 × (250 × 0.9 / 1000 + 0.05) = 55.
            double y = plotSize.Height * (((MaxPressure - pressure) * PressureMarginFactor) / PressureSpan + (1 - PressureMarginFactor) / 2.0);
            return new Point((int)width, (int)y);
        }

        private void OnAsyncErr(Exception ex)
        {
            Error = ex;
            IsPCtrlRunning = false;
            // Background failures also stop the scheduler so no further setpoints are queued.
            PressureScheduler.Stop();
        }

        public void Dispose()
        {
            IsPCtrlRunning = false;
            // With a poll task, its finally block releases the driver; only a driver that never
            // got a poll loop is shut down here.
            if (pollTask == null && pctrl != null)
            {
                pctrl.Shutdown();
                pctrl.Disconnect();
                pctrl.Dispose();
                pctrl = null;
            }
            BannerBoxVM.Dispose();
        }

        private QuantifiedValueType<float> CreateGain(string title, float value)
        {
            var gain = new QuantifiedValueType<float>(title, value, null, SynchStrategies.None);
            gain.PropertyChanged += PID_SynchRequired;
            return gain;
        }

        private void PID_SynchRequired(object sender, PropertyChangedEventArgs e)
        {
            // Any gain change sends all four gains to the driver together.
            if(e.PropertyName == "QuantifiedValue")
                pctrl.SetControlLoopConfig(PPressureGain.QuantifiedValue, IPressureGain.QuantifiedValue, PVacuumGain.QuantifiedValue, IVacuumGain.QuantifiedValue);
        }

        #endregion private methods

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private class TargetPressure
        {
            public TargetPressure(Pressure value)
            {
                Value = value;
            }

            public Pressure Value
            { get; }
        }

        #region dispatched commands
        /// <summary>
        /// Opens a file dialog to choose the destination of captured pressure data to be saved.
        /// </summary>
        private void OnPressureExport(object parameter)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".csv",
                FileName = String.Format("pressure_{0}.csv", DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss")),
                Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            try
            {
                if ((bool)dlg.ShowDialog())
                {
                    using (var sw = new StreamWriter(dlg.FileName))
                    {
                        sw.WriteLine("# Pressure Values [mbar]");

                        // Raw samples are written newest first, one per line. ToString() uses the
                        // current culture, so the decimal separator follows the system settings.
                        for (int i = 0; i < pressureValuesCount; i++)
                        {
                            sw.WriteLine(pressureValues[i].ToString());
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(UI.P_ExportErrorMsg(dlg.FileName , ex.Message), UI.P_ExportErrorCaption, 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion dispatched commands
    }
}
