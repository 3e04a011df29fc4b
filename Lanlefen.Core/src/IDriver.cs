using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lanlefen
{
    /// <summary>
    /// A device driver; callers dispose it when done.
    /// </summary>
    public interface IDriver : IDisposable
    {
    }

    /// <summary>
    /// A driver for a device that must be connected before use and can be paused while connected.
    /// </summary>
    public interface IConnectableDriver : IDriver
    {
        /// <summary>
        /// Check if the device was successfully connected
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Check whether a connected driver was deactivated using Deactivate. In some cases, a driver can be deactivated
        /// because it would interfere communication with other drivers, for example.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Connect the device. Will only be called once, before the first Startup command.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnect the device. Will only be called once, after the last shutdown command.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Will reactivate communication with the connected device
        /// </summary>
        void Activate();

        /// <summary>
        /// Will deactivate communication with the connected device.
        /// Can only be called for connected devices.
        /// </summary>
        void Deactivate();
    }

    /// <summary>
    /// Finds all connected devices of one driver kind. DllLoader treats an empty result as "nothing
    /// detected" and falls back to a single driver.
    /// </summary>
    public interface IDeviceEnumerator<T> where T:IConnectableDriver
    {
        IList<T> DetectDevices();
    }
}
