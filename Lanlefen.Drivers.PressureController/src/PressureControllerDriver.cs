using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;

namespace Lanlefen.Drivers
{
    /// <summary>
    /// Driver for communication to the ZalneVik firmware.
    /// </summary>
    public class PressureControllerDriver : IPressureControllerDriver
    {
        internal enum BootCommands
        {
            GetStatus = 0x00,
            StartWriteFirmware = 0x10,
            WriteFirmwareRecord = 0x11,
            EndWriteFirmware = 0x12,
            Boot = 0x20,
            ReadInfo = 0x21
        }

        protected enum Commands : byte
        {
            /// <returns>Firmware status</returns>
            GetStatus = 0x00,

            /// <summary>
            /// Request reboot into bootloader mode
            /// </summary>
            Shutdown = 0x40,
            /// <summary>
            /// Set the pressure speed. 
            /// Allowed values are between 1 and 20 in mbar/s
            /// Default is 1
            /// </summary>
            SetSpeed = 0x41,
            /// <summary>
            /// Get the pressure speed
            /// </summary>
            GetSpeed = 0x42,
            /// <summary>
            /// Set the pressure boundaries used by the firmware
            /// </summary>
            SetBounds = 0x43,
            /// <summary>
            /// Get the pressure boundaries
            /// </summary>
            GetBounds = 0x44,
            /// <summary>
            /// Changes to new pressure directly without changing gradually
            /// Overwrites speed setting
            /// </summary>
            ApplyPressure = 0x45,
            /// <summary>
            /// Does not have any Effect on the pressure
            /// </summary>
            BuildPressure = 0x46,
            /// <summary>
            /// Reads the actual pressure values in mbar: zero of pressure and vacuum are set during sensor calibration
            /// <returns>4 bytes match up, 4 bytes reservoir pressure, 4 bytes reservoir vacuum in [mbar] as single</returns>
            /// </summary>
            ReadPressure = 0x47,
            /// <summary>
            /// Computes the flow rate.
            /// </summary>
            Compute = 0x48,
            /// <summary>
            /// 2 Bytes Hardware Revision, 2 Bytes Firmware Revision
            /// </summary>
            GetRevision = 0x49,
            /// <summary>
            /// Writes PID-Controller Parameters into device. Input parameters: P&I Value for Pressure, P&I Value for Vacuum in single precision
            /// Boundaries for values have been defined
            /// </summary>
            SetPIDParams = 0x4B,
            ReadSensorConfig = 0x51,
            GetPIDParams = 0x52,
            EnableFlowSensor = 0x53,
            ReadFlowSensor = 0x54,
            GetSerial = 0x55,
            /// <summary>
            /// Enables and disables pressure control loop
            /// </summary>
            EnablePressureRegulation = 0x56
        }

        internal enum Answers : byte
        {
            ErrorMessage = 0x01,
            PerformanceTestData = 0x37,
            ReadPressure = 0x47
        }

        internal enum FirmwareStatus : byte
        {
            // bootloader mode
            BootloaderRunning = 0x10,
            BootloaderError = 0x11,
            BootloaderInvalidFw = 0x12,
            BootloaderWritingFw = 0x13,

            // normal mode
            ApplicationRunning = 0x20,
            ApplicationError = 0x21,
            HardwareError = 0x22,
        }

        internal enum SetupCommands : byte
        {
            WriteEEPROM = 0x31,

            // Hardware Tests are possible after calling checkFirmware && checkSensor(from StartupSequence)
            CalibrateSensors = 0x32,
            CalibrateDrainValves = 0x33,
            /// <summary>
            /// uses 20 bar release valve to vacuum => no risk of overpressure
            /// </summary>
            MeasureDrainValves = 0x3B,
            /// <summary>
            /// not supposed to be called
            /// switches all pressures and vacuums on for 10sec
            /// </summary>
            ComponentTest = 0x34,
            /// <summary>
            /// 5 Minutes!
            /// pressure-check on reservoirs 
            /// </summary>
            AirTightnessTest = 0x35,
            /// <summary>
            /// should only be called in a factory test situation
            /// full performance test for pressure and vacuum 
            /// </summary>
            PerformanceTest = 0x36
        }

