/*
 * Tests the main program assembly and its pressure items without a device. The tests cover the
 * compiled XAML resources, preset and duration round trips, range filtering of presets, the
 * pressure scheduler and flow measurement against an in-memory IPressureControl, camera and
 * cantilever code decoding, and error reporting of the barcode tool. Timed tests wait through
 * ManualResetEventSlim or SpinWait.SpinUntil with a timeout and assert on its result, so a hang
 * fails the test instead of blocking it. The test that changes the thread culture restores it in
 * finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using Lanlefen;
using Lanlefen.Drivers;
using Lanlefen.PressureItems;
using Xunit;

namespace Cora.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Opens the assembly's "&lt;name&gt;.g.resources" manifest resource, where WPF keeps
        /// compiled XAML as baml entries. It copies every entry's stream into a byte array keyed by
        /// the resource name, so a test can look up an entry such as "app.baml".
        /// </summary>
        private static Dictionary<string, byte[]> CompiledXaml(Assembly assembly)
        {
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            {
                return reader.Cast<DictionaryEntry>().ToDictionary(entry => (string)entry.Key, entry =>
                {
                    var bytes = new MemoryStream();
                    ((Stream)entry.Value).CopyTo(bytes);
                    return bytes.ToArray();
                });
            }
        }

        [Fact]
        public void AppFindsItsWindowAndTheDictionariesItMerges()
        {
            var program = CompiledXaml(typeof(BarcodeVM).Assembly);
            var library = CompiledXaml(typeof(BannerBoxVM).Assembly);
            // The regex picks each pack URI into the library out of the app's baml text. A path
            // such as "/Lanlefen;component/Styles/Colors.xaml" becomes "styles/colors.baml", the
            // key form used in the library's resources.
            var merged = Regex.Matches(Encoding.UTF8.GetString(program["app.baml"]), @"/Lanlefen;component/([\w/]+)\.xaml").Cast<Match>()
                .Select(m => m.Groups[1].Value.ToLowerInvariant() + ".baml").ToList();

            // Exactly two merged dictionaries are expected, and each must exist in the library, so
            // a renamed or moved dictionary fails here rather than at start-up.
            Assert.Equal(2, merged.Count);
            Assert.All(merged, name => Assert.True(library.ContainsKey(name), name));
            Assert.Contains("mainwindow.baml", program.Keys);
        }

        private static SinglePressure Single(double mbar, Time duration) => new SinglePressure(Pressure.FromMillibar(mbar)) { Duration = duration };

        [Fact]
        public void PresetsAreWrittenAndReadBack()
        {
            var sequence = new PressureSequence { Repetitions = 3 };
            sequence.Add(Single(50, Time.FromSeconds(2)));
            sequence.Add(Single(-20.5, DurationHelper.Infinity));
            // The presets mix a single pressure left at its default duration, a timed one with a
            // fractional mbar value, and a repeated sequence holding an infinite step, so the XML
            // round trip covers each of these shapes.
            var presets = new PressureItem[] { new SinglePressure(Pressure.FromMillibar(-800)), Single(12.5, Time.FromMilliseconds(400)), sequence };

            var read = PressureItemSerializer.ReadFrom(PressureItemSerializer.WriteToXml(presets));

            Assert.Equal(presets.Length, read.Count);
            Assert.All(presets.Zip(read, (written, back) => written.IsSame(back)), Assert.True);
            // read[2] is the sequence; its Duration must read back as infinite.
            Assert.True(DurationHelper.IsInfinite(read[2].Duration));
        }

        [Fact]
        public void DurationTextRoundTrips()
        {
            Time parsed;
            foreach (var duration in new[] { Time.FromMilliseconds(400), Time.FromSeconds(90), DurationHelper.Infinity })
            {
                // Each duration is printed, parsed and printed again; comparing the two strings
                // means only the precision the text shows must survive.
                Assert.True(DurationHelper.TryParse(DurationHelper.ToString(duration), out parsed));
                Assert.Equal(DurationHelper.ToString(duration), DurationHelper.ToString(parsed));
            }
            // Infinity has its own text "∞", which TryParse also accepts, as the loop above
            // checks.
            Assert.Equal("∞", DurationHelper.ToString(DurationHelper.Infinity));
            Assert.False(DurationHelper.TryParse("soon", out parsed));
            Assert.False(DurationHelper.TryParse("", out parsed));
        }

        [Fact]
        public void SelectorLeavesOutItemsOutsideTheRanges()
        {
            var selector = new PressureItemSelector(new Range<Pressure>(Pressure.FromMillibar(-200), Pressure.FromMillibar(200)),
                new Range<Time>(Time.FromMilliseconds(100), Time.FromSeconds(3600)));
            var tooHighInSequence = new PressureSequence();
            tooHighInSequence.Add(Single(10, Time.FromSeconds(1)));
            tooHighInSequence.Add(Single(500, Time.FromSeconds(1)));
            // Traced against the window of -200 to 200 mbar and 100 ms to 3600 s: 150 mbar held
            // indefinitely passes, so the time range does not reject infinity. -800 mbar is below
            // the pressure range, and 0 mbar for 10 ms is under the 100 ms minimum. The sequence
            // is dropped as a whole because of its 500 mbar step.
            var source = new PressureItem[] { Single(150, DurationHelper.Infinity), Single(-800, DurationHelper.Infinity), Single(0, Time.FromMilliseconds(10)), tooHighInSequence };
            var target = new List<PressureItem>();

            selector.CloneTo(source, target);

            Assert.True(source[0].IsSame(Assert.Single(target)));
            // CloneTo adds copies: the item equals the source by IsSame but is a different
            // instance.
            Assert.NotSame(source[0], target[0]);
        }

        /// <summary>
        /// Like the controller, its output follows a new target only some time after it is set;
        /// the flow is 0.5 Pa per mbar of output pressure.
        /// </summary>
        private class FakePressureControl : IPressureControl
        {
            /// <summary>
            /// For this long after ApplyPressureTarget, a started capture still sees the previous
            /// target as output.
            /// </summary>
            private static readonly TimeSpan Lag = TimeSpan.FromMilliseconds(100);
            /// <summary>
            /// previous and Target both start at 1000 mbar, so a reading taken before any target is
            /// set reports 1000 mbar.
            /// </summary>
            private Pressure previous = Pressure.FromMillibar(1000);
            private DateTime targetSet;
            private List<FlowMeasurementItem> readings = new List<FlowMeasurementItem>();

            public FakePressureControl() => PressureScheduler = new PressureScheduler(this, Dispatcher.CurrentDispatcher);

            public PressureScheduler PressureScheduler { get; }
            public Pressure Target { get; private set; } = Pressure.FromMillibar(1000);
            public void ApplyPressureTarget(Pressure value)
            {
                previous = Target;
                Target = value;
                targetSet = DateTime.Now;
            }
            /// <summary>
            /// Traced: an output of 100 mbar gives 50 Pa and -200 mbar gives -100 Pa, the values
            /// the flow measurement test expects.
            /// </summary>
            private void Read(Pressure output) => readings.Add(new FlowMeasurementItem(Pressure.FromPascal(output.ToMillibar() / 2), output, Target));
            public void StartCapturingFlowData()
            {
                // A new capture drops earlier readings. If the target changed less than Lag ago,
                // it first records a reading at the previous output, like a controller that has
                // not settled yet.
                readings = new List<FlowMeasurementItem>();
                if (DateTime.Now - targetSet < Lag) Read(previous);
            }
            public List<FlowMeasurementItem> StopCapturingFlowData()
            {
                // Stopping always adds one reading at the current target, so a capture returns one
                // or two readings.
                Read(Target);
                return readings;
            }
        }

        [Fact]
        public void HeldSequenceGoesOnWithNextAndItsHeldEndStartsNoTimer()
        {
            var control = new FakePressureControl();
            var scheduler = control.PressureScheduler;
            var sequence = new PressureSequence();
            sequence.Add(Single(100, Time.FromSeconds(2)));
            sequence.Add(Single(200, DurationHelper.Infinity));
            var pending = new ManualResetEventSlim();
            // The handler runs on any property change and sets pending only once NextPressure is
            // non-null.
            scheduler.PropertyChanged += (s, e) => { if (scheduler.NextPressure != null) pending.Set(); };

            scheduler.Apply(sequence);
            Assert.True(pending.Wait(5000));
            Assert.True(scheduler.CanSuspend);
            // Suspending holds the timed 100 mbar step: CanSuspend turns false, while the 200 mbar
            // step stays queued as the next pressure for a manual switch.
            scheduler.SuspendCmd.Execute(null);
            Assert.False(scheduler.CanSuspend);
            Assert.Equal(200, scheduler.NextPressure.Pressure.ToMillibar());

            scheduler.ApplyNextPressureCmd.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => control.Target.ToMillibar() == 200, 5000));
            // The 200 mbar step is infinite, so once it is applied there is no countdown to
            // suspend.
            Assert.False(scheduler.CanSuspend);
        }

        [Fact]
        public void NextMovesOnWithoutACountdownAndAnEndedCountdownStops()
        {
            var control = new FakePressureControl();
            var scheduler = control.PressureScheduler;
            var sequence = new PressureSequence();
            sequence.Add(Single(100, Time.FromMilliseconds(500)));
            sequence.Add(Single(200, Time.FromSeconds(2)));

            scheduler.Apply(sequence);
            Assert.True(SpinWait.SpinUntil(() => control.Target.ToMillibar() == 100, 5000));
            // With the first target applied, no next pressure is exposed, yet the Next command
            // below still advances to the 200 mbar step.
            Assert.Null(scheduler.NextPressure);
            scheduler.ApplyNextPressureCmd.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => control.Target.ToMillibar() == 200, 5000));

            // This switch's time is already past when its countdown starts; stopping the countdown
            // must leave DueTime null.
            var passed = new PressureSwitch(Pressure.FromMillibar(300), DateTime.Now);
            passed.StartCountdown(Dispatcher.CurrentDispatcher);
            passed.StopCountdown();
            Assert.Null(passed.DueTime);
        }

        [Fact]
        public void FlowMeasurementJudgesTheSettledFlowAgainstTheThreshold()
        {
            var control = new FakePressureControl();
            // Traced: 100 mbar gives a 50 Pa flow, which is within the 60 Pa threshold, so the
            // test expects leak-tight. -200 mbar gives -100 Pa, whose size exceeds 60, so it does
            // not. SettlingTime of 200 ms is longer than the fake's 100 ms Lag.
            var vm = new FlowMeasurementVM(control, Pressure.FromPascal(60)) { MeasurementDuration = Time.FromMilliseconds(1), SettlingTime = Time.FromMilliseconds(200), TestPressure = "100 mbar" };

            vm.Measure().Wait();
            Assert.Equal(50, vm.MaxFlow.Value.To(Pressure.PressureUnits.Pascal), 9);
            Assert.True(vm.IsLeakTight);

            vm.TestPressure = "-200 mbar";
            vm.Measure().Wait();
            Assert.Equal(-100, vm.MaxFlow.Value.To(Pressure.PressureUnits.Pascal), 9);
            Assert.False(vm.IsLeakTight);
        }

        [Fact]
        public void FavouriteCameraIsStoredAndNoneReadsBackAsNone()
        {
            var doc = new XmlDocument();
            var root = (XmlElement)doc.AppendChild(doc.CreateElement("FavoriteCamera"));
            // Writing null must read back as null rather than as an empty camera entry.
            CameraInfoSerializer.WriteToXml(doc, root, null);
            Assert.Null(CameraInfoSerializer.ReadFrom(root));

            CameraInfoSerializer.WriteToXml(doc, root, new CameraInfo(new IDSCameraInformation { SerialNumber = "4102", CameraID = 2 }));
            var read = CameraInfoSerializer.ReadFrom(root);
            Assert.Equal("4102", read.SerialNumber);
            Assert.Equal(2, read.CameraId);
            // A camera known only from stored XML is reported as not present.
            Assert.False(read.IsPresent);
        }

        private const string FullCode = "1<Vendor<http://127.0.0.1/c<1019<Probe A<0.5<120.25<30<1000<2000<1.5<2.5<";

        [Fact]
        public void CantileverCodeIsDecodedWhateverTheCulture()
        {
            var previous = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, so the asserted values 0.5, 120.25 and 2.5
                // come out right only if decoding ignores the current culture.
                foreach (var culture in new[] { CultureInfo.InvariantCulture, new CultureInfo("de-DE") })
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    var code = new CantileverBarcodeV1(Encoding.ASCII.GetBytes(FullCode));
                    Assert.Equal("Probe A", code.CantileverName);
                    Assert.Equal(1019u, code.CantileverId);
                    Assert.Equal(0.5, code.SpringConstant);
                    Assert.Equal(120.25, code.Length);
                    Assert.Equal(2.5, code.QLiquid);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void CantileverCodeMissingItsLastFieldNamesIt()
        {
            // Cutting off the last field "2.5<" leaves the code one field short, and the exception
            // message must name QLiquid.
            var truncated = FullCode.Substring(0, FullCode.Length - "2.5<".Length);
            var e = Assert.Throws<ArgumentException>(() => new CantileverBarcodeV1(Encoding.ASCII.GetBytes(truncated)));
            Assert.Contains("QLiquid", e.Message);
        }

        [Fact]
        public void BarcodeToolOnABadPortPublishesTheError()
        {
            var port = "/dev/no-such-port";
            var vm = new BarcodeVM { PortName = port };
            var failed = new ManualResetEventSlim();
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(BarcodeVM.HasError) && vm.HasError) failed.Set(); };

            // The failure is awaited through PropertyChanged on HasError with a 10 s timeout, not
            // checked right after showing the tool.
            vm.IsBarcodeToolShown = true;

            Assert.True(failed.Wait(10000));
            var first = vm.Error;
            Assert.False(string.IsNullOrEmpty(vm.ErrorMessage));

            failed.Reset();
            // Changing the port while the tool is shown tries the new name; its failure must
            // publish a new Error object, not keep the first one.
            vm.PortName = "/dev/no-such-port-2";

            Assert.True(failed.Wait(10000));
            Assert.NotSame(first, vm.Error);
            vm.Dispose();
        }
    }
}
