// Stand-in for the WinUSB link to the pressure controller. There is no controller on this
// machine: every frame written is answered from the state of one simulated controller (target
// pressure, flow sensor on/off, PID gains, firmware mode...), as the pressure-controller spec in
// the README describes. Only the members the driver's Protocol calls exist.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Lanlefen.Facade.Xp.ProviderApi
{
    public class WinUsbDriver
    {
        private const string DeviceInstanceIdFragment = "Vid_04d8&Pid_0053";

        /// <summary>
        /// The one simulated controller; the driver opens a new link for every connection.
        /// </summary>
        private static readonly SimulatedController Device = new SimulatedController();

        private readonly Queue<byte> received = new Queue<byte>();
        private bool connected;

        public void ConnectTo(Guid deviceInterfaceGuid, string deviceInstanceIdFragment)
        {
            if (!string.Equals(deviceInstanceIdFragment, DeviceInstanceIdFragment, StringComparison.OrdinalIgnoreCase))
                throw new Win32Exception(2, "No USB device matches " + deviceInstanceIdFragment);
            lock (received)
            {
                received.Clear();
                connected = true;
            }
        }

        /// <summary>
        /// Takes one whole frame [length][command id][payload] and queues the device's reply.
        /// </summary>
        public void Write(byte[] frame, int length)
        {
            lock (received)
            {
                if (!connected)
                    throw new Win32Exception(6, "The USB link is not connected");
                if (length < 2 || frame[0] != length)
                    throw new ArgumentException("Malformed frame");
                byte[] reply;
                bool reset;
                lock (Device)
                    reply = Device.Handle(frame[1], frame.Skip(2).Take(length - 2).ToArray(), out reset);
                if (reply != null)
                {
                    received.Enqueue((byte)(reply.Length + 2));
                    received.Enqueue(frame[1]);
                    foreach (var b in reply)
                        received.Enqueue(b);
                }
                if (reset)
                    connected = false; // the device resets, so the link ends
                System.Threading.Monitor.PulseAll(received);
            }
        }

        /// <summary>
        /// Blocks until bytes arrive and copies them to the buffer from index 0; 0 bytes once the
        /// link has ended.
        /// </summary>
        public void Read(ref byte[] buffer, out int bytesRead)
        {
            lock (received)
            {
                while (connected && received.Count == 0)
                    System.Threading.Monitor.Wait(received);
                bytesRead = 0;
                while (received.Count > 0 && bytesRead < buffer.Length)
                    buffer[bytesRead++] = received.Dequeue();
            }
        }

        /// <summary>
        /// The device would stop sending; a pending Read goes on.
        /// </summary>
        public void PrepareDisconnect()
        {
        }

        public void Disconnect()
        {
            lock (received)
            {
                connected = false;
                System.Threading.Monitor.PulseAll(received);
            }
        }

        private class SimulatedController
        {
            private const byte ApplicationRunning = 0x20;
            private const byte BootloaderRunning = 0x10;
            private const ushort HardwareRevision = 3;
            private const ushort FirmwareRevision = 24;
            private const ushort SensorType = 1; // -800..1000 mbar
            /// <summary>
            /// Differential pressure over the flow sensor per mbar of output pressure.
            /// </summary>
            private const float PascalPerMillibar = 0.5f;

            private readonly float[] bounds = { 0f, 1200f, -1000f, 0f };
            private readonly Guid serial = Guid.NewGuid();
            private byte status = ApplicationRunning;
            private float target;
            private bool flowSensorOn;
            private float temperature = 22.5f;
            private float[] pid = { 0.8f, 0.05f, 0.6f, 0.04f };

            internal byte[] Handle(byte command, byte[] payload, out bool reset)
            {
                reset = false;
                switch (command)
                {
                    case 0x00: // GetStatus
                        return new[] { status };
                    case 0x49: // GetRevision
                    case 0x21: // ReadInfo (bootloader)
                        return Concat(BitConverter.GetBytes(HardwareRevision), BitConverter.GetBytes(FirmwareRevision));
                    case 0x20: // Boot: resets into the application
                        status = ApplicationRunning;
                        reset = true;
                        return null;
                    case 0x40: // Shutdown: resets into the bootloader
                        status = BootloaderRunning;
                        target = 0;
                        flowSensorOn = false;
                        reset = true;
                        return null;
                    case 0x51: // ReadSensorConfig
                        return BitConverter.GetBytes(SensorType);
                    case 0x44: // GetBounds
                        return Floats(bounds);
                    case 0x45: // ApplyPressure: the output follows the target
                        target = BitConverter.ToSingle(payload, 0);
                        return new byte[] { 1 };
                    case 0x47: // ReadPressure
                        return Floats(bounds[1] - Math.Max(target, 0) / 10, target, bounds[2] - Math.Min(target, 0) / 10, target);
                    case 0x53: // EnableFlowSensor
                        flowSensorOn = BitConverter.ToBoolean(payload, 0);
                        return new byte[] { 1 };
                    case 0x54: // ReadFlowSensor
                        return Floats(flowSensorOn ? target * PascalPerMillibar : float.NaN, temperature);
                    case 0x4B: // SetPIDParams
                        pid = Enumerable.Range(0, 4).Select(i => BitConverter.ToSingle(payload, 4 * i)).ToArray();
                        return new byte[] { 1 };
                    case 0x52: // GetPIDParams
                        return Floats(pid);
                    case 0x55: // GetSerial
                        return Encoding.ASCII.GetBytes(serial.ToString("D"));
                    case 0x48: // Compute: the flow at calibration point index, in the mode's unit
                        int index = BitConverter.ToInt32(payload, 0);
                        string mode = Encoding.ASCII.GetString(payload, 4, payload.Length - 4);
                        float perPoint = mode == "Pa" ? PascalPerMillibar : PascalPerMillibar / 100;
                        return BitConverter.GetBytes((int)Math.Round(index * 100 * perPoint));
                    default:
                        throw new InvalidDataException("The controller does not know command " + command);
                }
            }

            private static byte[] Floats(params float[] values)
            {
                return values.SelectMany(BitConverter.GetBytes).ToArray();
            }

            private static byte[] Concat(params byte[][] parts)
            {
                return parts.SelectMany(p => p).ToArray();
            }
        }
    }
}
