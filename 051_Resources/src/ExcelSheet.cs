/*
 * Represents one worksheet as a branch whose children are ExcelTable nodes found through
 * workbook-level names. Browse takes the server's ExpertTableIdentifier and scans the workbook
 * names for it. Each name containing it that resolves on this sheet becomes a table named "Table"
 * plus a running counter, unless a table with that identifier exists. Reads and cell-name lookups
 * go straight to the COM worksheet, which is not serialized and must be restored by
 * ReInitializeCOMPointer; that call also marks tables whose named range no longer resolves as
 * failed. Failed tables are pruned at the start of each browse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static CommonInterfaces.Interfaces;
using Debugging;
using Microsoft.Office.Interop.Excel;
using Resources.Extensions;
using Level = Resources.ResourceInfo.Level;

namespace Resources
{
    [Serializable]
    public class ExcelSheet : EBranch
    {
        #region local properties

        /// <summary>
        /// Null after deserialization until ReInitializeCOMPointer supplies a Worksheet;
        /// BrowseExpertID marks the sheet failed while it is null.
        /// </summary>
        [NonSerialized()]
        private Worksheet sheet;
        public Worksheet Sheet
        {
            get
            {
                return sheet;
            }
            private set
            {
                sheet = value;
            }
        }

        #endregion properties

        #region member variables

        /// <summary>
        /// Numbers tables and is incremented before each new table, so the first is 1. It is
        /// serialized with the sheet, and pruning failed tables does not lower it, so numbers are
        /// not reused.
        /// </summary>
        int iTableId;

        #endregion member variables

        #region constructors
        /// <summary>
        /// Passes a null pointer, so the sheet starts without a worksheet until
        /// ReInitializeCOMPointer runs.
        /// </summary>
        public ExcelSheet(Resource parent, string sname)
            : this(parent, null, sname)
        {
        }
        public ExcelSheet(Resource parent, object pointer, string sname) : base(parent, sname)
        {
            sheet = pointer as Worksheet;
            Items = new Dictionary<string, EItem>();
            Branches = new Dictionary<string, EBranch>();
            // For example, server "S", workbook "B" and sheet "Sheet1" give "S", "B" and "Sheet1"
            // joined by the separator.
            BrowsePath = Server.UserFriendlyName + DirectoryPathSeparator + parent.UserFriendlyName + DirectoryPathSeparator + UserFriendlyName;
            iTableId = 0;
        }
        #endregion constructors

        #region base member overrides

        public override List<Resource> Browse()
        {
            try
            {
                // Server is cast with as, so it must be an ExcelServer. Any exception is reported
                // without sending, and an empty list is returned instead of the current tables.
                return BrowseExpertID((Server as ExcelServer).ExpertTableIdentifier);
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }
            return new List<Resource>();
        }

        /// <summary>
        /// Unlike BrowseExpertID, this overload does not check BranchExists, so Dictionary.Add
        /// throws ArgumentException when the identifier is already present. The counter has already
        /// been incremented by then. The table's location is startcell's row and column.
        /// </summary>
        public Resource Browse(string sTableName, Range startcell)
        {
            iTableId++;
            ExcelTable resource = new ExcelTable(this, sTableName, CreateUserFriendlyTableName(sTableName, iTableId.ToString()), new sLocation(startcell.Row, startcell.Column));
            Branches.Add(resource.GetIdentifier(), resource);
            return resource;
        }

        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }

        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo resInfo = new ResourceInfo(Server.UserFriendlyName, Server.Computer.UserFriendlyName);
            resInfo.Source = this.GetType().Name;
            resInfo.MessageLevel = Level.Error;
            resInfo.ErrorCode = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(e);
            // Cases handled here are queued, logged and sent when asked. Cases deferring to the
            // base return its text directly and pass bSendMessage along.
            switch (resInfo.ErrorCode)
            {
                case 0x800A03EC: //Table not found error
                    resInfo.Description = string.Format("Expert could not find the table name");
                    break;
                case 0x80131527:
                    resInfo.Description = string.Format("Expert is unable to communicate with Excel.", UserFriendlyName);
                    resInfo.Description += Environment.NewLine;
                    resInfo.Description += Environment.NewLine + "Suggested action:";
                    resInfo.Description += string.Format("{0}Ensure Microsoft Excel is still running on {1}.", Environment.NewLine, Server.Computer.UserFriendlyName);
                    break;
                case 0x80131600:
                    // ExcelBook.ReInitializeCOMPointer raises this exception type for worksheets
                    // that vanished; any other exception with the same HRESULT goes to the base
                    // handler.
                    if (e is ExcelMissingException)
                    {
                        resInfo.Description = string.Format("Encountered an error connecting to the \"{0}\" Worksheet in the \"{1}\" Workbook.", UserFriendlyName, Parent.UserFriendlyName);
                        resInfo.Description += string.Format("{0}Cause: The Worksheet was likely deleted or closed.", Environment.NewLine);
                        resInfo.Description += string.Format("{0}Suggested action: Reload the proper Excel save file with the \"{1}\" worksheet, or refresh the workbook to see updated list of worksheets.",
                                                Environment.NewLine, UserFriendlyName);
                    }
                    else
                    {
                        resInfo.Description = base.CheckException(e,bSendMessage);
                        return resInfo.Description;
                    }
                break;
                // Gives the same cause as the missing-worksheet case but suggests reopening the
                // worksheet rather than reloading the save file.
                case 0x800401A8:
                    resInfo.Description = string.Format("Encountered an error connecting to the \"{0}\" Worksheet in the \"{1}\" Workbook.", UserFriendlyName, Parent.UserFriendlyName);
                    resInfo.Description += string.Format("{0}Cause: The Worksheet was likely deleted or closed.", Environment.NewLine);
                    resInfo.Description += string.Format("{0}Suggested action: Reopen the \"{1}\" worksheet, or refresh the workbook to see updated list of worksheets.",
                                            Environment.NewLine, UserFriendlyName);
                    break;
                default:
                    resInfo.Description = base.CheckException(e, bSendMessage);
                    return resInfo.Description;
            }

            ResourceInfo.EnqueueIfUnique(resInfo);
            LogTrace.WriteError("ExcelSheet.cs CheckException method defines this error as: " + Environment.NewLine + resInfo.Description);
            if (bSendMessage)
                SendMessage();
            return resInfo.Description;
        }

        #endregion

        #region Excel Methods
        public void ReInitializeCOMPointer(object pointer) //the workbook object references invalid memory on deserialization
        {
            sheet = pointer as Worksheet;
            List<string> shapeids = new List<string>();
            // Each table gets the worksheet, then its FullName is probed with get_Range. A table
            // whose name no longer resolves is marked Fail and pruned on the next browse.
            foreach (var pair in Branches)
            {
                (pair.Value as ExcelTable).ReInitializeCOMPointer(pointer);
                try
                {
                    // The range is never used; the call exists only to see whether it throws.
                    Range test = sheet.get_Range((pair.Value as ExcelTable).FullName);
                }
                catch
                {
                    LogTrace.WriteError("Error reinitializing pointer for table is null");
                    pair.Value.BState = BaseState.Fail;
                }
            }
        }

        public object Read(int iColumn, int iRow)
        {
            // Cells takes row first, so the arguments are swapped relative to the signature:
            // Read(2, 5) reads row 5, column 2, which is B5. Value2 returns the raw value without
            // Currency or Date conversion.
            return (sheet.Cells[iRow, iColumn] as Range).Value2;
        }
        public string GetCellName(int iColumn, int iRow)
        {
            // Stays null when the cell has no name.
            string name = null;
            try
            {
                name = ((sheet.Cells[iRow,iColumn] as Range).Name as Microsoft.Office.Interop.Excel.Name).Name;
            }
            catch (Exception e)
            {
                // These two HRESULTs are suppressed silently; any other failure is reported
                // without sending, and null is still returned.
                if (!(System.Runtime.InteropServices.Marshal.GetHRForException(e) == -2146827284) &&
                    !(System.Runtime.InteropServices.Marshal.GetHRForException(e) == -2146233049))
                {
                    CheckException(e, false);
                }
            }
            return name;
        }

        public void Write(ExcelItem e, object ovalue)
        {
            // The sheet itself is not touched; the item performs the write.
            e.Write(ovalue);
        }

        public void Release()
        {
            if (sheet != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(sheet); 
                }
                catch (Exception e)
                {
                    CheckException(e, false);
                }
            }
        }

        bool DeleteFailedTables()
        {
            try
            {
                // Same pruning pattern as ExcelBook.DeleteFailedSheets, iterating a copy so
                // removals are safe.
                foreach (EBranch branch in Branches.Values.ToList())
                {
                    if (branch.BState == BaseState.Fail)
                    {
                        branch.Delete();
                        Branches.Remove(branch.GetIdentifier());
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }
        #endregion

        #region table browse overrides
        /// <summary>
        /// Looks through every workbook-level name, not just this sheet's, and makes a table for
        /// each name containing ID that resolves on this sheet.
        /// </summary>
        private List<Resource> BrowseExpertID(string ID) // searching table by ExpertID
        {
            // Without a worksheet, the sheet is marked failed and returns no tables.
            if (sheet == null)
            {
                LogTrace.WriteError("Sheet is null");
                BState = BaseState.Fail;
                return new List<Resource>();
            }
            // A used range of one cell is treated as an empty sheet. An empty list is returned
            // without pruning, and existing tables stay in Branches.
            if (sheet.UsedRange.Count == 1)
                return new List<Resource>();

            
            try
            {
                DeleteFailedTables();
                // Names is 1-based and covers the whole workbook, so every sheet scans the same
                // list and keeps only names that resolve on itself.
                for (int irange = 1 ; irange <= (Parent as ExcelBook).workbook.Names.Count; irange++)
                {
                    string ssheetname = sheet.Name;
                    string name;
                    try
                    {
                        name = (Parent as ExcelBook).workbook.Names.Item(irange).Name;
                    }
                    catch
                    {
                        LogTrace.WriteInfo("10012015 Supressing exception in BrowseExpertID method, continuing branch for loop");
                        // A name that cannot be read is skipped rather than ending the scan.
                        continue;
                    }
                    // Plain Contains, so the identifier may appear anywhere in the name, not only
                    // as a prefix.
                    if (name.Contains(ID))
                    {
                        string tablename = name;
                        sLocation location;
                        try
                        {
                            location = new sLocation(sheet[name].Row, sheet[name].Column);
                        }
                        catch
                        {
                            // The name does not resolve on this sheet, so it belongs elsewhere.
                            continue;
                        }
                        // The counter is bumped before building the table and undone when its
                        // identifier already exists. With the counter at 2 and a known table,
                        // "Table3" is built and discarded, and the counter returns to 2.
                        iTableId++;
                        ExcelTable tabresource = new ExcelTable(this, tablename, CreateUserFriendlyTableName(tablename, iTableId.ToString()), location);
                        if (!BranchExists(tabresource.GetIdentifier()))
                            Branches.Add(tabresource.GetIdentifier(), tabresource);
                        else
                            iTableId--;
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure marks the sheet failed, but the tables gathered so far are
                // still returned.
                LogTrace.WriteError("14112408" + e.ToString());
                BState = Resource.BaseState.Fail;
            }

            List<Resource> excelResources = new List<Resource>();
            excelResources.AddRange(Branches.Values.Cast<Resource>());
            return excelResources;
        }

        private bool TableExists(ExcelTable table)
        {
            // Compares by FullName, not by dictionary key; each branch is cast to ExcelTable.
            return Branches.ToList().Exists(t => (t.Value as ExcelTable).FullName == table.FullName);
        }

        private string CreateUserFriendlyTableName(string sFullId, string sTableNumber)
        {
            // The result depends only on sTableNumber: "3" gives "Table3".
            string sName = "";
            string expertid = (Server as ExcelServer).ExpertTableIdentifier;

            sName = "Table";
            sName += sTableNumber;
            return sName;
        }
        #endregion
    }
}
