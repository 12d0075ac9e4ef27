using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	/// <summary>
	/// Reads and writes rules configuration files, records the active configuration and turns the
	/// rule output into the CSV lines that GenerateXML reads.
	/// </summary>
	public class CsvConfigurationManager
	{
		public const string ActiveConfigurationFile = "ActiveRules.xml";

		private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(CsvConfiguration));

		public static CsvConfiguration ReadConfigFile(string path)
		{
			try
			{
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					return (CsvConfiguration)_serializer.Deserialize(stream);
				}
			}
			catch (Exception e)
			{
				ClassLibraryLog.Write("CsvConfigurationManager: ReadConfigFile: " + path + ": " + e.Message);
				return null;
			}
		}

		public static void WriteConfigFile(List<Rule> rules, string path)
		{
			WriteConfigFile(new CsvConfiguration { Rules = rules }, path);
		}

		private static void WriteConfigFile(CsvConfiguration configuration, string path)
		{
			using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				_serializer.Serialize(stream, configuration);
			}
		}

		/// <summary>
		/// Writes ActiveRules.xml beside the library: the rules of the given configuration file (none
		/// when the path is empty) and the reference XML file the server loads with them.
		/// </summary>
		public static void WriteActiveConfiguration(string configPath, string referencePath)
		{
			CsvConfiguration configuration = string.IsNullOrEmpty(configPath)
				? new CsvConfiguration()
				: ReadConfigFile(configPath);

			if (configuration == null)
			{
				throw new Exception("Unable to read configuration file " + configPath);
			}

			configuration.ReferenceFile = referencePath;
			WriteConfigFile(configuration, ActiveConfigurationPath());
		}

		public static string ActiveConfigurationPath()
		{
			UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
			string folder = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
			return Path.Combine(folder, ActiveConfigurationFile);
		}

		/// <summary>
		/// Gives each header cell that names an item attribute (any case, spaces ignored) the
		/// spelling of ItemXML.Headers; other cells stay as they are.
		/// </summary>
		public static List<string> OpcHeaders(List<string> header)
		{
			string[] opcHeaders =
			{
				ItemXML.Headers.ItemID, ItemXML.Headers.Name, ItemXML.Headers.DataType, ItemXML.Headers.Path,
				ItemXML.Headers.Computer, ItemXML.Headers.Server, ItemXML.Headers.Value, ItemXML.Headers.Writeable,
				ItemXML.Headers.Quality, ItemXML.Headers.Timestamp, ItemXML.Headers.Description
			};

			return header.Select(cell =>
			{
				string key = (cell ?? "").Replace(" ", "");
				return opcHeaders.FirstOrDefault(h => string.Equals(h, key, StringComparison.OrdinalIgnoreCase)) ?? cell;
			}).ToList();
		}

		/// <summary>
		/// One comma-separated line per row, the header first; rows with no content are left out
		/// and short rows are padded to the header's width.
		/// </summary>
		public static List<string> GenerateCsvData(List<List<string>> collection)
		{
			List<string> lines = new List<string>();
			if (collection == null || collection.Count == 0)
			{
				return lines;
			}

			int width = collection.First().Count;
			lines.Add(string.Join(",", collection.First()));

			foreach (List<string> row in collection.Skip(1))
			{
				if (row.All(string.IsNullOrEmpty))
				{
					continue;
				}
				lines.Add(string.Join(",", row.Concat(Enumerable.Repeat("", Math.Max(0, width - row.Count)))));
			}

			return lines;
		}
	}
}
