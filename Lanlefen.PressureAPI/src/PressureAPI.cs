using System;
using System.Runtime.CompilerServices;
using Lanlefen.Drivers;

namespace Lanlefen {
    #pragma warning disable 1591

    /// <summary>
    /// DLL to control the Lanlefen pressure controller and its flow sensor.
    /// </summary>
    [CLSCompliant(true)]
    public class PressureAPI : IDisposable {

        public delegate void AsyncErrorHandler(Exception runtimeException);

        private bool disposed;
        private bool initializedDriver;
        
        // Driver
        private IPressureControllerDriver driver;

        // Exception messages
        private const string DEVICE_NOT_OPEN      = "The pressure controller has not been opened";
        private const string DEVICE_STILL_OPEN    = "The pressure controller has already been initialized";
        private const string DEVICE_NOT_SUPPORTED = "The pressure controller does not support this feature.";
        private const string FLOW_SENSOR_INIT_FAIL = "The flow sensor could not be enabled.";


        /// <summary>
        /// Connects and initializes the pressure controller driver
        /// </summary>
        public void Connect(AsyncErrorHandler asyncHandler) {
            if (initializedDriver) {
                throw new InvalidOperationException(DEVICE_STILL_OPEN);
            }

            driver = new PressureControllerDriver();
            try {
                driver.Connect();

                // Background errors from the driver are forwarded to the handler given to this call.
                driver.Startup(ex => asyncHandler(ex));

                if (driver.Features.HasFlag(PressureControllerFeatures.FlowSensor)) {
                    if (!driver.EnableFlowSensor()) {
                        throw new InitializationException(FLOW_SENSOR_INIT_FAIL, nameof(IPressureControllerDriver));
                    }
                }
            } catch {
                // A driver that did not come up fully is disconnected and released, so the
                // device counts as not open.
                driver.Dispose();
                driver = null;
                throw;
            }

            // Set only after connect, startup and, when fitted, flow sensor enable have all
            // succeeded. Dispose shuts the driver down only when this flag is true.
            initializedDriver = true;
        }


        /// <summary>
        /// Reads the pressure range of the instrument
        /// </summary>
        public void ReadPressureRange(out double minPressure, out double maxPressure) {
            // This tests driver, not initializedDriver; a Connect that threw has cleared it.
            if (driver == null) {
                throw new InvalidOperationException(DEVICE_NOT_OPEN);
            }

            var range = driver.Range;
            minPressure = range.Min.ToMillibar();
            maxPressure = range.Max.ToMillibar();
        }


        /// <summary>
        /// Gets the current pressure in mbar.
        /// </summary>
        public double GetPressure() {
            if (driver == null) {
                throw new InvalidOperationException(DEVICE_NOT_OPEN);
            }

            Pressure pressure;
            Pressure pressureReservoir;
            Pressure vacuumReservoir;
            // The driver fills all three readings, but only the output pressure is returned. The
            // two reservoir readings are dropped.
            driver.LoadCurrentPressure(out pressure, out pressureReservoir, out vacuumReservoir);

            return pressure.ToMillibar();
        }


        /// <summary>
        /// Sets the pressure in mbar.
        /// </summary>
        public void SetPressure(double pressure) {
            if (driver == null) {
                throw new InvalidOperationException(DEVICE_NOT_OPEN);
            }

            driver.SetPressure(Pressure.FromMillibar(pressure));
        }


        /// <summary>
        /// Gets the flow sensor's differential pressure in mbar.
        /// </summary>
        public double GetFlow() {
            if (driver == null) {
                throw new InvalidOperationException(DEVICE_NOT_OPEN);
            }

            // Checked on every call, so a controller without a flow sensor throws here rather than
            // asking the driver for a reading.
            if (!driver.Features.HasFlag(PressureControllerFeatures.FlowSensor)) {
                throw new InvalidOperationException(DEVICE_NOT_SUPPORTED);
            }

            Pressure flow;
            Temperature temperature;
            // The temperature read with the flow value is dropped.
            driver.LoadFlowDifferentialPressure(out flow, out temperature);

            return flow.ToMillibar();
        }


        /// <summary>
        /// Dispose instrument and driver resources
        /// </summary>
        public void Dispose() {
            // Later Dispose calls return at once and leave the driver untouched.
            if (disposed) {
                return;
            }

            // Driver shutdown runs only after a completed Connect, and at most once.
            if (initializedDriver) {
                DisposeDriver();
                initializedDriver = false;
            }

            disposed = true;
        }


        #region "Private members"

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisposeDriver() {
            if (driver == null) {
                return;
            }

            // Shutdown comes before Dispose so the device is stopped while the driver is still
            // usable.
            driver.Shutdown();

            driver.Dispose();
            // With driver cleared, the public methods throw DEVICE_NOT_OPEN after disposal.
            driver = null;
        }

        #endregion
    }

    #pragma warning restore 1591
}
