using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using log4net;

namespace Lanlefen.Drivers
{
    public class DS457ProtocolException : DriverException
    {
        public DS457ProtocolException(string message) : base(message, DS457.ExceptionDriverName)
        {
        }
    }

    /// <summary>
    /// Driver for the Motorola DS457 Barcode Reader.
    /// The driver is tuned specifically for use in the FF7S chuck loader and may not be compatible with other applications.
    /// The byte assignments are from the DS457 Programmers Guide (MN000172A01-A)
    /// </summary>
    public class DS457 : IDriver, IDisposable
    {
        private enum Opcodes : byte
        {
            FlushMacroPDF = 0x10,
            AbortMacroPDF = 0x11,
            RequestRevision = 0xA3,
            ReplyRevision = 0xA4,
            ImageData = 0xB1,
            VideoData = 0xB4,
            AimOff = 0xC4,
            AimOn = 0xC5,
            ParamSend = 0xC6,
            ParamRequest = 0xC7,
            ParamDefaults = 0xC8,
            CmdAck = 0xD0,
            CmdNak = 0xD1,
            FlushQueue = 0xD2,
            CapabilityRequest = 0xD3,
            CapabilityReply = 0xD4,
            StartSession = 0xE4,
            StopSession = 0xE5,
            Beep = 0xE6,
            LedOn = 0xE7,
            LedOff = 0xE8,
            ScanEnable = 0xE9,
            ScanDisable = 0xEA,
            Sleep = 0xEB,
            DecodeData = 0xF3,
            Event = 0xF6,
            ImagerMode = 0xF7,
            BatchRequest = 0xD5,
            BatchData = 0xD6,
        }

        private enum NakErrors : byte
        {
            Unknown = 0x00,
            ChecksumFailure = 0x01,
            BadContext = 0x02,
            Denied = 0x06,
            Cancel = 0x0A,
        }

        private bool disposed;

        private SerialPort port;
        private bool openedPort;

        private ILog logger;

        private IEnumerable<byte> barcodeData;
        private ManualResetEventSlim barcodeDetected;

        internal const string ExceptionDriverName = "DS457 Barcode Reader";


        #region Private Methods

        /// <summary>
        /// Opens the port and checks the connection
        /// </summary>
        private void Open(string portId)
        {
            if (string.IsNullOrEmpty(portId))
            {
                throw new ArgumentException("The port specified is not valid: " + portId);
            }

            // Created before the port opens so Dispose can always Set and dispose it, even if
            // opening fails.
            barcodeDetected = new ManualResetEventSlim();
            // ReadTimeout bounds each ReadByte in GetAnswer, so a silent decoder ends in a
            // TimeoutException instead of a hang.
            port = new SerialPort(portId) { ReadTimeout = 1000 };
            port.Open();
            openedPort = true;

            try
            {
                string info = GetRevisionString();
                logger.Info($"Connected to reader with version: {info}");
                logger.Info($"Supported features: {GetCapabilityString()}");

                Configure();
                SleepScanner();
            }
            catch (Exception)
            {
                port.Close();
                openedPort = false;
                throw;
            }
        }

        /// <summary>
        /// Reconfigures the reader to the desired mode
        /// </summary>
        private void Configure()
        {// Most of the sent data is not defined in the programmers guide, the
         // signficance is reverse engineered from the vendor software

            SendAndAck(Opcodes.ParamSend, new byte[] { 0xFF, 0x8A, 15 });
        }

        /// <summary>
        ///  Puts the scanner to sleep to save power
        /// </summary>
        private void SleepScanner()
        {
            SendAndAck(Opcodes.Sleep);
        }

        /// <summary>
        /// Runs on the serial port's event thread. A barcode can arrive over several events, so it
        /// reads on until no byte follows within 50 ms, and only then hands the bytes over; the
        /// next reply then starts clean.
        /// </summary>
        private void OnDataReady(object sender, SerialDataReceivedEventArgs e)
        {
            if (!port.IsOpen)
            {
                return;
            }

            var data = new List<byte>();
            do
            {
                while (port.BytesToRead > 0)
                {
                    data.Add((byte)port.ReadByte());
                }
                Thread.Sleep(50);
            }
            while (port.BytesToRead > 0);
            logger.Debug($"Received interrupt data: {string.Join(",", data)}");

            barcodeData = data;
            barcodeDetected.Set();
        }

        #endregion

        #region Communication 

        /// <summary>
        /// Sends a data to the scanner and validates that it was successfully handled
        /// </summary>
        private void SendAndAck(Opcodes opcode, params byte[] data)
        {
            Send(opcode, data);

            var answer = GetAnswer();

            if (answer.Item1 == Opcodes.CmdNak)
            {
                NakErrors code = NakErrors.Unknown;
                // The first data byte of a NAK is its reason code. Unlisted or missing codes are
                // reported as Unknown.
                if (answer.Item2.Any() && Enum.IsDefined(typeof(NakErrors), answer.Item2.First()))
                {
                    code = (NakErrors)answer.Item2.First();
                }
                throw new DS457ProtocolException(
                    $"The decoder did not acknowledge the command sent ({opcode}) and reported the error: {code}");
            }

            // Any reply other than ACK or NAK is treated as a failure too.
            if (answer.Item1 != Opcodes.CmdAck)
            {
                throw new DS457ProtocolException($"The decoder did not acknowledge the command sent ({opcode})");
            }
        }