        /// <summary>
        /// Represents the number of measurements used to calculate the rolling average
        /// </summary>
        internal const int ROLLING_AVG_COUNT = 3;
        /// <summary>
        /// Reply timeout for every command, in milliseconds.
        /// </summary>
        internal const int COMMUNICATION_TIMEOUT = 1000;

        internal const string FIRMWARE_GUID_FORMAT = "D";
        internal const string EXCEPTION_DRIVER_NAME = "ZalneVik";

        private const ushort PRESSURE_READ_DELAY = 96;

        protected ushort firmwareRevision;

        private ushort hardwareRevision;
        private FirmwareStatus? firmwareStatus;

        private bool disposed;
        private bool pollPressure;
        /// <summary>
        /// Gets set to true before sending shutdown-command, hence background tasks stop although polling tryout does not fail
        /// </summary>
        private bool shuttingDown;

        private Protocol protocol;
        private Pressure targetPressure;
        private readonly ILog logger;
        private Action<Exception> asyncErrorReporter;
        private readonly object pressureCommLock;

        private StreamDataAcquisitionFS pressureHistoryRaw;
        private StreamDataAcquisitionFS pressureReservoirHistoryRaw;
        private StreamDataAcquisitionFS vacuumReservoirHistoryRaw;

        public PressureControllerDriver()
        {
            pressureCommLock = new object();

            logger = LogManager.GetLogger(typeof(PressureControllerDriver));
        }

        /// <summary>
        /// Range for the pressure. This range is based on the connected hardware and may change after subsequent connects to a device.
        /// </summary>
        public Range<Pressure> Range { get; private set; }

        public Range<float> PressureReservoirRange { get; private set; }
        public Range<float> VacuumReservoirRange { get; private set; }

        public StreamDataAcquisitionFS PressureHistory { get; private set; }
        public StreamDataAcquisitionFS PressureReservoirHistory { get; private set; }
        public StreamDataAcquisitionFS VacuumReservoirHistory { get; private set; }

        public PressureControllerFeatures Features { get; private set; }
        internal Protocol Protocol
        {
            get
            {
                return protocol;
            }
        }

        public virtual void Connect()
        {
            InitProtocol();

            // save calling of initApplicationMode
            firmwareStatus = GetFirmwareStatus();
            // In bootloader mode the hardware info, range and bounds are not read yet. Startup
            // reads them after Boot.
            if (firmwareStatus == FirmwareStatus.ApplicationRunning)
            {
                InitApplicationMode();
            }
        }

        /// <summary>
        /// Starts the device. After reading driver and device information there is no more need to use <code>readHwInformation()</code>
        /// The application mode is initialized during this step
        /// </summary>
        /// <exception cref="DriverException">When device has not been connected before or device was not in bootloader state.</exception>
        public virtual void Startup(Action<Exception> asyncErrorReporter)
        {
            // Connect must have run first, since it is what sets the firmware status.
            if (firmwareStatus == null)
            {
                throw new DriverException("Device must be connected before it can be started", EXCEPTION_DRIVER_NAME);
            }

            switch (firmwareStatus.Value)
            {
                case FirmwareStatus.BootloaderRunning:
                    Boot();
                    InitApplicationMode();
                    StartPollingPressure(asyncErrorReporter);
                    break;
                case FirmwareStatus.ApplicationRunning:
                    StartPollingPressure(asyncErrorReporter);
                    break;
                default:
                    throw new InitializationException("Device was in unexpected firmware state: " + firmwareStatus.Value, EXCEPTION_DRIVER_NAME);
            }
        }

        public virtual void Shutdown()
        {
            // A device that was never connected makes this a no-op. A connected device that is not
            // in application mode throws.
            if (firmwareStatus == null)
            {
                return;
            }
            if (firmwareStatus != FirmwareStatus.ApplicationRunning)
            {
                throw new DriverException("Device must be started before it can be shut down", EXCEPTION_DRIVER_NAME);
            }

            // This is set before sending so the poll thread, whose read fails once the device
            // drops into the bootloader, stops without reporting an error.
            shuttingDown = true;
            // Shutdown and Boot are sent without waiting for a reply, since the device resets
            // instead of answering.
            Send(Commands.Shutdown);
            Disconnect();
        }

