using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CsvClassLibrary
{
	/// <summary>
	/// Turns CSV lines (a header of ItemXML.Headers names, then one item a line) into the
	/// simulation cache XML: a SimulationDevice root, a Branch per segment of the item's
	/// Computer->ProgID->Path and an Item element carrying the row's cells as attributes.
	/// The command-line form takes "InputFile:&lt;csv&gt;" and "OutputFile:&lt;xml&gt;" (default
	/// SimulationCache.xml) and appends its messages to GenerateXML.log.
	/// </summary>
	public class GenerateXML
	{
		private const char _argDelimiter = ':';
		private const char _columnDelimiter = ',';
		private const string _itemDelimiter = "->";
		private const string _IDdelimiter = ".";
		private const string _outputDefault = "SimulationCache.xml";
		private const string _logFileName = "GenerateXML.log";
		private readonly List<string> _log = new List<string>();

		public GenerateXML(string[] args)
		{
			var argDict = new Dictionary<string, string>();
			foreach (var arg in args)
			{
				// Split at the first ':' only, so "OutputFile:C:\out.xml" keeps its drive colon.
				var argLine = arg.Split(new char[] { _argDelimiter }, 2);
				argDict[argLine[0]] = argLine.Length == 1 ? "" : argLine[1];
			}

			string output = argDict.ContainsKey("OutputFile") && argDict["OutputFile"] != "" ? argDict["OutputFile"] : _outputDefault;

			if (!argDict.ContainsKey("InputFile"))
			{
				_log.Add("Error: Could not find InputFile parameter.");
			}
			else if (!File.Exists(argDict["InputFile"]))
			{
				_log.Add(string.Format("Error: {0} file does not exist.", argDict["InputFile"]));
			}
			else
			{
				GenerateXDocument(File.ReadAllLines(argDict["InputFile"]).ToList(), _log).Save(output);
				_log.Add(string.Format("{0} written from {1}.", output, argDict["InputFile"]));
			}

			using (var writer = new StreamWriter(_logFileName, true))
			{
				writer.WriteLine("Log created: {0}", DateTime.Now.ToString());
				_log.ForEach(line => writer.WriteLine(line));
			}
		}

		public static XDocument GenerateXDocument(List<string> lines)
		{
			return GenerateXDocument(lines, new List<string>());
		}

		private static XDocument GenerateXDocument(List<string> lines, List<string> log)
		{
			XElement root = new XElement(ElementTypes.SimulationDevice);
			root.SetAttributeValue(AttributeTypes.Name, ElementTypes.SimulationDevice);
			XDocument document = new XDocument(new XDeclaration("1.0", "utf-8", null), root);

			if (lines == null || lines.Count == 0)
			{
				return document;
			}

			string[] header = SplitLine(lines.First()).Select(HeaderName).ToArray();
			var items = new List<KeyValuePair<string, Dictionary<string, string>>>();

			foreach (string line in lines.Skip(1).Where(l => !string.IsNullOrWhiteSpace(l)))
			{
				string[] values = SplitLine(line);
				var attributes = new Dictionary<string, string>();
				// Cells beyond the header are dropped; of two columns with one name the first wins.
				for (int i = 0; i < values.Length && i < header.Length; i++)
				{
					if (!string.IsNullOrEmpty(header[i]) && !attributes.ContainsKey(header[i]))
					{
						attributes.Add(header[i], values[i]);
					}
				}

				string path = string.Join(_itemDelimiter, new[] { ItemXML.Headers.Computer, "ProgID", ItemXML.Headers.Path }
					.Where(key => attributes.ContainsKey(key) && !string.IsNullOrEmpty(attributes[key]))
					.Select(key => attributes[key]));
				string[] branches = path.Split(new string[] { _itemDelimiter }, StringSplitOptions.RemoveEmptyEntries);

				if (Missing(attributes, AttributeTypes.ItemID) && Missing(attributes, AttributeTypes.Name))
				{
					log.Add("Error: row without ItemID or Name skipped: " + line);
					continue;
				}
				if (Missing(attributes, AttributeTypes.Name))
				{
					attributes[AttributeTypes.Name] = attributes[AttributeTypes.ItemID];
				}
				if (Missing(attributes, AttributeTypes.ItemID))
				{
					attributes[AttributeTypes.ItemID] = string.Join(_IDdelimiter, branches.Concat(new[] { attributes[AttributeTypes.Name] }));
				}
				if (Missing(attributes, AttributeTypes.DataType))
				{
					attributes[AttributeTypes.DataType] = "System.String";
				}
				if (Missing(attributes, AttributeTypes.Writeable))
				{
					attributes[AttributeTypes.Writeable] = "True";
				}
				if (!attributes.ContainsKey(AttributeTypes.Value))
				{
					attributes[AttributeTypes.Value] = "";
				}
				if (Missing(attributes, AttributeTypes.Description))
				{
					attributes[AttributeTypes.Description] = string.Format("{0} is type {1}", attributes[AttributeTypes.Name], attributes[AttributeTypes.DataType]);
				}

				items.Add(new KeyValuePair<string, Dictionary<string, string>>(string.Join(_itemDelimiter, branches), attributes));
			}

			// Ordered by path, so items of one branch sit together as in the file servers' caches.
			foreach (var item in items.OrderBy(i => i.Key, StringComparer.Ordinal))
			{
				XElement current = root;
				string[] branches = item.Key.Split(new string[] { _itemDelimiter }, StringSplitOptions.RemoveEmptyEntries);
				for (int x = 0; x < branches.Length; x++)
				{
					XElement branch = current.Elements(ElementTypes.Branch)
						.FirstOrDefault(b => (string)b.Attribute(AttributeTypes.Name) == branches[x]);
					if (branch == null)
					{
						branch = new XElement(ElementTypes.Branch);
						branch.SetAttributeValue(AttributeTypes.Name, branches[x]);
						branch.SetAttributeValue(AttributeTypes.ItemID, string.Join(_IDdelimiter, branches.Take(x + 1)));
						current.Add(branch);
					}
					current = branch;
				}

				XElement leaf = new XElement(ElementTypes.Item);
				foreach (var attribute in item.Value)
				{
					leaf.SetAttributeValue(attribute.Key, attribute.Value);
				}
				current.Add(leaf);
			}

			return document;
		}

		private static bool Missing(Dictionary<string, string> attributes, string key)
		{
			return !attributes.ContainsKey(key) || string.IsNullOrEmpty(attributes[key]);
		}

		private static string[] SplitLine(string line)
		{
			return line.Split(_columnDelimiter).Select(cell => cell.Trim().Trim('"')).ToArray();
		}

		/// <summary>
		/// Column names of source-server exports map onto the item attributes; a name that is no
		/// valid XML name (a blank line-number column, for one) is left out.
		/// </summary>
		private static string HeaderName(string name)
		{
			switch (name)
			{
				case "Source Item ID": return ItemXML.Headers.ItemID;
				case "Source Item Name": return ItemXML.Headers.Name;
				case "Source Item Location": return ItemXML.Headers.Path;
				case "Source DataType": return ItemXML.Headers.DataType;
				case "Source Computer": return ItemXML.Headers.Computer;
				case "Source ProgID": return "ProgID";
			}
			try
			{
				return System.Xml.XmlConvert.VerifyName(name);
			}
			catch
			{
				return null;
			}
		}
	}
}
