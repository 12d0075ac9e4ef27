/*
 * Writes levelled text log messages through an NLog file target and comma-joined rows to a CSV
 * file through a TextWriterTraceListener. Initialize or InitializeCSV(directory, fileindicator)
 * must succeed before any write: each sets the Initialized flag that the write methods check.
 * LoggingLevel gates text writes: info and method-trace writes are skipped at Error, Warning and
 * Off, warnings at Error and Off, and errors only at Off, while WriteImportantInfo ignores the
 * level. An ObjectDisposedException from the logger clears the flag, so later writes return
 * silently.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;
using NLog;
using NLog.Filters;
using NLog.Targets;
using System.Timers;
using System.Reflection;

namespace Debugging
{
	public class LogTester
	{
		TraceSource mySource = new TraceSource(" ", SourceLevels.All);
		TraceSource myCSVSource = new TraceSource(" ", SourceLevels.All);
		private string CSVFilePath;
		private TextWriterTraceListener CSVListener;
		private bool m_initialized = false;

		/// <summary>
		/// UriBuilder.Path gives the unescaped, forward-slash path of the executing assembly; any
		/// "/Expert Resources" segment is stripped and the containing directory is returned, or the
		/// path itself when GetDirectoryName yields null.
		/// </summary>
		public string ExpertDirectory
		{
			get
			{
				string codeBase = Assembly.GetExecutingAssembly().CodeBase;
				UriBuilder uri = new UriBuilder(codeBase);
				string path = Uri.UnescapeDataString(uri.Path);
				path = path.Replace("/Expert Resources", "");
				if (Path.GetDirectoryName(path) == null)
					return path;
				return Path.GetDirectoryName(path);
			}
		}
		private string MainFilePath { get; set; }
		private string MethodFilePath { get; set; }
		public string FileIndicator { get; private set; }
		public string FolderName { get; private set; }
		public FilterChoices LoggingLevel { get; set; }
		/// <summary>
		/// Used as ArchiveAboveSize in decimal megabytes: 100 * 1000 * 1000 = 100,000,000 bytes,
		/// computed in uint, so it fits only for limits up to 4294.
		/// </summary>
		public uint FileSizeLimitMB { get; private set; } = 100;
		public bool Initialized
		{
			get
			{
				return m_initialized;
			}
		}
		/// <summary>
		/// A rooted directory is used as given, but FolderName becomes its parent; a relative one
		/// is placed under ExpertDirectory. Any exception, including one from the NLog
		/// configuration call, leaves Initialized false.
		/// </summary>
		public void Initialize(string directory, string fileindicator)
		{
			string fullpath;
			if (Path.IsPathRooted(directory))
			{
				FolderName = Path.GetDirectoryName(directory);
				fullpath = directory;
			}
			else
			{
				FolderName = directory;
				string path = ExpertDirectory + @"\";
				fullpath = Path.Combine(path, FolderName);
			}

			// Set before the try, so the level is reset to Debug even when initialization fails.
			LoggingLevel = FilterChoices.Debug;
			try
			{
				FileIndicator = fileindicator;
				Directory.CreateDirectory(fullpath);
				MainFilePath = Path.Combine(fullpath, GetFileName(FileIndicator));
				// The stamp has whole seconds plus an optional tenths digit (07.3 s gives
				// "07-3"-style "073", 07.0 s gives "07"), so two calls within one tenth collide;
				// waiting one second gives a new name.
				if (File.Exists(MainFilePath))//See if we accidentally find the same filename
				{
					System.Threading.Thread.Sleep(1000);//give the old file some time to be freed
					MainFilePath = Path.Combine(fullpath, GetFileName(FileIndicator));
				}
				var fileTarget = new FileTarget(MainFilePath)
				{
					FileName = MainFilePath,
					ArchiveAboveSize = FileSizeLimitMB * 1000 * 1000,
					Layout = @"${longdate}|${level:uppercase=true}|${message}",
					KeepFileOpen = false,//This is important. It sets the method of handling the access and merging on our behalf
					ConcurrentWrites = false,//This is must as well. We don't need concurrent, but rather exclusive write handling abilities
				};

				// The rule matches every logger name, so this file also gets other loggers'
				// output, and each Initialize call adds one more target.
				NLog.LogManager.Configuration.AddRuleForAllLevels(fileTarget);

				m_logger = NLog.LogManager.GetLogger(FileIndicator);
			}
			catch (Exception)
			{
				m_initialized = false;
				return;
			}
			m_initialized = true;
		}
		/// <summary>
		/// Produces "&lt;timestamp&gt;.&lt;name&gt;.log"; the two methods below differ only in
		/// suffix.
		/// </summary>
		private string GetFileName(string name)
		{
			string year = DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ssF");
			return $"{year}.{name}.log";
		}
		private string GetCSVFileName(string name)
		{
			string year = DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ssF");
			return $"{year}.{name}.csv";
		}
		private string GetMethodFileName(string name)
		{
			string year = DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ssF");
			return $"{year}.{name}.Method.log";
		}
		/// <summary>
		/// Creates the file under "Expert CSV Files" but never sets Initialized, so only the string
		/// overload of WriteCSV writes unless Initialize succeeded. Seconds use "D3", so 7 seconds
		/// appears as "007". A failure reaches WriteError, which logs only if already initialized.
		/// </summary>
		public void InitializeCSV()
		{
			try
			{
				string directory = ExpertDirectory;
				string path = Path.Combine(directory, "Expert CSV Files");
				Directory.CreateDirectory(path);
				CSVFilePath = path + "\\ExpertCSVOutput " + DateTime.Now.Year.ToString("D4") + "-" + DateTime.Now.Month.ToString("D2") + "-" + DateTime.Now.Day.ToString("D2") + "--" + DateTime.Now.Hour.ToString("D2") + "-" + DateTime.Now.Minute.ToString("D2") + "-" + DateTime.Now.Second.ToString("D3") + ".csv";
				CSVListener = new TextWriterTraceListener(CSVFilePath, "CSVListener");
				myCSVSource.Switch = new SourceSwitch("CSVSwitch");
				myCSVSource.Listeners.Remove("Default");
				myCSVSource.Listeners.Add(CSVListener);
				myCSVSource.Switch.Level = SourceLevels.All;
				// Opening with append false truncates any existing file; AutoFlush makes every row
				// reach disk at once.
				CSVListener.Writer = new StreamWriter(CSVFilePath, false);
				(CSVListener.Writer as StreamWriter).AutoFlush = true;
			}
			catch (Exception ex)
			{
				WriteError("There was a problem in InitializeCSV() in LogTrace.cs, exception: " + ex.Message);
			}
		}
		/// <summary>
		/// Resolves the folder as Initialize does and overwrites FileIndicator; a failure clears
		/// Initialized even if Initialize had succeeded.
		/// </summary>
		public void InitializeCSV(string directory, string fileindicator)
		{
			try
			{
				string fullpath;
				if (Path.IsPathRooted(directory))
				{
					FolderName = Path.GetDirectoryName(directory);
					fullpath = directory;
				}
				else
				{
					FolderName = directory;
					string path = ExpertDirectory + @"\";
					fullpath = Path.Combine(path, FolderName);
				}

				FileIndicator = fileindicator;
				Directory.CreateDirectory(fullpath);
				CSVFilePath = Path.Combine(fullpath, GetCSVFileName(FileIndicator));
				if (File.Exists(CSVFilePath))//See if we accidentally find the same filename
				{
					System.Threading.Thread.Sleep(1000);//give the old file some time to be freed
					CSVFilePath = Path.Combine(fullpath, GetCSVFileName(FileIndicator));
				}

				CSVListener = new TextWriterTraceListener(CSVFilePath, FileIndicator);
				myCSVSource.Switch = new SourceSwitch("CSVSwitch");
				myCSVSource.Listeners.Remove("Default");
				myCSVSource.Listeners.Add(CSVListener);
				myCSVSource.Switch.Level = SourceLevels.All;
				CSVListener.Writer = new StreamWriter(CSVFilePath, false);
				(CSVListener.Writer as StreamWriter).AutoFlush = true;
			}
			catch (Exception ex)
			{
				WriteError("There was a problem in InitializeCSV() in LogTrace.cs, exception: " + ex.Message);
				m_initialized = false;
				return;
			}
			// Creates a logger only if Initialize has not, so the text write methods always have
			// one once Initialized is true.
			LoggingLevel = FilterChoices.Debug;
			if (m_logger == null)
				m_logger = NLog.LogManager.GetLogger(typeof(LogTester).FullName);
			m_initialized = true;
		}
		public void ReInitialize()
		{
		}
		public void UnInitialize()
		{
		}
		/// <summary>
		/// Goes through the params overload, so headers obey the same initialized and level checks
		/// as rows.
		/// </summary>
		public void SetHeaderCSV(params object[] headers) => WriteCSV(headers);
		public string GetDateAndTime()
		{
			string dateAndTime = "";
			DateTime dt = DateTime.Now;
			dt = dt.ToLocalTime();
			dateAndTime = dt.ToShortDateString();
			dateAndTime += "\t" + DateTime.Now.ToLocalTime().ToLongTimeString();
			return dateAndTime;
		}
		public void ChangeLoggingLevel(FilterChoices sLevel)
		{
			LoggingLevel = sLevel;
		}
		public void WriteCSV(string csv)
		{
			// Skips the initialized and level checks; it writes whenever a CSV listener exists.
			CSVListener?.WriteLine(csv);
		}
		public void WriteCSV(params object[] objects)
		{
			// Values are neither quoted nor escaped, and null becomes an empty field: (1, "a",
			// null) builds "1,a,," and the trailing comma is cut, giving "1,a,". An empty array
			// writes an empty line.
			if (!m_initialized || LoggingLevel == FilterChoices.Off || objects == null)
				return;
			StringBuilder line = new StringBuilder();
			for (int i = 0; i < objects.Length; i++)
			{
				line.Append(objects[i] + ",");

			}
			string csvLine = line.ToString();
			if (csvLine.EndsWith(","))
			{
				csvLine = csvLine.Remove(csvLine.Length - 1, 1);
			}
			WriteCSV(csvLine);
		}
		/// <summary>
		/// Set before Initialized becomes true in both initializers, so it is non-null whenever the
		/// flag is set.
		/// </summary>
		private NLog.Logger m_logger;
		public void WriteMethodLog(bool entering, string message)
		{
			if (!m_initialized) return;
			if (LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning || LoggingLevel == FilterChoices.Off)
				return;
			try
			{
				// Logged at Info; a null message throws here and is swallowed by the general
				// catch.
				m_logger.Info(message.Insert(0, entering ? "Entering " : "Leaving "));
			}
			catch (ObjectDisposedException)
			{
				m_initialized = false;
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Each item is followed by ", ", the last included: (1, "b") logs "Entering 1, b, ".
		/// </summary>
		public void WriteMethodLog(bool entering, params object[] list)
		{
			if (!m_initialized) return;

			if (LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning || LoggingLevel == FilterChoices.Off)
				return;
			StringBuilder s = new StringBuilder();
			if (list != null)
			{
				foreach (object o in list)
				{
					s.Append(o?.ToString() + ", ");
				}
			}
			WriteMethodLog(entering, s.ToString());
		}
		public void WriteInfo(string message)
		{
			if (!m_initialized) return;

			if (LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning || LoggingLevel == FilterChoices.Off)
				return;
			try
			{
				m_logger.Info(message);
			}
			catch (ObjectDisposedException)
			{
				m_initialized = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}

		}
		/// <summary>
		/// Reached when two or more values follow the message, since a single value selects the
		/// object overload; the joined text is appended by the string overload.
		/// </summary>
		public void WriteInfo(string message, params object[] list)
		{
			if (!m_initialized) return;

			if (LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning || LoggingLevel == FilterChoices.Off)
				return;
			StringBuilder s = new StringBuilder();
			if (list != null)
			{
				foreach (object o in list)
					s.Append(o?.ToString() + ", ");
			}
			WriteInfo(message, s.ToString());
		}
		/// <summary>
		/// Arrays and generic lists print one item per line with its length, e.g. ["ab","c"] gives
		/// "msgab (Length= 2)" then "c (Length= 1)"; an empty list appends "The list is empty". A
		/// non-generic ArrayList goes to ToString. A null param or item throws and is rethrown.
		/// </summary>
		public void WriteInfo(string message, object param)
		{
			if (!m_initialized) return;
			if (LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning || LoggingLevel == FilterChoices.Off)
				return;
			try
			{
				StringBuilder s = new StringBuilder(message);
				if (param is Array || (param is System.Collections.IList && param.GetType().IsGenericType))
				{
					var list = param as System.Collections.IList;
					if (list.Count == 0)
						s.Append("The list is empty");
					else
					{
						foreach (var par in list)
						{
							s.Append(par.ToString() + " (Length= " + par.ToString().Length.ToString() + ")" + Environment.NewLine);
						}
						// Environment.NewLine is "\r\n" on Windows, so these two characters are
						// the final line break.
						s = s.Remove(s.Length - 2, 2);//removing last "new line"
					}
				}
				else
				{
					s.Append(param.ToString());
				}
				m_logger.Info(s.ToString());
			}
			catch (ObjectDisposedException)
			{
				m_initialized = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public void WriteInfo(string message, string sparam)
		{
			if (!m_initialized) return;

			if (LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning || LoggingLevel == FilterChoices.Off)
				return;
			try
			{
				m_logger.Info(message + sparam);
			}
			catch (ObjectDisposedException)
			{
				m_initialized = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Logs at Info regardless of LoggingLevel, even at Off.
		/// </summary>
		public void WriteImportantInfo(string s)
		{
			if (!m_initialized) return;

			try
			{
				m_logger.Info(s);
			}
			catch (ObjectDisposedException)
			{
				m_initialized = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public void WriteWarning(string s)
		{
			if (!m_initialized) return;

			if (LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Off)
				return;
			try
			{
				m_logger.Warn(s);
			}
			catch (ObjectDisposedException)
			{
				m_initialized = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public void WriteError(string message)
		{
			if (!m_initialized) return;

			if (LoggingLevel == FilterChoices.Off)
				return;
			try
			{
				m_logger.Error(message);
			}
			catch (ObjectDisposedException)
			{
				m_initialized = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Splits at '\r', drops each piece's leading '\n', indents every piece after the first
		/// with seven tabs and joins them with new lines; "a\r\nb" becomes "a", newline, seven
		/// tabs, "b". Every piece must be non-empty: an empty message or one ending in '\r' makes
		/// str[0] throw. Then prefixes two tabs, date and time, and thread id.
		/// </summary>
		private string StringParse(string message)
		{
			string[] strList = message.Split('\r');
			bool first = true;
			message = "";
			foreach (string str in strList)
			{
				string str2 = str;
				if (str[0] == '\n')
				{
					str2 = str.Remove(0, 1);
				}
				if (!first)
				{
					str2 = "\t\t\t\t\t\t\t" + str2;
				}
				else
				{
					first = false;
				}
				message += str2;
				message += Environment.NewLine;
			}
			// Split always returns at least one piece, so this always removes the trailing new
			// line.
			if (!first)
			{
				message = message.Remove(message.Length - 2, 2);
			}
			message = message.Insert(0, "\t\t" + GetDateAndTime() + "\t" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + "\t");
			return message;
		}
	}
}
