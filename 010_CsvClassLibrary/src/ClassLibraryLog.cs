using System;
using System.Diagnostics;

namespace CsvClassLibrary
{
	/// <summary>
	/// The library's log: each line goes, time-stamped, to the trace listeners of the program
	/// that loads the library.
	/// </summary>
	public static class ClassLibraryLog
	{
		public static void Write(string message)
		{
			Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message, "CsvClassLibrary");
		}

		public static void WriteLog(string message) => Write(message);
	}
}
