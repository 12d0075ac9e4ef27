using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Collections;
using Debugging;
using DebuggingTools;


namespace Debugging 
{
public class LogTracker
	{
		Dictionary<string, TraceSource> Sources = new Dictionary<string, TraceSource>();

		TraceSource myCSVSource = new TraceSource(" ", SourceLevels.All);
		string MainFilePath;
		string CSVFilePath;
		private TextWriterTraceListener CSVListener;
		/// <summary>
		/// The setter does nothing, so the path can only change through MainFilePath.
		/// </summary>
		public string sMainFilePath { get { return MainFilePath; } private set { } }

		private Logger m_logger;

		private enum SizeUnits { Byte, KB, MB, GB, TB, PB, EB, ZB, YB }

		public uint FileSizeLimitMB { get; private set; } = 5;
		public int FileCountLimitForLive { get; set; } = 5;
		public uint FolderSizeLimitMB { get; set; } = 100;

		public int MonitoringInterval { get; set; } = 10000;

		public string ExpertDirectory
		{
			get
			{
				// CodeBase is a file URI, so spaces arrive as %20 and have to be unescaped.
				// Dropping "/Expert Resources" makes an assembly loaded from that subfolder
				// resolve to its parent folder.
				string codeBase = Assembly.GetExecutingAssembly().CodeBase;
				UriBuilder uri = new UriBuilder(codeBase);
				string path = Uri.UnescapeDataString(uri.Path);
				path = path.Replace("/Expert Resources", "");
				return Path.GetDirectoryName(path) ?? path;
			}
		}

		public string FolderName { get; private set; }
		public string FileIndicator { get; private set; }

		public FilterChoices LoggingLevel { get; set; }

		bool m_initialized = false;
		public bool Initialized { get { return m_initialized; } }

		public void AddWindow(DebugWindow debugwindow)
		{ }

		public void RemoveWindow(DebugWindow listview)
		{ }

		/// <summary>
		/// This method must be called before writing anything to the log
		/// </summary>
		/// <param name="directory">Directory is created in exe local directory: "PartnerApp/DLL/<DirectoryName>" </param>
		/// <param name="fileindicator">String to be written in the written file</param>
		public void Initialize(string directory, string fileindicator)
		{
			string fileDirPath;
			if (Path.IsPathRooted(directory))
			{
				// With a rooted path, the logs go into that directory itself, and FolderName
				// becomes its parent.
				FolderName = Path.GetDirectoryName(directory);
				fileDirPath = directory;
			}
			else
			{
				FolderName = directory;
				string expertDir = ExpertDirectory + "\\";
				fileDirPath = Path.Combine(expertDir, FolderName);
			}
			
			LoggingLevel = FilterChoices.Debug;

			try
			{
				FileIndicator = fileindicator;
				// create the file directory if it doesn't exist
				Directory.CreateDirectory(fileDirPath);
				// create path name from yyyy-mm-dd--hh-mm-ss.file.txt
				MainFilePath = Path.Combine(fileDirPath, GetFileName(FileIndicator));

				// The name only has tenths-of-second resolution, so a second instance started in
				// the same moment could collide. Waiting one second before rebuilding the name
				// guarantees a different timestamp.
				if (File.Exists(MainFilePath))
				{
					Thread.Sleep(1000);
					MainFilePath = Path.Combine(fileDirPath, GetFileName(FileIndicator));
				}

				// create file target
				FileTarget target = new FileTarget(MainFilePath) //(name)
				{
					FileName = MainFilePath,
				};
				// This uses decimal megabytes, so 5 gives 5,000,000 bytes. The folder check in
				// ToSize divides by 1024², so the two limits use different units.
				target.ArchiveAboveSize = (FileSizeLimitMB * 1000000);
				target.Layout = "${longdate}|${level:uppercase=true}|${message}";
				// The file is reopened on every write so that MonitorFiles can delete or archive
				// it between writes.
				target.KeepFileOpen = false;
				target.ConcurrentWrites = false;
				target.Name = MainFilePath;

				// create NLog log config object if it was not already created
				if (NLog.LogManager.Configuration == null)
					NLog.LogManager.Configuration = new LoggingConfiguration();

				// add target, rule and reload
				NLog.LogManager.Configuration.AddTarget(target);
				// The rule's logger-name pattern is the file path itself, so only the logger
				// fetched below under that same name writes to this target. The final flag stops
				// that logger's events from also reaching rules added later. Each Initialize call
				// therefore gets its own file without disturbing other instances.
				NLog.LogManager.Configuration.AddRuleForAllLevels(target, MainFilePath, true);
				// This name must match the rule pattern above, or messages reach no target.
				m_logger = LogManager.GetLogger(MainFilePath);

				// Loggers created before this rule existed only pick it up after this reconfigure.
				LogManager.ReconfigExistingLoggers();

				// This is a background thread, so the endless monitoring loop never keeps the
				// process alive. One thread is started per successful Initialize call.
				Thread monitorThread = new Thread(() => MonitorFiles(MainFilePath))
				{
					IsBackground = true
				};
				monitorThread.Start();

				// This is set only after every step has succeeded. Until then, all Write methods
				// return without logging.
				m_initialized = true;
			} catch (Exception ex)
			{
				// If setup fails, logging stays disabled. The exception is not reported because
				// WriteError itself needs an initialized logger.
				m_initialized = false;
			}
		}

