/*
 * A device exception that carries an integer error code, which defaults to -1 when only a message
 * or an inner exception is given.
 */
using System;

namespace Lanlefen.Exceptions
{
	/// <summary>
	///     Device exception consumed by clients
	/// </summary>
	public class BotException : DeviceException
   {
      /// <summary>
      /// Leaves ErrorCode at 0, unlike the message constructors, which set -1.
      /// </summary>
      public BotException() {}
      public BotException(string message) : this(message, -1) {}
      public BotException(string message, Exception innerException) : base(message, innerException)
      {
         ErrorCode = -1;
      }

      public BotException(string message, int errorCode) : base(message)
      {
         ErrorCode = errorCode;
      }

		/// <summary>
		/// Only the constructors set this value.
		/// </summary>
		public int ErrorCode { get; private set; }
   }
}
