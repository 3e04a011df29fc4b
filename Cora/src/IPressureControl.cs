/*
 * Contract for applying pressure targets and capturing flow measurements between a start and a
 * stop call.
 */
using System.Collections.Generic;

namespace Lanlefen
{
    public interface IPressureControl
    {
        void ApplyPressureTarget(Pressure value);
        PressureScheduler PressureScheduler { get; }

        void StartCapturingFlowData();
        List<FlowMeasurementItem> StopCapturingFlowData();

    }

}
