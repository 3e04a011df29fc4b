/*
 * The base exception for device errors, whose three standard Exception constructors pass straight
 * through to the base; BotException derives from it.
 */
using System;

namespace Lanlefen.Exceptions
{
	/// <summary>
	///     Device exception consumed by clients
	/// </summary>
	public class DeviceException : Exception
   {
      public DeviceException() {}
      
      public DeviceException(string message) : base(message) {}

      public DeviceException(string message, Exception innerException) : base(message, innerException) {}
   }
}
