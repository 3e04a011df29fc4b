/*
 * Logs the exceptions of a faulted task through a logger named after the type argument.
 */
using System;
using System.Threading.Tasks;
using log4net;

namespace Lanlefen
{
	public static class TaskUtils
	{
		public static void LogAsyncExceptions<TLogger>(Task task)
		{
			if (!task.IsFaulted || task.Exception == null)
			{
				return;
			}

			var logger = LogManager.GetLogger(typeof(TLogger));

			// Handle returns true for each inner exception, marking all of them handled, so Handle
			// itself does not rethrow.
			task.Exception.Handle(
				e =>
				{
					logger.Error(e.Message, e);
					return true;
				});
		}
	}
}
