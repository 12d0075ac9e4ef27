/*
 * Locates the source file for a table-wide rule, in one of two ways. In Exact mode, GetFile builds
 * the path from Path, FilterString and Extension without looking at the disk. In the other modes,
 * it lists the files directly inside Path, optionally newest first by creation time, and returns
 * the first one CheckFilter accepts. CheckFilter compares the file name without its extension
 * against FilterString using the selected mode, folding case unless CaseSensitive is set, and then
 * checks the extension when one is configured. The single-path constructor splits a full file path
 * into directory, name and extension so the rule becomes an Exact match for that file. A bare name
 * with no Path is resolved against the directory of the executing assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace CsvClassLibrary.Rules
{
	[Serializable]
	[XmlRoot(ElementName = "OpenSourceRule")]
	public class OpenSourceRule : Rule
	{
		public enum FilterType
		{
			Exact,
			StartsWith,
			Contains,
			EndsWith,
		}

		[XmlAttribute] public string Path { get; set; }							//Path to Directory or File
		/// <summary>
		/// Only consulted outside Exact mode: true sorts the candidates by CreationTime, newest
		/// first, so the newest matching file wins.
		/// </summary>
		[XmlAttribute] public bool Latest { get; set; } = true;						//Latest File if Exact filter type is not used
		[XmlAttribute] public FilterType Filter { get; set; } = FilterType.Exact;   //File naming
		/// <summary>
		/// Has no XmlAttribute, so XmlSerializer writes it as a child element; it is compared with
		/// the file name without its extension.
		/// </summary>
		public string FilterString { get; set; } = string.Empty;
		/// <summary>
		/// Empty or "*" turns off the extension check in CheckFilter; a value given with or without
		/// the leading dot behaves the same.
		/// </summary>
		[XmlAttribute] public string Extension { get; set; } = string.Empty;		//File extension

		[XmlAttribute] public bool UseFileWatcher { get; set; } = true;
		[XmlAttribute] public bool UseFilePolling { get; set; } = false;
		[XmlAttribute] public int FilePollingInterval { get; set; } = 60000;    //Default: 1 minute

		[XmlAttribute] public bool ForceRead { get; set; } = false;

		[XmlAttribute] public bool CaseSensitive { get; set; } = false;



		public OpenSourceRule()
		{
			Axis = Axis.Table;
			Type = "OpenSourceRule";
			Name = Type;
			Filter = OpenSourceRule.FilterType.Exact;
		}

		/// <summary>
		/// Example: "C:\data\log.csv" gives Path "C:\data", FilterString "log" and Extension
		/// ".csv". A path without an extension stays whole in Path, and FilterString stays empty.
		/// </summary>
		public OpenSourceRule(string path) : this(path, true, FilterType.Exact)
		{
			string extension = System.IO.Path.GetExtension(path);
			if (!string.IsNullOrEmpty(extension))
			{
				Path = System.IO.Path.GetDirectoryName(path);
				FilterString = System.IO.Path.GetFileNameWithoutExtension(path);
				Extension = extension;
			}
		}

		public OpenSourceRule(string path, bool latest, FilterType filter)
		{
			Path = path;
			Latest = latest;
			Filter = filter;
			Type = "OpenSourceRule";
			Name = Type;
			Axis = Axis.Table;
		}

		private string GetRootPath()
		{
			// Turns the assembly CodeBase URI into a plain file path, unescaping encoded
			// characters such as %20, and returns the folder that contains it.
			string codebase = Assembly.GetExecutingAssembly().CodeBase;
			UriBuilder uri = new UriBuilder(codebase);
			string path = Uri.UnescapeDataString(uri.Path);
			return System.IO.Path.GetDirectoryName(path);
		}

		/// <summary>
		/// Rooted paths come back unchanged; relative ones are combined with the assembly
		/// directory.
		/// </summary>
		public string PathRootCheck(string path)
		{
			if(!System.IO.Path.IsPathRooted(path))
			{
				path = System.IO.Path.Combine(GetRootPath(), path);
			}
			return path;
		}

		public string GetExactFileName()
		{
			// Adds a dot only when Extension lacks one, so FilterString "log" with Extension "csv"
			// or ".csv" both give "log.csv".
			return FilterString + (Extension.StartsWith(".") ? string.Empty : ".") + Extension;
		}

		public bool CheckFilter(string path)
		{
			string ext = System.IO.Path.GetExtension(path);
			path = System.IO.Path.GetFileNameWithoutExtension(path);

			// False when Extension is empty or "*", in which case any extension passes.
			bool check_ext = !(string.IsNullOrEmpty(Extension) || Extension == "*");

			string filter_string = FilterString;
			// Lower-casing both the name and the filter makes the name comparison ignore case.
			if (!CaseSensitive)
			{
				path = path.ToLower();
				filter_string = filter_string.ToLower();
			}

			switch (Filter)
			{
				case FilterType.StartsWith:
					if (!path.StartsWith(filter_string))
						return false;
					break;
				case FilterType.Contains:
					if (!path.Contains(filter_string))
						return false;
					break;
				case FilterType.EndsWith:
					if (!path.EndsWith(filter_string))
						return false;
					break;
				case FilterType.Exact:
					if (path != filter_string)
						return false;
					break;
			}

			if(check_ext)
			{
				// The configured extension is normalised to carry a leading dot, because
				// Path.GetExtension returns the dot. This comparison does not lower-case either
				// side, so "csv" matches "a.csv" but not "a.CSV".
				return ext == (Extension.StartsWith(".") ? Extension : "." + Extension);
			}

			return true;
		}

		public string GetFile()
		{
			// Exact mode never checks the disk, so the returned path may not exist.
			if(Filter == FilterType.Exact)
			{
				string exact_string = GetExactFileName();
				// With no Path, the bare file name is resolved against the assembly directory.
				if(string.IsNullOrEmpty(Path))
				{
					return PathRootCheck(GetExactFileName());
				}
				else
					return System.IO.Path.Combine(Path, exact_string);
			}
			
			// Non-exact modes list only the files directly inside Path, without searching
			// subfolders.
			DirectoryInfo directoryInfo = new DirectoryInfo(Path);
			List<FileInfo> fileInfoList;

			if (Latest)
			{
				fileInfoList = directoryInfo.GetFiles().OrderByDescending(x => x.CreationTime).ToList();
			}
			else
			{
				fileInfoList = directoryInfo.GetFiles().ToList();
			}

			// Returns the first match in list order; with Latest set, that is the most recently
			// created matching file.
			for(int f = 0; f < fileInfoList.Count; f++)
			{
				FileInfo fileInfo = fileInfoList[f];
				if (CheckFilter(fileInfo.Name))
				{
					return fileInfo.FullName;
				}
			}

			// Null means no file in the directory passed CheckFilter, and callers must handle it.
			return null;
		}
	}
}
