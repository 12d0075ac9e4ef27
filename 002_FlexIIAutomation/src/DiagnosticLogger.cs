using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace FlexIIAutomation
{
    /// <summary>
    /// Builds up log text from any thread in one static buffer, and a single background thread
    /// writes the whole buffer to an hourly file.
    /// </summary>
    public class DiagnosticLogger
    {
        #region Fields
        /// <summary>
        /// The buffer is static and is shared by every instance, while each instance has its own
        /// worker thread.
        /// </summary>
        private static StringBuilder m_logBuffer = new StringBuilder(bufferCapacity);
        private static int m_overruns = 0;

        internal Thread m_workerThread = null;
		protected static AutoResetEvent m_queueEvent = new AutoResetEvent(false);
        protected bool m_exit = false;

        private int m_currentLogFileHour;
        private string m_currentLogFileName = string.Empty;
        private string LogPath = @"C:\Logs";
		#endregion

		/// <summary>
		/// The limit is four times the capacity (32768 chars with 8192). A message that would reach
		/// it is counted as an overrun and not kept.
		/// </summary>
		const int bufferCapacity = 8192;   // 8K Log Buffers, 32K MAX then add messages get dropped

		#region Public Methods
		public DiagnosticLogger()
		{
			m_workerThread = new Thread(this.MessageProcessingLoop);
			m_workerThread.Name = "DiagnosticLogger";
			// Runs at low priority so logging takes no time from socket handling; while the writer
			// lags, messages collect in the buffer.
			m_workerThread.Priority = ThreadPriority.BelowNormal;
			m_workerThread.Start();
		}

		private void MessageProcessingLoop()
		{
			Queue<string> outputBuffers = new Queue<string>();
			string bufferedMessage;

			while (!m_exit)
			{
				// The event is auto-reset, so many Set calls made before the wake-up cause one
				// pass that writes everything buffered so far.
				m_queueEvent.WaitOne();

				try
				{
					lock (m_logBuffer)
					{
						if (m_overruns > 0)
						{
							// The number of dropped messages is written in place of the messages
							// themselves, so the file shows how much was lost.
							m_logBuffer.Append("\r\n *** Logger Overrun: ");
							m_logBuffer.Append(m_overruns.ToString());
							m_overruns = 0;
 						}

						bufferedMessage = m_logBuffer.ToString();
						// The buffer is swapped for a new one, but the file write below still runs
						// inside the lock, so producers wait while the disk is written.
						m_logBuffer = new StringBuilder(bufferCapacity);

						LogToFile(bufferedMessage);
					}
				}
				catch (Exception ex)
				{
					FlexIIAutomationUtility.LogException("MessageProcessingLoop", ex);
				}
			}
			FlexIIAutomationUtility.SystemTrace("Diagnostic Logger Thread Stopping!");
		}

		public void Stop()
		{
			FlexIIAutomationUtility.SystemTrace("Stopping Diagnostic Logger");

			m_exit = true;
			// Wakes the worker so it sees m_exit, and anything still in the buffer is written once
			// more before the thread ends.
			m_queueEvent.Set();
		}

		public static void BufferLogMessage(string message)
		{
			lock (m_logBuffer)
			{
				// The sum of both lengths is checked against the limit, so one very long message
				// is dropped even when the buffer is empty.
				if ((m_logBuffer.Length + message.Length) < (m_logBuffer.Capacity * 4))  // buffers can overflow, but up to 4 entries can be partially inserted.  After that, buffer overruns.
				{
					m_logBuffer.Append(message);
				}
				else
				{
					m_overruns++;
				}
			}
			m_queueEvent.Set();
		}

		public void LogToFile(string message)
		{
			// Create a FileName based on the time.  Start a new file EVERY HOUR
			var traceTime = DateTimeOffset.Now;

			// A new file name is built on the first write and whenever the clock hour changes, so
			// each file holds at most one clock hour of logs.
			if (m_currentLogFileName.Length == 0 || m_currentLogFileHour != traceTime.Hour)
			{
				if (LogPath == null)
					return;

				StringBuilder sb = new StringBuilder(100);
				sb.Append(@"\");
				sb.Append("AutomationClient");
				sb.Append('_');
				sb.Append(traceTime.ToString("yyyy-MM-dd_HHmmss"));
				m_currentLogFileName = sb.ToString();

				m_currentLogFileName = NormalizeName(m_currentLogFileName);
				// The file name starts with a backslash, so LogPath must not end with one.
				m_currentLogFileName = LogPath + m_currentLogFileName + ".Log";

				// Can't purge logs here.  Other instances may be using the log file.  Purging is not random to keep control.

				// Force new filename after an hour
				m_currentLogFileHour = traceTime.Hour;
			}

			// Start of the critical Section

			try
			{
				lock (this)
				{
					if (!File.Exists(m_currentLogFileName))
					{
						using (StreamWriter sw = File.CreateText(m_currentLogFileName))
						// Avoid text corruption from other threads in class library - log loss is better than log corruption
						{
							sw.Write(message);
						}
					}
					else
					{
						using (StreamWriter sw = File.AppendText(m_currentLogFileName))
						// Avoid text corruption from other threads in class library - log loss is better than log corruption
						{
							sw.Write(message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			
		}

		/// <summary>
		/// Swaps slash, colon, dot and comma for underscores; the dot swap is why the extension is
		/// added only after this call.
		/// </summary>
		public static string NormalizeName(string name)
		{
			StringBuilder normalizedName = new StringBuilder(name);
			normalizedName.Replace('/', '_');
			normalizedName.Replace(':', '_');
			normalizedName.Replace('.', '_');
			normalizedName.Replace(',', '_');
			return normalizedName.ToString();
		}

#endregion
    }
}