        /// <summary>
        /// As of version 0.0.21 this takes about 4s to bring the controller back into the original mode
        /// </summary>
        public void Reboot()
        {
            Shutdown();
            // Waits 4 s for the device to come back, then reconnects. After a reboot the device is
            // expected in bootloader mode.
            Thread.Sleep(4000);

            Connect();
            if (firmwareStatus != FirmwareStatus.BootloaderRunning)
            {
                throw new DriverException("Error while shutting down", EXCEPTION_DRIVER_NAME);
            }
        }

        public virtual void Disconnect()
        {
            // Clearing pollPressure lets the poll loop exit. Clearing firmwareStatus makes Startup
            // and ReadRevisionNumbers require a new Connect.
            pollPressure = false;
            firmwareStatus = null;

            if (protocol != null)
            {
                protocol.Close();

                protocol = null;
            }
        }

        /// <summary>
        /// Reads the pressure from the sensors of the device
        /// </summary>
        public void LoadCurrentPressure(out Pressure currentPressure, out Pressure currentPressureReservoir, out Pressure currentVacuumReservoir)
        {
            byte[] result;
            Pressure target;
            // This lock is shared with SetPressure, so the poll thread's reads and a caller's
            // ApplyPressure never interleave on the protocol, and the target read with the reply
            // is the one it answers.
            lock (pressureCommLock)
            {
                result = SendReceive(Commands.ReadPressure);
                target = targetPressure;
            }

            var offset = 4;
            // The pressure actually being applied sits at a different place in the reply depending
            // on the sign of the last target sent. A target of 0 mbar or above reads offset 4, and
            // a negative target reads offset 12. With a negative target the reply must therefore
            // hold at least 16 bytes.
            if (target.ToMillibar() < 0)
                offset = 12;
            var pressureFloat = BitConverter.ToSingle(result, offset);

            // The reservoir values use fixed offsets, 0 and 8, whatever the target sign. So the
            // 4-byte slot at 4 or 12 that is not picked is ignored.
            var pressureReservoirFloat = BitConverter.ToSingle(result, 0);
            var vacuumReservoirFloat = BitConverter.ToSingle(result, 8);

            currentPressure = Pressure.FromMillibar(pressureFloat);
            currentPressureReservoir = Pressure.FromMillibar(pressureReservoirFloat);
            currentVacuumReservoir = Pressure.FromMillibar(vacuumReservoirFloat);
        }

        public void SetPressure(Pressure newPressure)
        {
            logger.Debug("Setting pressure " + newPressure);

            // check the given new desired pressure for bounds according to the current pressure pump info
            Range.EnsureIsWithinRange(newPressure);

            // The device takes the target as a 4-byte single in mbar.
            byte[] data = BitConverter.GetBytes((float)newPressure.ToMillibar());
            lock (pressureCommLock)
            {
                SendReceive(Commands.ApplyPressure, data);
                // The target is updated only after the device has accepted it, and inside the same
                // lock as the read. If ApplyPressure throws, the old target and its read offset
                // stay in effect.
                targetPressure = newPressure;
            }
        }

        public void ReleasePressure()
        {
            // A target of 0 mbar also switches LoadCurrentPressure back to offset 4.
            SetPressure(Pressure.FromMillibar(0));
        }

        public int GetCalibration(string mode, int index)
        {
            byte[] indexBytes = BitConverter.GetBytes(index);
            byte[] modeBytes = Encoding.ASCII.GetBytes(mode);

            // Payload is the 4-byte index followed directly by the ASCII mode bytes, with no
            // length or terminator. The first 4 reply bytes are read as an Int32.
            byte[] data = indexBytes.Concat(modeBytes).ToArray();

            byte[] result = SendReceive(Commands.Compute, data);
            return BitConverter.ToInt32(result, 0);
        }

        public void SetControlLoopConfig(float pPressure, float iPressure, float pVacuum, float iVacuum)
        {
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(pPressure));
            data.AddRange(BitConverter.GetBytes(iPressure));
            data.AddRange(BitConverter.GetBytes(pVacuum));
            data.AddRange(BitConverter.GetBytes(iVacuum));

            SendReceive(Commands.SetPIDParams, data.ToArray());
        }