        /// <summary>
        /// Sends a data to the scanner and returns any returned values
        /// </summary>
        private IEnumerable<byte> SendReceive(Opcodes opcode, params byte[] data)
        {
            return SendReceive(opcode, opcode, data);
        }

        /// <summary>
        /// Sends a data to the scanner and returns any returned values. Validates the returned opcode is as desired.
        /// </summary>
        private IEnumerable<byte> SendReceive(Opcodes sendOpcode, Opcodes receiveOpcode, params byte[] data)
        {
            Send(sendOpcode, data);

            var answer = GetAnswer();

            // A NAK or any other unexpected opcode throws here rather than being returned.
            if (answer.Item1 != receiveOpcode)
            {
                throw new DS457ProtocolException($"The answer type ({answer.Item1}) for the command ({sendOpcode}) was not expected (Expected was {receiveOpcode})");
            }

            return answer.Item2;
        }

        /// <summary>
        /// Builds and sends the given opcode and arguments to the scanner
        /// </summary>
        private void Send(Opcodes opcode, params byte[] data)
        {
            const byte source = 0x04;
            const byte status = 0x00;

            byte rawOpcode = (byte)opcode;

            var message = BuildMessage(rawOpcode, source, status, data);
            logger.Debug($"Sending command to decoder: {opcode} {string.Join(",", message)}");
            port.Write(message, 0, message.Length);
        }

        private byte[] BuildMessage(byte opcode, byte source, byte status, byte[] data)
        {
            var bytes = new List<byte>();
            // The length byte counts itself, opcode, source and status plus the data, but not the
            // two checksum bytes. A StartSession without data is sent as 04 E4 04 00 FF 14. The
            // data must stay at most 251 bytes for this to fit in one byte.
            bytes.Add((byte)(data.Length + 4));
            bytes.Add(opcode);
            bytes.Add(source);
            bytes.Add(status);
            bytes.AddRange(data);

            bytes.AddRange(GetChecksum(bytes));
            return bytes.ToArray();
        }

        /// <summary>
        /// Gets the answer from the scanner
        /// </summary>
        private Tuple<Opcodes, IEnumerable<byte>> GetAnswer()
        {
            // General Packet structure: <SIZE> <OPCODE> <SOURCE> <STATUS> <DATA> <CHECKSUM>
            var answer = new List<byte>();
            int size = port.ReadByte();
            int opcode = port.ReadByte();
            int source = port.ReadByte();
            int status = port.ReadByte();

            // The reply's size includes the four header bytes, so size - 4 data bytes follow. With
            // a size below 4 no data is read before the checksum.
            for (int i = 0; i < size - 4; i++)
            {
                answer.Add((byte)port.ReadByte());
            }
            byte[] answerChecksum = new byte[2];
            answerChecksum[0] = (byte)port.ReadByte();
            answerChecksum[1] = (byte)port.ReadByte();

            Func<string> info = () => $"Size:{size} Opcode:{opcode} Source:{source} Status:{status} Answer:{string.Join(" 0x", answer)} Checksum:{string.Join(" 0x", answerChecksum)}";

            // The cast to byte is required because Enum.IsDefined throws when the value's type
            // differs from the enum's underlying byte type.
            if (!Enum.IsDefined(typeof(Opcodes), (byte)opcode))
            {
                logger.Warn($"Unknown opcode in answer '{info()}'");
                throw new DS457ProtocolException($"The decoder returned an unknown opcode ({opcode})");
            }

            // Replies must come from the decoder (source 0x00). Commands are sent with source
            // 0x04.
            if (source != 0x00)
            {
                logger.Warn($"Invalid source identifier in answer '{info()}'");
                throw new DS457ProtocolException($"The decoder returned an invalid source identifier ({source})");
            }

            byte[] checksum = GetChecksum(new[] { (byte)size, (byte)opcode, (byte)source, (byte)status }.Concat(answer));
            if (!answerChecksum.SequenceEqual(checksum))
            {
                logger.Warn($"Data corruption detected in answer '{info()}' Expected checksum:'{string.Join(" 0x", checksum)}'");
                throw new DS457ProtocolException("Detected data corruption");
            }

            logger.Debug($"Received formatted answer from decoder: {(Opcodes)opcode} {string.Join(",", answer)}");
            return new Tuple<Opcodes, IEnumerable<byte>>((Opcodes)opcode, answer);
        }

        /// <summary>
        /// Calculates the checksum
        /// </summary>
        private byte[] GetChecksum(IEnumerable<byte> data)
        {
            UInt16 sum = 0x00;
            foreach (byte val in data)
            {
                sum += val;
            }

            // Two's complement of the 16-bit byte sum, so the sum of the bytes plus the checksum
            // is 0 mod 65536. The sum wraps without error on overflow. Example: 04 E4 04 00 sums
            // to 0xEC, giving FF 14.
            ushort checksumAccumulator = (ushort)(1 + ~sum);
            return new byte[] { (byte)((checksumAccumulator >> 8) & 0xFF), (byte)(checksumAccumulator & 0xFF) };
        }

