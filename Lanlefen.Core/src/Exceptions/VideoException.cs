/*
 * An exception for video errors with the standard Exception constructors unchanged; it does not
 * derive from DeviceException.
 */
using System;

namespace Lanlefen.Exceptions
{
	public class VideoException : Exception
   {
      public VideoException() {}

      public VideoException(string message) : base(message) {}

      public VideoException(string message, Exception innerException) : base(message, innerException) {}
   }
}