        public void GetControlLoopConfig(out float pPressure, out float iPressure, out float pVacuum, out float iVacuum)
        {
            byte[] data;
            try
            {
                data = SendReceive(Commands.GetPIDParams);
            }
            catch (DriverException e)
            {
                // Wrapped so callers see which request failed. The original error is kept as the
                // inner exception.
                throw new DriverException("The PID values cannot be read", EXCEPTION_DRIVER_NAME, e);
            }

            pPressure = BitConverter.ToSingle(data, 0);
            iPressure = BitConverter.ToSingle(data, 4);
            pVacuum = BitConverter.ToSingle(data, 8);
            iVacuum = BitConverter.ToSingle(data, 12);
        }

        /// <returns>Whether the enabling of the flow sensor was successful</returns>
        public bool EnableFlowSensor()
        {
            // If enabling fails, the sensor is disabled and enabled once more. False is returned
            // if either of those steps fails.
            if (!EnableFlowSensor(true))
            {
                if (!EnableFlowSensor(false) || !EnableFlowSensor(true))
                    return false;
            }

            return true;
        }

        public bool DisableFlowSensor()
        {
            return EnableFlowSensor(false);
        }

        /// <returns>The read pressure is only valid if the call returns true</returns>
        public bool LoadFlowDifferentialPressure(out Pressure differentialPressure, out Temperature temperature)
        {
            // Firmware below revision 24 has no flow sensor. This returns NaN and false instead of
            // throwing, unlike EnableFlowSensor.
            if(firmwareRevision < 24)
            {
                differentialPressure = Pressure.FromMillibar(double.NaN);
                temperature = Temperature.FromCelsius(double.NaN);
                return false;
            }

            var result = SendReceive(Commands.ReadFlowSensor);
            var deltaPressure = BitConverter.ToSingle(result, 0);

            // The differential pressure arrives in Pascal, not mbar. Only it decides validity; the
            // temperature at offset 4 is not checked.
            differentialPressure = Pressure.FromPascal(deltaPressure);

            temperature = Temperature.FromCelsius(BitConverter.ToSingle(result, 4));

            return !float.IsNaN(deltaPressure);
        }

        public Guid ReadSerialNumber()
        {
            var data = SendReceive(Commands.GetSerial);

            // 36 ASCII characters is the "D" GUID form: 32 hex digits plus 4 hyphens.
            if (data.Length != 36)
            {
                throw new DriverException("Unexpected length of serial number", EXCEPTION_DRIVER_NAME);
            }
            
            return Guid.ParseExact(Encoding.ASCII.GetString(data), FIRMWARE_GUID_FORMAT);
        }

        public void ReadRevisionNumbers(out ushort hardwareRevision, out ushort firmwareRevision)
        {
            if (firmwareStatus == null)
            {
                throw new DriverException("Device is not connected", EXCEPTION_DRIVER_NAME);
            }
            // Revisions are queried from the device again on every call.
            ReadHwInfo();

            hardwareRevision = this.hardwareRevision;
            firmwareRevision = this.firmwareRevision;
        }

        internal void InitProtocol()
        {
            protocol = new Protocol();
            protocol.Open();
        }

        internal FirmwareStatus GetFirmwareStatus()
        {
            var result = SendReceive(Commands.GetStatus);
            return GetFirmwareStatus(result);
        }

        internal void Boot()
        {
            Send(BootCommands.Boot);

            // clients needs to open new connection after boot was confirmed
            protocol.Close();

            // After boot the application gets also soft reset, allow some delay for the device and its USB stack to reset
            Thread.Sleep(2800);
            InitProtocol();

            firmwareStatus = GetFirmwareStatus();
            if (firmwareStatus != FirmwareStatus.ApplicationRunning)
            {
                throw new InitializationException("Error while booting device", EXCEPTION_DRIVER_NAME);
            }
        }

        internal void InitApplicationMode()
        {
            ReadHwInfo();
            InitializeRange();
            InitializeBounds();
        }

