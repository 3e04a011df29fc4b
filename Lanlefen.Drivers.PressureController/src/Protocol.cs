/*
 * Frames commands for a USB-attached pressure controller and matches replies to waiting callers by
 * command id. Open connects the driver and starts a reader thread. A sender puts a
 * SynchronizationWrapper into pendingCommands, writes the frame and blocks on the wrapper's event
 * until the reader parses a frame with the same id and stores its payload. Frames whose id has no
 * pending command go to every pending wrapper and then to MessageReceived. Close, or the reader
 * thread ending, runs Disconnect, which clears pending commands and closes the driver; Close then
 * joins the reader thread so Open can run again.
 */
using Lanlefen.Facade.Xp.ProviderApi;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lanlefen.Drivers
{
    internal class Protocol
    {
        /// <summary>
        /// Each frame starts with a length byte and a command id byte, and the length counts these
        /// two header bytes too.
        /// </summary>
        private const int HEADER_SIZE = 2;
        /// <summary>
        /// Starts true; Open clears it and Disconnect sets it again. The reader loop checks it
        /// under lock(this) to know when to stop.
        /// </summary>
        private bool isClosed;
        private Thread readerThread;
        private ILog logger;
        /// <summary>
        /// Replies are matched by id alone, so there is at most one outstanding command per id.
        /// Access is guarded by locking the dictionary itself.
        /// </summary>
        private IDictionary<byte, SynchronizationWrapper> pendingCommands;
        private WinUsbDriver usbDriver;

        /// <summary>
        /// Invoked on the reader thread for frames that answer no pending command.
        /// </summary>
        internal EventHandler<PressureControllerFwMessage> MessageReceived;

        /// <summary>
        /// The parser takes one byte at a time and keeps its state across reads, so a frame may
        /// span several driver reads.
        /// </summary>
        enum ParsingState { ExpectingLength, ExpectingCommandId, ExpectingData };

        internal Protocol()
        {
            isClosed = true;
            usbDriver = new WinUsbDriver();
            pendingCommands = new Dictionary<byte, SynchronizationWrapper>();
            logger = LogManager.GetLogger(typeof(Protocol));
        }

        internal void Open()
        {
            lock (this)
            {
                // readerThread stays set until Close has joined it, so a protocol closed only by
                // its reader thread ending must be closed again before it can be reopened.
                if (!isClosed || readerThread != null)
                {
                    logger.WarnFormat("Open declined: isClosed:{0}, readerThread: {1}", isClosed, readerThread);
                    throw new DriverException("The protocol has already been opened", "ZalneVik");
                }
                // Wrappers left over from an earlier session are released before new commands can
                // be registered.
                foreach (KeyValuePair<byte, SynchronizationWrapper> command in pendingCommands)
                {
                    command.Value.Dispose();
                }
                pendingCommands.Clear();
                Guid deviceInterfaceGuid = new Guid("58D07210-27C1-11DD-BD0B-0800200C9A66");
                String deviceInstanceIdFragment = "Vid_04d8&Pid_0053";
                usbDriver.ConnectTo(deviceInterfaceGuid, deviceInstanceIdFragment);
                // This is cleared before the thread starts, otherwise Read would see the closed
                // flag and exit at once.
                isClosed = false;
                readerThread = new Thread(DoRead);
                readerThread.Start();
                logger.Info("Opened protocol");
            }
        }

        internal void Close()
        {
            // Disconnect runs first so the reader loop sees the closed flag, and the finally block
            // joins the thread even if disconnecting throws.
            try
            {
                Disconnect();
            }
            finally
            {
                DisposeReaderThread();
            }
        }

        /// <summary>
        /// Blocks until a frame with the same command id arrives or timeoutMs passes, then returns
        /// that frame's payload. The wrapper is removed from pending and disposed either way.
        /// </summary>
        internal byte[] SendReceive(byte commandId, byte[] payload, int timeoutMs)
        {
            if (isClosed) {
                throw new DriverException("The pressure protocol is not open", "ZalneVik");
            }
            using (SynchronizationWrapper command = new SynchronizationWrapper(commandId, payload))
            {
                Send(command);
                AwaitResponse(command, timeoutMs);
                return command.Response;
            }
        }

        /// <summary>
        /// Works like SendReceive, but log also gets the messages that arrived during the wait
        /// without matching any pending command.
        /// </summary>
        internal byte[] SendLogReceive(byte commandId, byte[] payload, out IEnumerable<PressureControllerFwMessage> log, int timeoutMs)
        {
            if (isClosed)
            {
                throw new DriverException("The pressure protocol is not open", "ZalneVik");
            }
            using (LoggingSynchronizationWrapper command = new LoggingSynchronizationWrapper(commandId, payload))
            {
                Send(command);
                AwaitResponse(command, timeoutMs);
                log = command.MessageLog;
                return command.Response;
            }
        }

        /// <summary>
        /// Registering and then removing the wrapper still rejects an id that another caller is
        /// awaiting, even though no reply is waited for here.
        /// </summary>
        internal void SendOnly(byte commandId, byte[] payload)
        {
            if (isClosed)
            {
                throw new DriverException("The pressure protocol is not open", "ZalneVik");
            }
            using (SynchronizationWrapper command = new SynchronizationWrapper(commandId, payload))
            {
                Send(command);
                lock (pendingCommands)
                {
                    pendingCommands.Remove(command.CommandId);
                }
            }
        }

        /// <summary>
        /// Calls the driver's PrepareDisconnect ahead of sending; Disconnect makes the same call
        /// before closing the driver.
        /// </summary>
        internal void SendOnlySuspendRead(byte commandId, byte[] payload)
        {
            usbDriver.PrepareDisconnect();
            SendOnly(commandId, payload);
        }

        private void Send(SynchronizationWrapper command)
        {
            // Registration comes before the write so that a reply arriving quickly still finds its
            // wrapper.
            lock (pendingCommands)
            {
                if (pendingCommands.ContainsKey(command.CommandId))
                {
                    throw new DriverException("A command of type " + command.CommandId + " is already pending", "ZalneVik");
                }
                pendingCommands[command.CommandId] = command;
            }

            // For example, a 3-byte payload with id 7 gives the frame 5, 7, p0, p1, p2.
            byte[] buffer = new byte[HEADER_SIZE + command.Payload.Length];
            buffer[0] = (byte)buffer.Length;
            buffer[1] = command.CommandId;
            Array.Copy(command.Payload, 0, buffer, HEADER_SIZE, command.Payload.Length);
            try
            {
                usbDriver.Write(buffer, buffer.Length);
            }
            catch
            {
                // A command that never went out is not pending, so its id stays usable.
                lock (pendingCommands)
                {
                    pendingCommands.Remove(command.CommandId);
                }
                throw;
            }
        }

        private void AwaitResponse(SynchronizationWrapper command, int timeout)
        {
            // The entry is removed whether the wait succeeded or timed out, so the id can be used
            // again. A missing entry means something else emptied the map, for example Disconnect.
            bool receiveSucceeded = command.WaitHandle.Wait(timeout);
            lock (pendingCommands)
            {
                if (!pendingCommands.Remove(command.CommandId))
                {
                    logger.Warn("Command with id " + command.CommandId + " has already been removed");
                }
            }
            if (!receiveSucceeded)
            {
                throw new DriverException("No answer received for command " + command.CommandId + " within ms: " + timeout, "ZalneVik");
            }
        }

        /// <summary>
        /// This is the thread entry point. An exception or a zero-byte read ends it, and Disconnect
        /// then marks the protocol closed so later sends are refused.
        /// </summary>
        private void DoRead(object unused)
        {
            try
            {
                Read();
            }
            catch (Exception exception)
            {
                logger.Warn("Ending reader thread", exception);
            }
            finally
            {
                Disconnect();
            }
        }

        private void Read()
        {
            int bytesRead = 0;
            byte commandId = 0, length = 0;
            byte[] readBuffer = new byte[1024];
            List<byte> payload = new List<byte>();
            ParsingState parsingState = ParsingState.ExpectingLength;
            do
            {
                // Checked before every read so that a closed protocol stops the loop.
                lock (this)
                {
                    if (isClosed)
                    {
                        break;
                    }
                }
                usbDriver.Read(ref readBuffer, out bytesRead);
                for (int i = 0; i < bytesRead; ++i)
                {
                    switch (parsingState)
                    {
                        case ParsingState.ExpectingLength:
                            // The length includes the two header bytes, so the data still expected
                            // is length minus 2.
                            length = readBuffer[i];
                            parsingState = ParsingState.ExpectingCommandId;
                            break;

                        case ParsingState.ExpectingCommandId:
                            commandId = readBuffer[i];
                            parsingState = ParsingState.ExpectingData;
                            break;

                        case ParsingState.ExpectingData:
                            payload.Add(readBuffer[i]);
                            break;
                    }

                    // Checked after every byte, so a frame with no payload (length 2) completes
                    // right after its id, and so does a frame whose length is below 2.
                    if (parsingState == ParsingState.ExpectingData && (length - HEADER_SIZE) <= payload.Count)   // frame is finished
                    {
                        // For example, bytes 4, 9, 0x10, 0x20 finish a frame with id 9 and payload
                        // 0x10, 0x20 after the fourth byte. The payload is copied into an array
                        // before the list is cleared for the next frame.
                        PressureControllerFwMessage message = new PressureControllerFwMessage(commandId, payload.ToArray());

                        SynchronizationWrapper pendingCommand;
                        bool isPending;
                        lock (pendingCommands)
                        {
                            // Only the lookup is locked; the response is set outside the lock.
                            isPending = pendingCommands.TryGetValue(commandId, out pendingCommand);
                        }
                        if (isPending)
                        {
                            // This wakes the sender blocked in AwaitResponse, which then removes
                            // the entry itself.
                            pendingCommand.SetResponse(message.Payload);
                        }
                        else
                        {
                            // Every pending command receives unmatched messages; only the logging
                            // variant keeps them. Senders change the map under its lock.
                            lock (pendingCommands)
                            {
                                foreach (SynchronizationWrapper logCommand in pendingCommands.Values)
                                {
                                    logCommand.AddMessage(message);
                                }
                            }
                            // Raised outside the lock, after the pending wrappers have received
                            // the message.
                            if (MessageReceived != null)
                            {
                                MessageReceived(this, message);
                            }
                        }

                        // Reset so that the next byte is read as the following frame's length.
                        payload.Clear();
                        parsingState = ParsingState.ExpectingLength;
                    }
                }
            }
            while (bytesRead > 0);
        }

        private void Disconnect()
        {
            // Called from both Close and the reader thread's finally block; the closed check makes
            // the second call return at once.
            lock (this)
            {
                if (isClosed)
                {
                    return;
                }
                lock (pendingCommands)
                {
                    // The events of pending wrappers are disposed and the map emptied, so no
                    // command stays registered after closing.
                    foreach (KeyValuePair<byte, SynchronizationWrapper> command in pendingCommands)
                    {
                        command.Value.Dispose();
                    }
                    pendingCommands.Clear();
                }
                isClosed = true;
                usbDriver.PrepareDisconnect();
                try
                {
                    usbDriver.Disconnect();
                }
                catch (System.ComponentModel.Win32Exception exception)
                {
                    logger.WarnFormat("Error during disconnect: {0}, {1} ", exception.ErrorCode, exception.ToString());
                    // A Win32Exception with this error code is only logged, so closing completes.
                    // Any other code is rethrown after logging, with isClosed already true.
                    if (exception.ErrorCode != -2147467259)
                    {
                        throw;
                    }
                }
                logger.Info("Closed protocol");
            }
        }

        /// <summary>
        /// Waits up to 5 seconds for the reader to finish and aborts it otherwise. Clearing the
        /// field then lets Open accept again.
        /// </summary>
        private void DisposeReaderThread()
        {
            if (readerThread == null)
            {
                return;
            }
            if (!readerThread.Join(5000))
            {   //wait 5secs
                logger.Warn("Could not shutdown reader thread after 5secs");
                readerThread.Abort();
            }
            readerThread = null;
        }
    }
}
