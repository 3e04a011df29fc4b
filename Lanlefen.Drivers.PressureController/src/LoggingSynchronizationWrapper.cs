/*
 * A pending command that keeps every unmatched message the reader hands to it while it waits, so
 * the caller gets them back as a log.
 */
using System.Collections.Generic;

namespace Lanlefen.Drivers
{
    internal class LoggingSynchronizationWrapper : SynchronizationWrapper
    {
        private IList<PressureControllerFwMessage> messages = new List<PressureControllerFwMessage>();
        public LoggingSynchronizationWrapper(byte commandId, byte[] commandPayload) : base(commandId, commandPayload) { }
        internal IEnumerable<PressureControllerFwMessage> MessageLog { get { return messages; } }
        internal override void AddMessage(PressureControllerFwMessage message)
        {
            messages.Add(message);
        }
    }
}
