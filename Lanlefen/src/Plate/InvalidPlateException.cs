/*
 * Exception for an invalid plate, which can add the plate's text in parentheses to a fixed
 * message.
 */
using System;

namespace Lanlefen.Plate
{
	public class InvalidPlateException : Exception
	{
		public InvalidPlateException()
		{
		}

		/// <summary>
		/// For plate "X9", the message becomes "The plate is not valid. (X9)".
		/// </summary>
		public InvalidPlateException(string plate)
			: base(message + " (" + plate + ")")
		{
		}


		public InvalidPlateException(string plate, Exception inner)
			: base(message + " (" + plate + ")", inner)
		{
		}


		private static string message = "The plate is not valid.";
	}
}
