/*
 * A command awaiting its reply. The reader thread stores the reply payload and sets the event the
 * sender is blocked on. Unmatched messages are passed to AddMessage, which does nothing here.
 */
using System;
using System.Threading;

namespace Lanlefen.Drivers
{
    internal class SynchronizationWrapper : PressureControllerFwMessage, IDisposable
    {
        internal readonly ManualResetEventSlim WaitHandle;
        internal byte[] Response { get; private set; }
        internal SynchronizationWrapper(byte commandId, byte[] commandPayload) : base(commandId, commandPayload)
        {
            WaitHandle = new ManualResetEventSlim();
        }
        /// <summary>
        /// Response is written before Set, so a waiter woken by the event reads the reply.
        /// </summary>
        internal void SetResponse(byte[] response)
        {
            Response = response;
            WaitHandle.Set();
        }
        public void Dispose()
        {
            Dispose(true);
        }
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                WaitHandle.Dispose();
            }
        }
        internal virtual void AddMessage(PressureControllerFwMessage message) { }
    }
}
