/*
 * Exposes a COM-visible log method that writes messages to the console and to a log file. The
 * logger and its instance id are static, so all instances share one LogTracker, created on the
 * first log call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using Debugging;
using Logging;

namespace ExpertModals {
	[ComVisible(true)]
	public class WebBrowserLogger {

		[NonSerialized]
		private static LogTracker Logger;
		
		private void InitializeLogTracker() {

			if (Logger == null) {
				// The first 8 characters of a new GUID name both the logger and its log file, and
				// are kept for later calls.
				string unique_instance_name = _logger_instanceid;
				if (unique_instance_name == null)
					unique_instance_name = Guid.NewGuid().ToString().Substring(0, 8);

				_logger_instanceid = unique_instance_name;
				Logger = LogManager.GetLogger(unique_instance_name);
			}

			if (!Logger.Initialized)
				Logger.Initialize("OPC Expert Rest API Server/Log Files", typeof(BrowserTrend).Name + "." + _logger_instanceid);
		}

		[NonSerialized]
		private static string _logger_instanceid;

		public void log(string message) {
			// Any exception from writing or initializing is swallowed, so a logging failure is
			// never passed on to the caller.
			try {
				Console.WriteLine("Web Browser: {0}", message);
				InitializeLogTracker();
				Logger.WriteInfo(message);
			}
			catch(Exception) {
			}
		}
	}

}