		private string GetFileName(string name)
		{
			// "F" appends tenths of a second and is left out when that digit is zero. At
			// 14:05:07.3 the name is "...--14-05-073.<name>.txt", and at 14:05:07.0 it is
			// "...--14-05-07.<name>.txt".
			return string.Format("{0}.{1}.txt", DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ssF"), name);
		}

		public void InitializeOLD(string folderorpathname, string fileindicator)
		{
			string fileDirPath = "";
			if (Path.IsPathRooted(folderorpathname))
			{
				FolderName = Path.GetDirectoryName(folderorpathname);
				fileDirPath = folderorpathname;
			}
			else
			{
				FolderName = folderorpathname;
				string expertDir = ExpertDirectory + "\\";
				fileDirPath = Path.Combine(expertDir, FolderName);
			}

			LoggingLevel = FilterChoices.Debug;

			try
			{
				// create the file directory if it doesn't exist
				Directory.CreateDirectory(fileDirPath);
				// create path name from yyyy-mm-dd--hh-mm-ss.<fileindicator>.txt
				MainFilePath = Path.Combine(fileDirPath,
					DateTime.Now.Year.ToString("D4") +
					"-" + DateTime.Now.Month.ToString("D2") +
					"-" + DateTime.Now.Day.ToString("D2") +
					"--" + DateTime.Now.Hour.ToString("D2") +
					"-" + DateTime.Now.Minute.ToString("D2") +
					"-" + DateTime.Now.Second.ToString("D3") + "." +
					fileindicator +
					".txt");

				// if the file already exists, pause for 1 sec and create new file name
				if (File.Exists(MainFilePath))
				{
					Thread.Sleep(1000);
					MainFilePath = Path.Combine(fileDirPath,
						DateTime.Now.Year.ToString("D4") +
						"-" + DateTime.Now.Month.ToString("D2") +
						"-" + DateTime.Now.Day.ToString("D2") +
						"--" + DateTime.Now.Hour.ToString("D2") +
						"-" + DateTime.Now.Minute.ToString("D2") +
						"-" + DateTime.Now.Second.ToString("D3") + "." +
						fileindicator +
						".txt");
				}

				// create file target
				FileTarget target = new FileTarget(MainFilePath) //(name)
				{
					FileName = MainFilePath,
				};
				target.ArchiveAboveSize = 100000000;
				target.KeepFileOpen = true;
				NLog.LogManager.Configuration.AddRuleForAllLevels(target, "*");
				NLog.LogManager.Configuration.Reload();

				// create a new NLog log config object
				LoggingConfiguration config = new LoggingConfiguration();

				FileTarget target2 = new FileTarget(MainFilePath) //(name)
				{
					FileName = MainFilePath,
				};
				target2.ArchiveAboveSize = 100000000;
				target2.Layout = "${longdate}|${level:uppercase=true}|${message}";
				target2.KeepFileOpen = false;
				target2.ConcurrentWrites = false;
				// the file is the file target
				config.AddRuleForAllLevels(target2, "*");
				NLog.LogManager.Configuration = config;
			}
			catch (Exception exceptionpparam)
			{
				WriteError("There was a problem in Initialize() in LogTrace.cs, exception: " + exceptionpparam.Message);
			}

			m_logger = LogManager.GetLogger(nameof(LogTracker));
			m_initialized = true;
		}

		#region Csv Inintialization

		public void InitializeCSV()
		{
			try
			{
				string path = ExpertDirectory;
				string csvFileDirPath = Path.Combine(path, "Expert CSV Files");
				// create the file directory if it doesn't exist
				Directory.CreateDirectory(csvFileDirPath);

				CSVFilePath = csvFileDirPath + "\\ExpertCSVOutput " +
					DateTime.Now.Year.ToString("D4") +
					"-" + DateTime.Now.Month.ToString("D2") +
					"-" + DateTime.Now.Day.ToString("D2") +
					"--" + DateTime.Now.Hour.ToString("D2") +
					"-" + DateTime.Now.Minute.ToString("D2") +
					"-" + DateTime.Now.Second.ToString("D3") +
					".txt";

				CSVListener = new TextWriterTraceListener(CSVFilePath, "CSVListener");
				myCSVSource.Switch = new SourceSwitch("CSVSwitch");
				// Removing the default listener keeps CSV rows out of the debugger output.
				myCSVSource.Listeners.Remove("Default");
				myCSVSource.Listeners.Add(CSVListener);
				myCSVSource.Switch.Level = SourceLevels.All;
				// This replaces the listener's writer with one that overwrites the file. AutoFlush
				// makes each row reach the disk without an explicit Flush.
				CSVListener.Writer = new StreamWriter(CSVFilePath, false);
				(CSVListener.Writer as StreamWriter).AutoFlush = true;
			}
			catch (Exception exceptionpparam)
			{
				WriteError("There was a problem in InitializeCSV() in LogTrace.cs, exception: " + exceptionpparam.Message);
			}
		}

		public void ReInitialize()
		{
		}

		public void UnInitialize()
		{
		}

		public void SetHeaderCSV()
		{
			Trace.WriteLine("Time,Description,Milliseconds Waited,Comment");
			myCSVSource.TraceEvent(TraceEventType.Information, 2, "Time:Description:Milliseconds Waited:Comment");
		}

		#endregion

		public string GetDateAndTime()
		{
			string ret = "";
			ret = DateTime.Now.ToLocalTime().ToShortDateString();
			ret += "\t" + DateTime.Now.ToLocalTime().ToLongTimeString();
			return ret;
		}

		public void ChangeLoggingLevel(FilterChoices level)
		{
			LoggingLevel = level;
		}

		// Returns file size in terms of upper units.
		private static string ToSize(long value, SizeUnits unit)
		{
			// This divides by 1024 to the power of the unit index. For MB, 157,286,400 bytes gives
			// "150.00".
			return (value / (double)Math.Pow(1024, (long)unit)).ToString("0.00");
		}

		private bool CheckLogFileDirSize(DirectoryInfo directory)
		{
			FileInfo[] files = directory.GetFiles("*.txt");
			return CheckLogFileDirSize(files);
		}

		private bool CheckLogFileDirSize(FileInfo[] files)
		{
			try
			{
				var fileSize = files.Sum(i => i.Length);
				var fileSizeInMB = ToSize(fileSize, SizeUnits.MB);
				// The text is parsed back in the same culture it was formatted in, so the round
				// trip succeeds. The limit check is strictly greater-than.
				if (double.TryParse(fileSizeInMB, out double size))
				{
					return size > FolderSizeLimitMB;
				}
			}
			catch (Exception ex)
			{
				LogTrace.WriteError($"230726 - Failed to manage log directory size in {GetType().Name}. Error: {ex}");
			}
			return false;
		}


		/// <summary>
		/// This returns true for a file that should be deleted. It keeps the base file, the
		/// highest-numbered archive, and archives 0 to limit−3. With a limit of 5 that is the base,
		/// .0, .1, .2 and the highest one. A negative limit keeps everything. A limit of 2 or less
		/// keeps only the base file and the highest archive.
		/// </summary>
		private bool ExceedFileCountLimit(FileInfo file, string filename, int ifoundnumber)
		{
			if (FileCountLimitForLive < 0)
			{
				return false;
			}

			if (file.Name == filename + ".txt")
			{
				return false;
			}

			if (file.Name == $"{filename}.{ifoundnumber}.txt")
			{
				return false;
			}

			for (int i = 0; i < FileCountLimitForLive - 2; i++)
			{
				if (file.Name == $"{filename}.{i}.txt")
				{
					return false;
				}
			}

			return true;
		}

		private void MonitorFiles(string original_file_name)
		{
			string directory = Path.GetDirectoryName(original_file_name);
			string filename = Path.GetFileNameWithoutExtension(original_file_name);
			// The pattern matches this session's file plus its numbered archives, "<name>.N.txt".
			string pattern = filename + "*.txt";

			while (true)
			{
				try
				{
					// initializing directory
					if (!Directory.Exists(directory))
					{
						Thread.Sleep(MonitoringInterval);
						continue;
					}
					var targetdirectory = new DirectoryInfo(directory);
					FileInfo[] FilesFoldered = targetdirectory.GetFiles(pattern);


					// get i number
					int ifoundnumber = 0;
					foreach (FileInfo file in FilesFoldered)
					{
						string[] name_split = file.Name.Split('.');
						if (name_split.Length < 2) continue;

						int i_found;
						// The number is read from the segment just before ".txt". Names where that
						// segment is not an integer, such as the base file, are skipped.
						if (!int.TryParse(name_split[name_split.Length - 2], out i_found)) continue;

						ifoundnumber = (i_found > ifoundnumber ? i_found : ifoundnumber);
					}


					// delete by counting
					if (FileCountLimitForLive >= 0) //we are monitoring the file count
					{
						foreach (FileInfo file in FilesFoldered)
						{
							if (ExceedFileCountLimit(file, filename, ifoundnumber))
							{
								file.Delete();
							}
						}
					}

					// delete by size
					var folderedFiles = targetdirectory.GetFiles("*.txt");
					if (CheckLogFileDirSize(folderedFiles))
					{
						List<String> folder_files = folderedFiles.Select(i => i.FullName).ToList();
						// Names start with the timestamp, so an ordinal sort by path puts the
						// oldest files first, and those are deleted first.
						folder_files.Sort();

						while (folder_files.Count != 0)
						{
							if (File.Exists(folder_files[0]))
							{
								File.Delete(folder_files[0]);
							}
							folder_files.RemoveAt(0); //remove file name from list

							// The folder is measured again after each deletion, so deleting stops
							// as soon as it is back under the limit.
							if (!CheckLogFileDirSize(targetdirectory))
							{
								break;
							}
						}
					}
				}
				catch (PathTooLongException ex)
				{
					WriteError("Path too long exception occurred when trying to monitor files from: \"" + Path.GetFileNameWithoutExtension(original_file_name) + "\"");
					WriteError($"Unable to clean files: {ex}");
				}
				catch (Exception ex)
				{
					WriteError($"An error occurred while monitoring files: Error: {ex}");
				}

				// Each pass sleeps for MonitoringInterval milliseconds, 10 seconds by default,
				// whether or not the pass failed.
				Thread.Sleep(MonitoringInterval);
			}
		}

		/// <summary>
		/// Writes to Available CSV file
		/// </summary>
		/// <param name="s"></param>
		public void WriteCSV(string s)
		{
			if (!m_initialized) return;
			// don't write if logging is off
			if (LoggingLevel == FilterChoices.Off) return;

			try
			{
				string p = s;
				Trace.WriteLine(p);
				myCSVSource.TraceEvent(TraceEventType.Information, 2, p);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Writes to Available CSV file
		/// </summary>
		/// <param name="objects"></param>
		public void WriteCSV(params object[] objects)
		{
			if (!m_initialized || LoggingLevel == FilterChoices.Off || objects == null)
				return;

			string writeString = "";
			for (int i = 0; i < objects.Length; i++)
			{
				// The values are joined with commas, and the trailing comma is removed below. A
				// null element writes nothing.
				writeString += objects[i]?.ToString() + ",";
			}

			if (writeString.EndsWith(","))
			{
				writeString = writeString.Remove(writeString.Length - 1, 1);
			}

			CSVListener?.WriteLine(writeString);
		}

		/// <summary>
		/// This function writes an information message to the log file.
		/// </summary>
		/// <param name="s"></param>
		public void WriteInfo(string s)
		{
			// Info-level output appears only when the level is not Error, Warning or Off.
			if (!m_initialized) return;
			// don't write if logging is on warning or error
			if ((LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning) || LoggingLevel == FilterChoices.Off) 
				return;

			// reformat the string so that new lines line up w/ the rest of the message
			string[] sp = s.Split('\r');
			bool firstline = true;
			s = "";
			foreach (string s2 in sp)
			{
				string news2 = s2;
				if (s2.Length > 0 && s2[0] == '\n') news2 = s2.Remove(0, 1); // remove the extra '\n'
				if (!firstline)
					news2 = "\t\t\t\t\t\t\t\t" + news2;
				else
					firstline = false;

				s += news2;
				s += Environment.NewLine;
			}
			// The loop always runs at least once, even for an empty string. This removes the final newline.
			if (!firstline) s = s.Remove(s.Length - Environment.NewLine.Length); // fix extra newline from each line

			try
			{
				// The thread id is padded to four digits, so 7 becomes "0007".
				m_logger.Info("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, s);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public void WriteInfo(string s, params object[] list)
		{
			if (!m_initialized) return;
			// don't write if logging is on warning or error
			if ((LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning) || LoggingLevel == FilterChoices.Off)
				return;

			var builder = new StringBuilder();
			if (list != null)
			{
				foreach (var entry in list)
					builder.Append(entry?.ToString() + ", ");
			}

			// This calls the (string, string) overload. The values are joined with ", ", including
			// a trailing separator.
			WriteInfo(s, builder.ToString());
		}

		public void WriteMethodLog(bool entering, string message)
		{
			if (!m_initialized) return;
			// don't write if logging is on warning or error
			if ((LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning) || LoggingLevel == FilterChoices.Off)
				return;

			try
			{
				m_logger.Info("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, message.Insert(0, entering?"Entering ":"Leaving "));
			}
			catch (Exception e)
			{
				if(e is ObjectDisposedException)
				{
					// Once the target has been disposed, logging turns itself off and later calls
					// return immediately.
					m_initialized = false;
					return;
				}
			}
		}

		public void WriteMethodLog(bool entering, params object[] list)
		{
			if (!m_initialized) return;
			// don't write if logging is on warning or error
			if ((LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning) || LoggingLevel == FilterChoices.Off)
				return;

			var builder = new StringBuilder();
			if (list != null)
			{
				foreach (var entry in list)
					builder.Append(entry?.ToString() + ", ");
			}

			WriteMethodLog(entering, builder.ToString());
		}

		public void WriteInfo(string smessage, object param)
		{
			if (!m_initialized) return;
			if ((LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning) || LoggingLevel == FilterChoices.Off)
				return;

			var builder = new StringBuilder();
			try
			{
				// Arrays and generic lists are printed one element per line with each element's
				// length. Any other object is printed using ToString.
				if (typeof(Array).IsInstanceOfType(param) || ((param is IList) && param.GetType().IsGenericType))
				{
					var sourceArray = param as IList;
					bool printed = false;
					if (sourceArray.Count == 0)
						builder.Append("The list is empty");
					else
					{
						foreach (var entry in sourceArray)
						{
							builder.Append(entry.ToString() + " (Length= " + entry.ToString().Length + ")" + Environment.NewLine);
							printed = true;
						}
					}

					if (printed)
						builder = builder.Remove(builder.Length - Environment.NewLine.Length, Environment.NewLine.Length);
				}
				else
				{
					builder.Append(param.ToString());
				}

				m_logger.Info("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, smessage + " " + builder.ToString());
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public void WriteInfo(string message, string sparam)
		{
			if (!m_initialized) return;
			if ((LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Warning) || LoggingLevel == FilterChoices.Off)
				return;

			// An empty argument is replaced so the log line is never left blank.
			if (sparam.Length == 0)
				sparam = "The string is empty";
			try
			{
				message = message + " " + sparam;

				m_logger.Info("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, message);

			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public void WriteImportantInfo(string format, params object[] args)
		{
			WriteImportantInfo(string.Format(format, args));
		}

		/// <summary>
		/// Unlike WriteInfo, this method ignores LoggingLevel and is written whenever the logger
		/// has been initialized.
		/// </summary>
		public void WriteImportantInfo(string s)
		{
			if (!m_initialized) return;
			// reformat the string so that new lines line up w/ the rest of the message
			string[] sp = s.Split('\r');
			bool firstline = true;
			s = "";
			foreach (string s2 in sp)
			{
				string news2 = s2;
				if (s2.Length > 0 && s2[0] == '\n') news2 = s2.Remove(0, 1); // remove the extra '\n'
				if (!firstline)
					news2 = "\t\t\t\t\t\t\t\t" + news2;
				else
					firstline = false;

				s += news2;
				s += Environment.NewLine;
			}
			if (!firstline) s = s.Remove(s.Length - Environment.NewLine.Length); // fix extra newline from each line

			try
			{
				m_logger.Info("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, s);

			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// This function writes a warning message to the log file.
		/// </summary>
		/// <param name="message"></param>
		public void WriteWarning(string message)
		{
			if (!m_initialized) return;
			// don't write if logging is on error or off
			if (LoggingLevel == FilterChoices.Error || LoggingLevel == FilterChoices.Off)
				return;

			try
			{
				m_logger.Warn("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, message);

			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// This function writes an error message to the log file.
		/// </summary>
		/// <param name="s"></param>
		public void WriteError(string s)
		{
			if (!m_initialized) return;
			// don't write if logging is off
			if (LoggingLevel == FilterChoices.Off)
				return;
			// reformat the string so that new lines line up w/ the rest of the message
			string[] sp = s.Split('\r');
			bool firstline = true;
			s = "";
			foreach (string s2 in sp)
			{
				string news2 = s2;
				if (s2.Length > 0 && s2[0] == '\n') news2 = s2.Remove(0, 1); // remove the extra '\n'
				// Error continuation lines use seven tabs, one fewer than info lines.
				if (!firstline)
					news2 = "\t\t\t\t\t\t\t" + news2;
				else
					firstline = false;

				s += news2;
				s += Environment.NewLine;
			}
			if (!firstline) s = s.Remove(s.Length - Environment.NewLine.Length); // fix extra newline from each line

			try
			{
				m_logger.Error("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, s);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public void WriteError(Exception exception)
		{
			WriteError($"An error occurred in {LogTrace.GetCurrentMethod(2)}. Error: {exception}");
		}

		public void WriteError(uint error_code, Exception exception, string action = null)
		{
			if (!string.IsNullOrEmpty(action))
			{
				WriteError($"{error_code} - {action} - An error occurred in {LogTrace.GetCurrentMethod(2)}. Error: {exception}");
				return;
			}
			WriteError($"{error_code} - An error occurred in {LogTrace.GetCurrentMethod(2)}. Error: {exception}");
		}

		public static int GetExceptionLineNumber(Exception exception)
		{
			// Frame 0 is where the exception was thrown. Its line number is 0 when no debug
			// symbols are available.
			return new StackTrace(exception, true).GetFrame(0).GetFileLineNumber();
		}
	}
}
