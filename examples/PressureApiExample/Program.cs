/*
 * Drives the controller through PressureAPI: connects with an error callback, prints the pressure
 * range, then sets 100, -250 and 0 mbar in turn, printing pressure and flow after each.
 */
using System;
using Lanlefen;

namespace PressureApiExample
{
    /// <summary>
    /// Uses the PressureAPI DLL as an outside program would.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The using block disposes the API after the last setting, even when a call throws.
            using (var api = new PressureAPI())
            {
                api.Connect(e => Console.WriteLine("Controller error: " + e.Message));

                double min, max;
                api.ReadPressureRange(out min, out max);
                Console.WriteLine("Pressure range: {0} .. {1} mbar", min, max);

                foreach (var pressure in new[] { 100.0, -250.0, 0.0 })
                {
                    api.SetPressure(pressure);
                    Console.WriteLine("Set {0} mbar: pressure {1} mbar, flow {2} mbar", pressure, api.GetPressure(), api.GetFlow());
                }
            }
        }
    }
}
