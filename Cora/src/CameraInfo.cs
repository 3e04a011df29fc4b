/*
 * Holds one camera's id, in-use and present state for the settings list, identified only by its
 * serial number, so a stored camera and the same camera found again compare equal. MergeFrom then
 * copies the found camera's state onto the stored instance, and every change raises
 * PropertyChanged through Set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lanlefen.Drivers;

namespace Lanlefen
{
    /// <summary>
    /// A camera as the settings list shows it. Two infos are the same camera when their serial
    /// numbers match.
    /// </summary>
    public class CameraInfo : INotifyPropertyChanged
    {
        private int cameraId;
        private bool inUse;
        private bool isFavorite;
        private bool isPresent;

        public CameraInfo(string serialNumber, int cameraId, bool isPresent)
        {
            SerialNumber = serialNumber;
            this.cameraId = cameraId;
            this.isPresent = isPresent;
        }

        /// <summary>
        /// A camera reported by the driver is present by definition and carries its in-use state.
        /// </summary>
        public CameraInfo(IDSCameraInformation info) : this(info.SerialNumber, info.CameraID, true)
        {
            inUse = info.InUse;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string SerialNumber { get; }

        public int CameraId
        {
            get => cameraId;
            private set => Set(ref cameraId, value);
        }

        public bool InUse
        {
            get => inUse;
            private set => Set(ref inUse, value);
        }

        public bool IsFavorite
        {
            get => isFavorite;
            set => Set(ref isFavorite, value);
        }

        public bool IsPresent
        {
            get => isPresent;
            set => Set(ref isPresent, value);
        }

        /// <summary>
        /// Takes the state of the same camera found again.
        /// </summary>
        public void MergeFrom(CameraInfo other)
        {
            // IsFavorite is not taken over, so the user's mark on the existing instance survives a
            // rescan.
            CameraId = other.CameraId;
            InUse = other.InUse;
            IsPresent = other.IsPresent;
        }

        public override bool Equals(object obj)
        {
            return obj is CameraInfo other && other.SerialNumber == SerialNumber;
        }

        public override int GetHashCode()
        {
            // Matches Equals by using only the serial number; a null serial hashes to 0.
            return SerialNumber?.GetHashCode() ?? 0;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            // Two arguments resolve to the static object.Equals on the boxed values, so setting an
            // unchanged value raises no event.
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