        private void StartPollingPressure(Action<Exception> asyncErrorReporter)
        {
            // Cleared again so that a restart after Shutdown reports poll failures.
            shuttingDown = false;
            this.asyncErrorReporter = asyncErrorReporter;
            pollPressure = true;

            // 1000 / 96 ≈ 10.42 samples per second, used for both the raw and the smoothed
            // buffers.
            const double pressureLogFrequency = 1000d / PRESSURE_READ_DELAY;

            pressureHistoryRaw = new StreamDataAcquisitionFS(pressureLogFrequency, 200);
            PressureHistory = new StreamDataAcquisitionFS(pressureLogFrequency, 200);

            pressureReservoirHistoryRaw = new StreamDataAcquisitionFS(pressureLogFrequency, 100);
            PressureReservoirHistory = new StreamDataAcquisitionFS(pressureLogFrequency, 100);

            vacuumReservoirHistoryRaw = new StreamDataAcquisitionFS(pressureLogFrequency, 100);
            VacuumReservoirHistory = new StreamDataAcquisitionFS(pressureLogFrequency, 100);

            // Polling runs on a thread-pool thread and stops after its current cycle once
            // pollPressure is cleared.
            ThreadPool.QueueUserWorkItem(_ => ObservePressure());
        }

        private bool EnableFlowSensor(bool enable)
        {
            if (firmwareRevision < 24)
                throw new DriverException("The current firmware version does not support the flow sensor, please check the driver features first", EXCEPTION_DRIVER_NAME);

            var response = SendReceive(Commands.EnableFlowSensor, BitConverter.GetBytes(enable));

            logger.Debug(BitConverter.ToBoolean(response, 0) ? 
                string.Format("{0} flow sensor", enable ? "enabled" : "disabled") : 
                string.Format("failed to {0} flow sensor", enable ? "enable" : "disable"));

            return BitConverter.ToBoolean(response, 0);
        }

