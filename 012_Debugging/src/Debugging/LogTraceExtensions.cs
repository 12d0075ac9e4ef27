/*
 * Attaches a continuation that runs only when the task faults and passes its AggregateException to
 * LogTrace.WriteError, optionally with an error code.
 */
using System;
using System.Threading.Tasks;

namespace Debugging
{
	public static class LogTraceExtensions
	{
		public static void LogTraceException(this Task task)
		{
			task.ContinueWith(
				t => LogTrace.WriteError(t.Exception), TaskContinuationOptions.OnlyOnFaulted
			);
		}
		public static void LogTraceException(this Task task, uint error_code)
		{
			task.ContinueWith(
				t => LogTrace.WriteError(error_code, t.Exception, null), TaskContinuationOptions.OnlyOnFaulted
			);
		}
	}
}
