using System;

namespace Lanlefen
{
    /// <summary>
    /// A driver failed; DriverName tells which one.
    /// </summary>
    public class DriverException : Exception
    {
        public DriverException(string message, string driverName) : base(message)
        {
            DriverName = driverName;
        }

        public DriverException(string message, string driverName, Exception innerException) : base(message, innerException)
        {
            DriverName = driverName;
        }

        public string DriverName { get; private set; }
    }

    /// <summary>
    /// A driver could not bring its device into a working state.
    /// </summary>
    public class InitializationException : DriverException
    {
        public InitializationException(string message, string driverName) : base(message, driverName)
        {
        }
    }
}
