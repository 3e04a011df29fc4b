/*
 * Wraps an IDS camera driver's exposure, gain, gamma and auto or boost switches as quantified
 * values that can be listed, edited and captured in presets. LoadFrom builds each value from the
 * driver's current reading and range. Register then ties each value to the matching driver setter,
 * keeping the exposure handler in its own unregister list so UpdateExposureRange can replace just
 * that value. The displayed List is cached and rebuilt whenever either auto switch changes, and
 * exposure time or gain is shown only while its auto switch is Disabled. One quick setting exposes
 * exposure time in milliseconds and is enabled only while auto exposure is Disabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Linq;

namespace Lanlefen.Drivers
{
    internal class IDSVideoSettings : ICameraSettings, INotifyPropertyChanged, IHaveQuickSettings, IPresetSupport
    {
        // QV names
        protected const string QV_EXPOSURE_TIME = "Exposure Time";
        /// <summary>
        /// LoadFromPreset matches preset entries by these titles, so a preset entry whose title is
        /// none of them is ignored.
        /// </summary>
        protected const string QV_GAIN = "Gain";
        protected const string QV_GAMMA = "Gamma";
        protected const string QV_AUTO_EXPOSURE = "Auto Exposure";
        protected const string QV_AUTO_GAIN = "Auto Gain";
        protected const string QV_GAIN_BOOST = "Gain Boost";

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<QuickSettingsChangedArgs> QuickSettingsChanged;

        // Chosen naming of list and the sequence of items
        // should be alike in GenerateQVList() below.
        private IList<QuantifiedValue> list;
        /// <summary>
        /// Built on first read and cached until Invalidate clears it, so its contents reflect the
        /// auto switches as they were when it was last built.
        /// </summary>
        public IEnumerable<QuantifiedValue> List
        {
            get
            {
                if (list == null)
                {
                    list = GenerateQVList();
                }

                return list;
            }
        }

        // Settings
        internal QuantifiedValueTime ExposureTime { get; set; }
        internal QuantifiedValueType<int> Gain { get; set; }
        internal QuantifiedValueType<int> Gamma { get; set; }
        internal QuantifiedEnumNames<IDSVideoDriver.OnOff> AutoExposure { get; set; }
        internal QuantifiedEnumNames<IDSVideoDriver.OnOff> AutoGain { get; set; }
        internal QuantifiedEnumNames<IDSVideoDriver.OnOff> GainBoost { get; set; }
        /// <summary>
        /// Exposure-time handlers are kept apart from the others so UpdateExposureRange can detach
        /// and re-register that one value alone.
        /// </summary>
        private List<Action> unregisterExposureTimeActions;
        private List<Action> unregisterActions;
        private readonly IDSVideoDriver driver;
        private QuickSettingT<Time> quickExposure;


        /// <summary>
        /// Private, so instances come from LoadFrom. Each value starts from the driver's current
        /// reading and range, except gamma, which starts at the driver's default gamma constant.
        /// </summary>
        private IDSVideoSettings(IDSVideoDriver driver)
        {
            this.unregisterActions = new List<Action>();
            this.unregisterExposureTimeActions = new List<Action>();
            this.driver = driver;
            ExposureTime = new QuantifiedValueTime(QV_EXPOSURE_TIME, driver.Exposure, driver.ExposureRange, SynchStrategies.Asynchronous);
            Gain = new QuantifiedValueType<int>(QV_GAIN, driver.Gain, driver.GainRange, SynchStrategies.Asynchronous);
            Gamma = new QuantifiedValueType<int>(QV_GAMMA, IDSVideoDriver.IS_DEFAULT_GAMMA, driver.GammaRange, SynchStrategies.Asynchronous);
            AutoExposure = new QuantifiedEnumNames<IDSVideoDriver.OnOff>(QV_AUTO_EXPOSURE, driver.AutoExposure, SynchStrategies.Asynchronous);
            AutoGain = new QuantifiedEnumNames<IDSVideoDriver.OnOff>(QV_AUTO_GAIN, driver.AutoGain, SynchStrategies.Asynchronous);
            GainBoost = new QuantifiedEnumNames<IDSVideoDriver.OnOff>(QV_GAIN_BOOST, driver.GainBoost, SynchStrategies.Asynchronous);

            // Only the two auto switches are watched, because they alone change which values List
            // shows.
            AutoExposure.PropertyChanged += AutoExposure_PropertyChanged;
            AutoGain.PropertyChanged += AutoGain_PropertyChanged;

            var quickExposureRange = CalcQuickExposureRange(driver);

            // Create and initialize the quick setting for the exposure time; it should be disabled as long as the exposure is auto
            bool disabled = AutoExposure.GetValue() == IDSVideoDriver.OnOff.Disabled;
            // The quick setting converts Time to milliseconds and back, and works within the
            // narrowed range rather than the driver's full one.
            this.quickExposure = new QuickSettingT<Time>(ExposureTime, t => t.ToMilliseconds(), Time.FromMilliseconds, quickExposureRange, disabled);
        }

        /// <summary>
        /// Constrain the exposure range to more values that are useful in practice.
        /// </summary>
        private static Range<Time> CalcQuickExposureRange(IDSVideoDriver driver)
        {
            // Example: a driver range of 0.03 to 2000 ms gives 1 to 150 ms in 1 ms steps. A driver
            // maximum of 33.3 ms would stay 33.3 ms, since only values above 150 are cut.
            var minExposure = Time.FromMilliseconds(Math.Ceiling(driver.ExposureRange.Min.ToMilliseconds()));
            var maxExposure = Time.FromMilliseconds(Math.Min(150, driver.ExposureRange.Max.ToMilliseconds()));
            return new Range<Time>(minExposure, maxExposure, Time.FromMilliseconds(1));
        }

        /// <summary>
        /// State comes from the driver alone; nothing is read from stored XML.
        /// </summary>
        public static IDSVideoSettings LoadFrom(IDSVideoDriver driver)
        {
            return new IDSVideoSettings(driver);
        }

        /// <summary>
        /// Edits reach the camera only after this runs. A driver of any other type throws
        /// ArgumentException before any handler is registered.
        /// </summary>
        public void Register(IVideoDriver driver)
        {
            var idsDriver = driver as IDSVideoDriver;
            if (idsDriver == null)
                throw new ArgumentException("Driver " + driver + " is not of type " + typeof(IDSVideoDriver));

            SettingsHelper.RegisterSyncHandler(AutoExposure, idsDriver.SetAutoExposure, unregisterActions);
            // Exposure goes into its own list so UpdateExposureRange can drop its handler without
            // touching the others.
            SettingsHelper.RegisterSyncHandler(ExposureTime, idsDriver.SetExposure, unregisterExposureTimeActions);

            SettingsHelper.RegisterSyncHandler(AutoGain, idsDriver.SetAutoGain, unregisterActions);
            SettingsHelper.RegisterSyncHandler(Gain, idsDriver.SetGain, unregisterActions);
            SettingsHelper.RegisterSyncHandler(GainBoost, idsDriver.SetGainBoost, unregisterActions);

            SettingsHelper.RegisterSyncHandler(Gamma, idsDriver.SetGamma, unregisterActions);
        }

        public void WriteXml(XmlWriter writer, DriverSettingsType type)
        {
            // Ex settings are not stored persistently, since they are (for now) for automatic corrections only.
        }

        /// <summary>
        /// Always false, so these settings never report a change to the global configuration.
        /// </summary>
        public bool GlobalConfigChanged
        {
            get { return false; }
        }

        /// <summary>
        /// Yields at most one entry, the exposure quick setting.
        /// </summary>
        public IEnumerable<QuickSetting> QuickSettings
        {
            get
            {
                if (quickExposure != null)
                    yield return quickExposure;
            }
        }

        public IDriverPreset CreatePreset()
        {
            // The preset is built from List, so a value hidden by its auto switch is left out of
            // it.
            return new IDSVideoPreset(DriverPreset.PropertiesToDisplayList(List));
        }

        public bool CanApply(IDriverPreset preset)
        {
            return preset is IDSVideoPreset;
        }

        public Task BeginApply(IDriverPreset preset)
        {
            var idsPreset = preset as IDSVideoPreset;
            if (idsPreset == null)
            {
                throw new InvalidOperationException(string.Format("Cannot apply presets of type {0} to driver type {1}", preset.GetType(), driver.GetType()));
            }
            // Runs on a pool thread and blocks there until the driver's asynchronous result
            // signals; the task then completes with no result and no timeout.
            return Task.Run(() => driver.ApplyPreset(idsPreset).AsyncWaitHandle.WaitOne());
        }

        // ICameraSettings implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // reads video settings from driver (preset) settings
            // so far nothing is read from presets. so: do nothing
        }

        public void WriteXml(XmlWriter writer)
        {
            // do nothing
        }

        /// <summary>
        /// Entries are applied in the preset's order, each through a blocking set, so by the time
        /// this returns every matching value has been set.
        /// </summary>
        internal void LoadFromPreset(IDSVideoPreset idsPreset)
        {
            foreach (var qv in idsPreset.DisplayList)
            {
                switch (qv.Title)
                {
                    case QV_EXPOSURE_TIME:
                        ExposureTime.BlockingSetFrom(qv.Value, -1);
                        break;
                    case QV_GAIN:
                        Gain.BlockingSetFrom(qv.Value, -1);
                        break;
                    case QV_GAMMA:
                        Gamma.BlockingSetFrom(qv.Value, -1);
                        break;
                    case QV_AUTO_EXPOSURE:
                        AutoExposure.BlockingSetFrom(qv.Value, -1);
                        break;
                    case QV_AUTO_GAIN:
                        AutoGain.BlockingSetFrom(qv.Value, -1);
                        break;
                    case QV_GAIN_BOOST:
                        GainBoost.BlockingSetFrom(qv.Value, -1);
                        break;
                }
            }
        }

        private void Invalidate()
        {
            // The cached list is dropped so the next read of List rebuilds it with the current auto
            // settings, whether or not a handler is attached.
            list = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("List"));
        }
        /// <summary>
        /// Reacts only to SelectedValue changes. The quick exposure is enabled exactly when auto
        /// exposure is Disabled, and then List is rebuilt so exposure time appears or disappears.
        /// </summary>
        private void AutoExposure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedValue")
            {
                quickExposure.IsEnabled = (AutoExposure.GetValue() == IDSVideoDriver.OnOff.Disabled);
                Invalidate();
            }
        }

        private void AutoGain_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedValue")
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Order is auto exposure, exposure time, auto gain, gain, gain boost, gamma. With both
        /// auto switches on something other than Disabled, only the four switch and gamma values
        /// remain.
        /// </summary>
        private IList<QuantifiedValue> GenerateQVList()
        {
            var values = new List<QuantifiedValue>();

            if (AutoExposure != null)
            {
                values.Add(AutoExposure);
            }
            if (ExposureTime != null)
            {
                // The selected name is compared with the enum member's name, so exposure time is
                // listed only when the switch reads exactly Disabled.
                if (AutoExposure == null || AutoExposure.SelectedValue == IDSVideoDriver.OnOff.Disabled.ToString())
                {
                    values.Add(ExposureTime);
                }
            }
            if (AutoGain != null)
            {
                values.Add(AutoGain);
            }
            if (Gain != null)
            {
                if (AutoGain == null || AutoGain.SelectedValue == IDSVideoDriver.OnOff.Disabled.ToString())
                {
                    values.Add(Gain);
                }
            }
            if (GainBoost != null)
            {
                values.Add(GainBoost);
            }
            if (Gamma != null)
            {
                values.Add(Gamma);
            }
            return values;
        }

        /// <summary>
        /// Replaces the exposure value with one built from the driver's current exposure and range.
        /// The old value's handlers are detached first, so it no longer drives the camera.
        /// </summary>
        internal void UpdateExposureRange()
        {
            foreach (var action in unregisterExposureTimeActions)
            {
                action();
            }
            // Clearing keeps a later call from running the same unregister actions a second time.
            unregisterExposureTimeActions.Clear();
            ExposureTime = new QuantifiedValueTime(QV_EXPOSURE_TIME, driver.Exposure, driver.ExposureRange, SynchStrategies.Asynchronous);
            SettingsHelper.RegisterSyncHandler(ExposureTime, driver.SetExposure, unregisterExposureTimeActions);

            // Rebind the QuickSetting tied to the exposure time.
            this.quickExposure.Rebind(ExposureTime, CalcQuickExposureRange(driver));
            // The cached List still holds the old exposure value, so it must be rebuilt to expose
            // the new one.
            Invalidate();
        }
    }
}
