/*
 * Tests the pressure API end to end. Each test builds its own connected PressureAPI through
 * Connect, drives it through set, read and range calls, and disposes it with using, so the next
 * test finds the controller free. The tests check the reported sensor range, that a set pressure
 * reads back, and that the flow sign follows the pressure sign. They also check that an
 * out-of-range set throws without changing the held pressure, that calls before connecting or
 * after disposing throw, and that the driver loader resolves the concrete pressure driver.
 */
using System;
using Lanlefen;
using Lanlefen.Devices;
using Lanlefen.Drivers;
using Xunit;

namespace Cora.Tests
{
    /// <summary>
    /// PressureAPI and the pressure driver against the simulated controller of the WinUsbDriver
    /// stand-in; one class, so the tests take turns at the one controller.
    /// </summary>
    public class PressureApiTests
    {
        /// <summary>
        /// The error callback only writes to standard error, so controller errors show in the test
        /// output but do not by themselves fail a test.
        /// </summary>
        private static PressureAPI Connect()
        {
            var api = new PressureAPI();
            api.Connect(e => Console.Error.WriteLine("Pressure controller error: " + e));
            return api;
        }

        [Fact]
        public void ConnectReadsTheSensorRange()
        {
            using (var api = Connect())
            {
                double min, max;
                api.ReadPressureRange(out min, out max);
                Assert.Equal(-800, min);
                Assert.Equal(1000, max);
            }
        }

        [Fact]
        public void SetPressureIsReadBackAndFlowFollowsIt()
        {
            using (var api = Connect())
            {
                api.SetPressure(120);
                Assert.Equal(120, api.GetPressure());
                double flowAt120 = api.GetFlow();

                api.SetPressure(-300);
                Assert.Equal(-300, api.GetPressure());
                Assert.True(flowAt120 > 0);
                Assert.True(api.GetFlow() < 0);
            }
        }

        [Fact]
        public void OutOfRangePressureThrowsAndKeepsThePressure()
        {
            using (var api = Connect())
            {
                api.SetPressure(50);
                // 1500 mbar lies above the 1000 mbar maximum checked in
                // ConnectReadsTheSensorRange, so the set is refused and the earlier 50 mbar is
                // still read back.
                Assert.Throws<ArgumentOutOfRangeException>(() => api.SetPressure(1500));
                Assert.Equal(50, api.GetPressure());
            }
        }

        [Fact]
        public void CallsBeforeConnectOrAfterDisposeThrow()
        {
            var api = new PressureAPI();
            // The api is not connected yet, so even a read throws; Dispose on a never-connected
            // api must still succeed.
            Assert.Throws<InvalidOperationException>(() => api.GetPressure());
            api.Dispose();

            var connected = Connect();
            connected.Dispose();
            Assert.Throws<InvalidOperationException>(() => connected.SetPressure(10));
            Assert.Throws<InvalidOperationException>(() => connected.GetFlow());
        }

        [Fact]
        public void DllLoaderFindsThePressureDriver()
        {
            using (var driver = DllLoader.LoadDriver<IPressureControllerDriver>())
                Assert.IsType<PressureControllerDriver>(driver);
        }
    }
}
