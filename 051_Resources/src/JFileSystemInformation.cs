/*
 * Describes one file or directory for serialization, taking its type, name, full path, last write
 * time and, for files only, its size from a FileSystemInfo. TrimSubPath can then strip a root from
 * the stored path.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using CsvHelper.Configuration.Attributes;

namespace Resources
{
	public struct JFileSystemInformation
	{
		public struct JFileSystemInformationType
		{
			public const string File = "File";
			public const string Directory = "Directory";
		}

		public string Type { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }				
		public DateTime LastWriteTime { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public long? Size { get; set; }

		public JFileSystemInformation(FileSystemInfo file)
		{
			// Tests only the directory flag, so a directory that has any other attribute flag set is
			// still reported as Directory.
			Type = (file.Attributes & FileAttributes.Directory) == FileAttributes.Directory ? JFileSystemInformationType.Directory : JFileSystemInformationType.File;
			LastWriteTime = file.LastWriteTime;
			Name = file.Name;
			Path = file.FullName;
			// A directory is not a FileInfo, so its Size stays null and is left out of JSON.
			if (file is FileInfo fInfo)
			{
				Size = fInfo.Length;
			}
			else
				Size = null;
		}

		/// <summary>
		/// Replace removes every occurrence of root, wherever it appears in the path. For example,
		/// root C:\data turns C:\data\logs\a.txt into \logs\a.txt.
		/// </summary>
		public void TrimSubPath(string root)
		{
			Path = Path.Replace(root, String.Empty);
		}
	}
}
