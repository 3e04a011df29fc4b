/*
 * Turns a log message code and optional parameters into a single-line record, and turns such a
 * record back into a semicolon-separated CSV line. The record is a fixed-width local timestamp,
 * the numeric message code and the cleaned parameters, joined by spaces. FormatAfterDecryption
 * depends on that layout: it cuts the timestamp by the width of the format string and takes the
 * code as the text up to the next space.
 */
namespace Lanlefen.Logging
{
    using System;
    using System.Text.RegularExpressions;

    public class BinaryLogFormatter
    {
        private static string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public static string CSV_HEADER = "timestamp;message;parameters";

        public static string CSV_SEPARATOR = ";";

        public static string FormatForEncryption(SystemLogMessage message, string parameters = "")
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            string timestamp = DateTime.Now.ToString(DATE_TIME_FORMAT);
            // Whitespace runs collapse to one space and semicolons become spaces, so the
            // parameters can never add a CSV field once the record is converted back.
            parameters = Regex.Replace(parameters, @"\s+", " ").Trim();
            parameters = parameters.Replace(CSV_SEPARATOR, " ");

            if (parameters.Length > 0)
            {
                return string.Format("{0} {1} {2}", timestamp, (int)message, parameters);
            }
            else
            {
                return string.Format("{0} {1}", timestamp, (int)message);
            }
        }

        public static string FormatAfterDecryption(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (String.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("Cannot be only whitespace", "message");
            }

            // The timestamp is cut by the format string's length, which matches the formatted
            // width (19 characters). Input shorter than that makes Substring throw.
            string timestamp = message.Substring(0, DATE_TIME_FORMAT.Length);
            string parameters = String.Empty;
            int code;
            // Example: a 19-character timestamp followed by " 42 a b" puts the next space at index
            // 22, so codeLength is 22 - 20 = 2, code is 42, and the parameters start at 19 + 2 + 2
            // = 23, giving "a b".
            int nextSeparator = message.IndexOf(' ', timestamp.Length + 1);

            if (nextSeparator > 0)
            {
                int codeLength = nextSeparator - (timestamp.Length + 1);
                code = Convert.ToInt32(message.Substring(timestamp.Length + 1, codeLength));
                parameters = message.Substring(timestamp.Length + codeLength + 2);
            }
            else
            {
                code = Convert.ToInt32(message.Substring(timestamp.Length + 1));
            }

            // The code is cast to SystemLogMessage, so the member name is written. A value with no
            // matching member prints as its number.
            return timestamp + CSV_SEPARATOR + ((SystemLogMessage)code) + CSV_SEPARATOR + parameters;
        }
    }
}