        /// <summary>
        /// Retrieves the firmware and hardware revision
        /// </summary>
        private string GetRevisionString()
        {
            var info = SendReceive(Opcodes.RequestRevision, Opcodes.ReplyRevision);
            // Each byte becomes one char directly.
            return new string(info.Select(b => (char)b).ToArray());
        }

        private string GetCapabilityString()
        {
            var data = SendReceive(Opcodes.CapabilityRequest, Opcodes.CapabilityReply).ToArray();
            // Replies too short for the fixed fields are logged as raw bytes.
            if (data.Length < 4)
            {
                return $"Capability string: {string.Join(",", data)}";
            }

            // Read in the host's byte order.
            var interfaceBaudRateOptions = BitConverter.ToInt16(data, 0);
            var serialInterfaceOptions = data[2];
            var packetingOptions = data[3];
            var commands = data.Skip(4);
            return $"Baud Rate Options:{interfaceBaudRateOptions} Serial Options:{serialInterfaceOptions} Packet Options:{packetingOptions} Commands:{string.Join(",", commands)}";
        }
        #endregion
        #region Interface
        public static void Main(string[] args)
        {
            using (var reader = new DS457("COM4"))
            {
                Console.WriteLine("Waiting for barcode");
                while (true)
                {
                    // Never set, so each wait ends only with a barcode or an exception, and the
                    // loop never exits. Each pass releases its handle.
                    using var abort = new ManualResetEvent(false);
                    var barcode = reader.AwaitBarcode(abort);
                    Console.WriteLine("Received barcode: " + string.Join("", barcode.Select(x => (char)x)));
                    Thread.Sleep(1500);
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DS457(string portId)
        {
            if (string.IsNullOrEmpty(portId))
            {
                throw new ArgumentOutOfRangeException(nameof(portId));
            }
            logger = LogManager.GetLogger(typeof(DS457));

            try
            {
                Open(portId);
            }
            catch (Exception)
            {
                // Open has already closed the port on its own failures. This releases the wait
                // event and marks the instance disposed.
                Dispose();
                throw;
            }
        }

        ~DS457()
        {
            // false keeps the finalizer from touching the port or the event, which may already be
            // finalized.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // Set first so that repeated Dispose calls and the finalizer do nothing.
            disposed = true;
            if (disposing)
            {
                if (openedPort)
                {
                    try
                    {
                        // No acknowledgement is read because the port closes next. Errors from an
                        // already closed or lost port are ignored.
                        Send(Opcodes.StopSession);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    
                    try
                    {
                        port.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
    
                // Releases any AwaitBarcode caller before the event is disposed.
                barcodeDetected.Set(); // Make sure nobody is still waiting
                barcodeDetected.Dispose();
            }
        }

        /// <summary>
        /// Waits for a barcode to be read, during the initial time window
        /// </summary>
        /// <param name="cancelWait">Signal handle that can escape the wait for a barcode</param>
        public IEnumerable<byte> AwaitBarcode(ManualResetEvent cancelWait)
        {
            logger.Debug("Waiting for barcode...");

            // Cleared before starting so a code or signal from an earlier call is never returned.
            barcodeData = null;
            barcodeDetected.Reset();

            Func<int> waitSignaled = () =>
            {
                // WaitAny returns the lowest signaled index: 0 for cancel, 1 for a barcode, or
                // WaitHandle.WaitTimeout after 9500 ms. Cancel therefore wins when both
                // are set.
                return WaitHandle.WaitAny(new WaitHandle[] { cancelWait, barcodeDetected.WaitHandle }, 9500);
            };
            int signaled = 0;
            do
            {
                SendAndAck(Opcodes.StartSession);
                // The handler is attached only after StartSession's ACK has been read by
                // GetAnswer, and detached again in finally. This keeps later replies such as the
                // Sleep ACK on the synchronous read path.
                port.DataReceived += OnDataReady;
                try
                {
                    signaled = waitSignaled();
                }
                finally
                {
                    port.DataReceived -= OnDataReady;
                }

                // Dispose sets barcodeDetected to release this wait, so the port must not be used
                // afterwards.
                if (disposed)
                {   // Don't send stop on disposed port
                    return null;
                }

                switch (signaled)
                {
                    case 0:
                        logger.Debug("Waiting for barcode was aborted");
                        // After a cancel the running session is stopped before sleeping. After a
                        // barcode only Sleep is sent.
                        SendAndAck(Opcodes.StopSession);
                        SleepScanner();
                        return null; 
                    case 1:
                        logger.Debug("Received barcode");
                        SleepScanner();
                        return barcodeData;
                }
            }
            while (signaled == WaitHandle.WaitTimeout);

            // Reached only when WaitAny returns something other than 0, 1 or a timeout.
            throw new DriverException("Unknown handle was signaled", ExceptionDriverName);
        }

        #endregion
    }
}
