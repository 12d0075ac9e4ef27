/*
 * Reads and writes Modbus slave item lists as CSV through CsvHelper, one CsvModbusSlaveFile per
 * row, and arranges loaded rows into a tree. CsvModbusCache splits each row's ItemID on a
 * separator: every segment but the last becomes a nested CsvModbusCacheBranch, and the last
 * becomes a CsvModbusCacheItem holding the row. GetCsvModbusSlaveFile walks that tree depth first
 * to give a flat list again, which Write can save. When two rows share a full path, only the first
 * stays in the tree, while OriginalCache still holds every row.
 */
using CsvHelper.Configuration.Attributes;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Resources.InterProcess_Resources
{
    /// <summary>
    /// One CSV row, with every field kept as text. Columns marked Optional may be missing from the
    /// header, which leaves the property null. A Name with several strings accepts any of those
    /// header spellings on read.
    /// </summary>
    public class CsvModbusSlaveFile
    {
        [Optional]
        [Name("Source ProgID")]
        public string SourceProgID { get; set; }

        [Optional]
        [Name("Source ItemID")]
        public string SourceItemID { get; set; }

        /// <summary>
        /// CsvModbusCache splits this value to find the row's place in its tree, so every row given
        /// to that cache needs it set, because Split is called on it directly.
        /// </summary>
        [Optional]
        [Name("OPC Expert UA Server Item ID", "ItemID", "Modbus ItemID")]
        public string ItemID { get; set; }

        [Optional]
        [Name("Name")]
        public string Name { get; set; }

        [Optional]
        [Name("Start Address", "Address")]
        public string AddressRange { get; set; }

        [Optional]
        [Name("Length")]
        public string Length { get; set; }

        [Optional]
        [Name("Backend Interface")]
        public string BackendInterface { get; set; }

        [Optional]
        [Name("Item Type", "Data Type")]
        public string ItemType { get; set; }

        /// <summary>
        /// Ignore makes CsvHelper skip this property on both read and write, so the value never
        /// passes through the file.
        /// </summary>
        [Ignore]
        [Name("Initial Value")]
        public string InitialValue { get; set; }

        [Ignore]
        [Name("Permission", "Client Access")]
        public string Permissions { get; set; }

        [Optional]
        [Name("DemoMode", "Demo Mode")]
        public string DemoMode { get; set; }

        [Optional]
        [Name("Scan Rate", "ScanRate")]
        public string ScanRate { get; set; }

        [Optional]
        [Name("Source Computer")]
        public string SourceComputer { get; set; }

        [Optional]
        [Name("Port")]
        public string Port { get; set; }


        /// <summary>
        /// Wraps Load. On any exception items stays null and the result is false, so callers can
        /// tell a failed load from an empty file, which gives true and an empty list.
        /// </summary>
        public static bool TryLoad(string path, out List<CsvModbusSlaveFile> items)
        {
            items = null;
            try
            {
                items = CsvModbusSlaveFile.Load(path);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads with the invariant culture and a header row. Any read or parse error is passed on
        /// to the caller, so no partial list is returned.
        /// </summary>
        public static List<CsvModbusSlaveFile> Load (string path)
        {
            List<CsvModbusSlaveFile> ret = new List<CsvModbusSlaveFile>();
            try
            {
                using (var reader = new System.IO.StreamReader(path))
                {
                    // The last argument is leaveOpen, set to false, so disposing the CsvReader
                    // also closes the StreamReader.
                    using (var csv = new CsvHelper.CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture, false))
                    {
                        // GetRecords yields rows lazily. AddRange pulls them all here, while the
                        // reader is still open, so one bad row aborts the whole load.
                        ret.AddRange(csv.GetRecords<CsvModbusSlaveFile>());
                    }
                }
               
            }
            catch (Exception)
            {
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Creates or overwrites the file, writes a header row and then one line per item, and
        /// turns any exception into false.
        /// </summary>
        public static bool Write(string path, List<CsvModbusSlaveFile> items)
        {
            try
            {
                using (var writer = new System.IO.StreamWriter(path))
                {
                    using (var csv = new CsvHelper.CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, false))
                    {
                        csv.WriteRecords(items);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }



    }

    public class CsvModbusCache
    {

        /// <summary>
        /// A copy of the list passed in, so later changes to the caller's list do not reach it. The
        /// row objects are the same instances that the tree holds.
        /// </summary>
        public List<CsvModbusSlaveFile> OriginalCache { get; private set; } = new List<CsvModbusSlaveFile>();

        /// <summary>
        /// Root of the tree. Branches is keyed by first path segment, and Items by ItemIDs with no
        /// separator. One name may appear in both dictionaries, once as a branch and once as an
        /// item.
        /// </summary>
        public Dictionary<string, CsvModbusCacheBranch> Branches { get; set; } = new Dictionary<string, CsvModbusCacheBranch>();

        public Dictionary<string, CsvModbusCacheItem> Items { get; set; } = new Dictionary<string, CsvModbusCacheItem>();

        public string Separator { get; private set; }

        /// <summary>
        /// Builds the tree in row order. With the default separator, ItemID
        /// "Plant-&gt;Line1-&gt;Speed" ends up as
        /// Branches["Plant"].Branches["Line1"].Items["Speed"], and "Speed" alone ends up as
        /// Items["Speed"].
        /// </summary>
        public CsvModbusCache (List<CsvModbusSlaveFile> file, string separator = "->")
        {
            OriginalCache = new List<CsvModbusSlaveFile>(file);
            Separator = separator;
            foreach (var item in file)
            {
                CreateItem(item);
            }
        }

        private void CreateItem (CsvModbusSlaveFile file)
        {
            // StringSplitOptions.None keeps empty segments: "A->" gives ["A", ""], so the row is
            // stored under branch A with an empty item key.
            var parts = file.ItemID.Split(new string[] {Separator}, StringSplitOptions.None);
            CsvModbusCacheBranch current_branch = null;
            for (int index = 0; index < parts.Length; index ++)
            {
                if (index == parts.Length - 1)
                {
                    CsvModbusCacheItem new_Item = new CsvModbusCacheItem(file);

                    if (current_branch == null)
                    {
                        // A leaf that already exists keeps its first row, and later rows with the
                        // same full path are dropped from the tree.
                        if (!Items.ContainsKey(parts[index]))
                        {
                            Items[parts[index]] = new_Item;
                        }
                    }
                    else
                    {
                        if (!current_branch.Items.ContainsKey(parts[index]))
                        {
                            current_branch.Items[parts[index]] = new_Item;
                        }
                    }
                }
                else
                {
                    // A fresh branch is built each time but is stored only when the segment is
                    // new. current_branch then moves to whichever branch is stored, so rows
                    // sharing a prefix reuse one subtree.
                    CsvModbusCacheBranch new_Branch = new CsvModbusCacheBranch(parts[index]);

                    if (current_branch == null)
                    {
                        if (!Branches.ContainsKey(parts[index]))
                        {
                            Branches[parts[index]] = new_Branch;
                        }

                        if (Branches.ContainsKey(parts[index]))
                        {
                            current_branch = Branches[parts[index]];
                        }
                    }
                    else
                    {
                        if (!current_branch.Branches.ContainsKey(parts[index]))
                        {
                            current_branch.Branches[parts[index]] = new_Branch;
                        }

                        if (current_branch.Branches.ContainsKey(parts[index]))
                        {
                            current_branch = current_branch.Branches[parts[index]];
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns the root branches, each expanded recursively, and then the root items. The
        /// result follows dictionary enumeration, not file row order, and holds one row per
        /// distinct path.
        /// </summary>
        public List<CsvModbusSlaveFile> GetCsvModbusSlaveFile()
        {
            List<CsvModbusSlaveFile> ret = new List<CsvModbusSlaveFile>();

            foreach (var branch in Branches)
            {
                ret.AddRange(branch.Value.GetCsvModbusSlaveFile());
            }

            foreach (var item in Items)
            {
                ret.Add(item.Value.CsvModbusSlaveFile);
            }

            return ret;
        }
    }

    public class CsvModbusCacheBranch
    {
        public string Name { get; set; }

        public Dictionary<string, CsvModbusCacheBranch> Branches { get; set; } = new Dictionary<string, CsvModbusCacheBranch>();

        public Dictionary<string, CsvModbusCacheItem> Items { get; set; } = new Dictionary<string, CsvModbusCacheItem>();

        public CsvModbusCacheBranch (string name)
        {
            Name = name;
        }

        /// <summary>
        /// Uses the same order as the cache root: all child subtrees first, then this branch's own
        /// items.
        /// </summary>
        public List<CsvModbusSlaveFile> GetCsvModbusSlaveFile()
        {
            List<CsvModbusSlaveFile> ret = new List<CsvModbusSlaveFile>();

            foreach (var branch in Branches)
            {
                ret.AddRange(branch.Value.GetCsvModbusSlaveFile());
            }

            foreach (var item in Items)
            {
                ret.Add(item.Value.CsvModbusSlaveFile);
            }

            return ret;
        }
    }

    /// <summary>
    /// Leaf node wrapping one CSV row. The parameterless constructor leaves the row null, and the
    /// private setter fixes the row once the item is built.
    /// </summary>
    public class CsvModbusCacheItem
    {
        public CsvModbusSlaveFile CsvModbusSlaveFile { get; private set; }

        public CsvModbusCacheItem ()
        {

        }

        public CsvModbusCacheItem (CsvModbusSlaveFile file)
        {
            CsvModbusSlaveFile = file;
        }
    }


}