        private void ReadHwInfo()
        {
            byte[] result;

            // Callers must ensure firmwareStatus is set. Bootloader and application mode use
            // different commands for the same 2 + 2 byte revision reply.
            switch (firmwareStatus.Value)
            {
                case FirmwareStatus.ApplicationRunning:
                    result = SendReceive(Commands.GetRevision);
                    break;
                case FirmwareStatus.BootloaderRunning:
                    result = SendReceive(BootCommands.ReadInfo, new byte[0]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("firmwareStatus");
            }

            if (result.Length < 4)
            {
                throw new InitializationException("Expected response length", EXCEPTION_DRIVER_NAME);
            }

            hardwareRevision = BitConverter.ToUInt16(result, 0);
            firmwareRevision = BitConverter.ToUInt16(result, 2);

            // enable flow sensor if supported
            if(firmwareRevision >= 24)
                Features |= PressureControllerFeatures.FlowSensor;           
        }

        private void InitializeRange()
        {

            // Firmware 0x0015 (21) and later report the sensor type in exactly 2 bytes. Type 2
            // gives ±200 mbar, while type 1 and unknown types give −800 to 1000 mbar.
            if (firmwareRevision >= 0x0015)
            {
                var result = SendReceive(Commands.ReadSensorConfig);
                if (result.Length != 2)
                {
                    throw new InitializationException("Unexpected response length", EXCEPTION_DRIVER_NAME);
                }

                var type = BitConverter.ToUInt16(result, 0);

                switch (type)
                {
                    case 0x01:
                        Range = new Range<Pressure>(Pressure.FromMillibar(-1000 * 0.8), Pressure.FromMillibar(1000 * 1.0));
                        break;
                    case 0x02:
                        Range = new Range<Pressure>(Pressure.FromMillibar(-200), Pressure.FromMillibar(200));
                        break;
                    default:
                        // Fallback
                        Range = new Range<Pressure>(Pressure.FromMillibar(-1000 * 0.8), Pressure.FromMillibar(1000 * 1.0));
                        break;
                }
            }
            else
            {
                // -800 mbar to 1000 mbar  default range with standard sensor
                Range = new Range<Pressure>(Pressure.FromMillibar(-1000 * 0.8), Pressure.FromMillibar(1000 * 1));
            }
        }

        private void InitializeBounds()
        {
            var result = SendReceive(Commands.GetBounds);   // command to get the pressure bounds from the device

            // Reply layout is four singles: reservoir low/high at 0 and 4, then match low/high at
            // 8 and 12.
            var reservoirLow = BitConverter.ToSingle(result, 0);
            var reservoirHigh = BitConverter.ToSingle(result, 4);

            var matchLow = BitConverter.ToSingle(result, 8);
            var matchHigh = BitConverter.ToSingle(result, 12);

            PressureReservoirRange = new Range<float>(reservoirLow, reservoirHigh);
            VacuumReservoirRange = new Range<float>(matchLow, matchHigh);
        }

        private void ObservePressure()
        {
            logger.Debug("Start to observe active pressure");

            try
            {
                while (pollPressure)
                {
                    Pressure activePressure, reservoirPressure, vacuumPressure;
                    LoadCurrentPressure(out activePressure, out reservoirPressure, out vacuumPressure);

                    // update the history's for export
                    pressureHistoryRaw.Add(activePressure.ToMillibar());
                    pressureReservoirHistoryRaw.Add(reservoirPressure.ToMillibar());
                    vacuumReservoirHistoryRaw.Add(vacuumPressure.ToMillibar());

                    // Each smoothed sample is the mean of up to the last 3 raw samples. Math.Min
                    // keeps the request within what exists, so the first value averages only
                    // itself. Example: raw 10, 12, 14, 16 gives a smoothed 16th-step value of (12
                    // + 14 + 16) / 3 = 14.
                    PressureHistory.Add(
                        pressureHistoryRaw.GetLatestValues(Math.Min(ROLLING_AVG_COUNT, pressureHistoryRaw.Count)).Average());

                    PressureReservoirHistory.Add(
                        pressureReservoirHistoryRaw.GetLatestValues(Math.Min(ROLLING_AVG_COUNT, pressureReservoirHistoryRaw.Count)).Average());

                    VacuumReservoirHistory.Add(
                        vacuumReservoirHistoryRaw.GetLatestValues(Math.Min(ROLLING_AVG_COUNT, vacuumReservoirHistoryRaw.Count)).Average());

                    // One cycle lasts 96 ms plus the time the read itself takes.
                    Thread.Sleep(PRESSURE_READ_DELAY);
                }
            }
            catch (Exception e)
            {
                // Closing the protocol during Dispose, Shutdown or Disconnect makes the in-flight
                // read throw. That expected failure is swallowed here rather than reported.
                if (disposed || shuttingDown || !pollPressure)
                {
                    return;
                }
                logger.Warn("Could not update the pressure history", e);
                // Any other failure ends polling for good: it is logged and reported once, and the
                // loop is not restarted.
                if (asyncErrorReporter != null)
                {
                    asyncErrorReporter(e);
                }
            }

            logger.Debug("Stopped observing pressure");
        }

        private void Send(BootCommands command)
        {
            if (command == BootCommands.Boot)
            {
                protocol.SendOnlySuspendRead((byte)command, new byte[0]);
            }
            else
            {
                // Other commands still wait for a reply, which is then discarded.
                SendReceive(command, new byte[0]);
            }
        }

        private void Send(Commands command)
        {
            if (command == Commands.Shutdown)
            {
                protocol.SendOnlySuspendRead((byte)command, new byte[0]);
            }
            else
            {
                SendReceive(command, new byte[0]);
            }
        }

        private byte[] SendReceive(BootCommands command, byte[] payload)
        {
            return protocol.SendReceive((byte)command, payload, COMMUNICATION_TIMEOUT);
        }

        protected byte[] SendReceive(Commands command, byte[] payload)
        {
            return protocol.SendReceive((byte)command, payload, COMMUNICATION_TIMEOUT);
        }

        private byte[] SendReceive(Commands command)
        {
            return SendReceive(command, new byte[0]);
        }

        private FirmwareStatus GetFirmwareStatus(byte[] status)
        {
            // A status must be exactly one byte holding a defined FirmwareStatus value. Otherwise
            // this throws ArgumentException rather than DriverException.
            if (status.Length != 1)
                throw new ArgumentException("Unexpected length of status block: " + status.Length);

            if (!Enum.IsDefined(typeof(FirmwareStatus), status[0]))
                throw new ArgumentException("Unknown firmware status '" + status[0] + "'");

            return (FirmwareStatus)status[0];
        }

        #region IDisposable Support

        ~PressureControllerDriver()
        {
            // The finalizer passes false and so never touches the protocol. Only Dispose()
            // disconnects.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            // Set before disconnecting so the poll thread's failing read is not reported.
            this.disposed = true;

            if (disposing)
            {
                this.Disconnect();
            }
        }
        #endregion
    }
}
