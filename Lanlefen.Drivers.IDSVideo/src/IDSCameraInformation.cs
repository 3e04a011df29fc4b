using System;

namespace Lanlefen.Drivers
{
    /// <summary>
    /// Class for per-camera information
    /// </summary>
    public class IDSCameraInformation : IEquatable<IDSCameraInformation>
    {
        /// <summary>
        /// Used to verify equality in the overloaded class
        /// </summary>
        public int CameraID { get; set; }
        public int DeviceID { get; set; }
        /// <summary>
        /// Flag for whether a camera is being used by another instance of the drive.
        /// Take care of the consequences.
        /// </summary>
        public bool InUse { get; set; }
        /// <summary>
        /// The camera model that is being used
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// The id of the underlying sensor (the one that is producing the physical images)
        /// </summary>
        public int SensorID { get; internal set; }
        /// <summary>
        /// The serial number of the camera that is connected
        /// </summary>
        public string SerialNumber { get; set; }
        public int Status { get; internal set; }

        /// <summary>
        /// Cross-check for the instance data, without regarding whether the camera is being used (=<see cref="InUse"/> flag)
        /// </summary>
        public bool Equals(IDSCameraInformation other)
        {
            if (other == null) return false;
            // InUse is left out on purpose. Strings compare by ordinal value and case, and two
            // null strings count as equal.
            return other.DeviceID == DeviceID && other.CameraID == CameraID &&
                   other.SensorID == SensorID && other.SerialNumber == SerialNumber && other.Model == Model;
        }

        /// <summary>
        /// Because  <see cref="Equals(IDSCameraInformation)"/> is overloaded, the object-related Equals has to be overloaded as well.
        /// </summary>
        public override bool Equals(object other)
        {
            // A null or other-typed argument becomes null here, so the result is false.
            return Equals(other as IDSCameraInformation);
        }

        public override int GetHashCode()
        {
            // Hashes DeviceID only, which stays consistent with Equals because equal entries
            // always share a DeviceID. Keep DeviceID unchanged while an entry sits in a hashed
            // collection, or lookups miss it.
            return DeviceID.GetHashCode();
        }
    }
}
