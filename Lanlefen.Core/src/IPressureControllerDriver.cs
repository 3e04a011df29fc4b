using System;
using System.Xml.Serialization;

namespace Lanlefen
{
    [Flags]
    public enum PressureControllerFeatures
    {
        /// <summary>
        /// Flags enum, so further features must use separate bit values.
        /// </summary>
        FlowSensor = 1
    }

    public interface IPressureControllerDriver : IDriver
    {
        PressureControllerFeatures Features { get; }

        /// <summary>
        /// The expected order is Connect, Startup, Shutdown, then Disconnect.
        /// </summary>
        void Connect();

        /// <summary>
        /// Will initialize a potential flow sensor upon calls. Asynchronous errors will be reported to this error reporter,
        /// as opposed to exceptions.
        /// </summary>
        void Startup(Action<Exception> asyncErrorReporter);
        void Shutdown();
        
        void Disconnect();

        /// <summary>
        /// One call returns the output pressure together with both reservoir readings.
        /// </summary>
        void LoadCurrentPressure(out Pressure currentPressure, out Pressure currentPressureReservoir, out Pressure currentVacuumReservoir);
        void SetPressure(Pressure newPressure);
        void ReleasePressure();

        Range<Pressure> Range { get; }

        StreamDataAcquisitionFS PressureHistory { get; }

        StreamDataAcquisitionFS PressureReservoirHistory { get; }

        StreamDataAcquisitionFS VacuumReservoirHistory { get; }

        Range<float> PressureReservoirRange { get; }

        Range<float> VacuumReservoirRange { get; }

        /// <summary>
        /// Proportional and integral gains for the pressure loop and the vacuum loop, in that
        /// order.
        /// </summary>
        void SetControlLoopConfig(float pPressure, float iPressure, float pVacuum, float iVacuum);

        void GetControlLoopConfig(out float pPressure, out float iPressure, out float pVacuum, out float iVacuum);

        /// <summary>
        /// Both return false when the flow sensor could not be switched.
        /// </summary>
        bool DisableFlowSensor();
        bool EnableFlowSensor();
        /// <summary>
        /// Will load the differential pressure over the flow sensor, and its temperature.
        /// </summary>
        bool LoadFlowDifferentialPressure(out Pressure differentialPressure, out Temperature temperature);

        /// <summary>
        /// Will load a serial number (which must be unique).
        /// </summary>
        Guid ReadSerialNumber();

        int GetCalibration(string mode, int index);
    }
}
