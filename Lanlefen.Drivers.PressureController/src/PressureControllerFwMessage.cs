/*
 * A one-byte command id paired with its payload bytes, describing both commands sent to the device
 * and frames parsed from it.
 */
namespace Lanlefen.Drivers
{
    internal class PressureControllerFwMessage
    {
        internal byte CommandId { get; private set; }
        internal byte[] Payload { get; private set; }
        public PressureControllerFwMessage(byte commandId, byte[] commandPayload)
        {
            CommandId = commandId;
            Payload = commandPayload;
        }
    }
}
