/*
 * Represents one open workbook as a branch whose child branches are ExcelSheet nodes, one per
 * worksheet. Browse drops sheets marked failed, adds a sheet for each worksheet whose identifier
 * is not yet a key, and returns all sheet branches. The workbook COM reference is not serialized,
 * so after deserialization ReInitializeCOMPointer must be given a live workbook. Sheets matching
 * by name then get fresh pointers, and the rest are marked failed so the next Browse removes them.
 * Release frees sheet references before the workbook's own, and a BeforeClose handler marks the
 * book failed and queues an informational message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugging;
using Microsoft.Office.Interop.Excel;
using Resources.Extensions;
using Level = Resources.ResourceInfo.Level;

namespace Resources
{
    [Serializable]
    public partial class ExcelBook : EBranch
    {
        /// <summary>
        /// Not serialized because a COM reference cannot survive serialization; it stays null until
        /// the constructor or ReInitializeCOMPointer supplies a Workbook.
        /// </summary>
        [NonSerialized]
        public Workbook workbook;

        #region constructors
        /// <summary>
        /// The pointer is cast with as, so anything but a Workbook leaves workbook null and the
        /// next Browse marks the book failed. The base browse path is replaced by the server's
        /// ProgID joined to this book's name.
        /// </summary>
        public ExcelBook(Resource parent, object pointer, string sname) : base(parent, sname)
        {
            workbook = pointer as Workbook;
            Items = new Dictionary<string, EItem>();
            Branches = new Dictionary<string, EBranch>();
            BrowsePath = Server.ProgID + DirectoryPathSeparator + this.UserFriendlyName;
        }
        #endregion

        #region base member overrides
        public void ReInitializeCOMPointer(object pointer) //the workbook object references invalid memory on deserialization
        {
            List<String> sheetids = new List<string>();
            workbook = pointer as Workbook;
            // Worksheets are matched to existing branches by UserFriendlyName, not by dictionary
            // key. Matched names are collected in sheetids for the second pass.
            foreach(Worksheet sheet in this.workbook.Sheets)
            {
                if (Branches.Values.ToList().Exists(b => b.UserFriendlyName == sheet.Name))
                {
                    sheetids.Add(sheet.Name);
                    (Branches.Values.First(b => b.UserFriendlyName == sheet.Name) as ExcelSheet).ReInitializeCOMPointer(sheet);
                }
            }

            // Any existing sheet branch whose name did not appear among the live worksheets is
            // marked Fail. It is reported through its own CheckException as an
            // ExcelMissingException without sending, and DeleteFailedSheets removes it on the next
            // Browse.
            foreach (var pair in Branches)
            {
                if (!sheetids.Contains(pair.Value.UserFriendlyName))
                {
                    pair.Value.BState = BaseState.Fail;
                    pair.Value.CheckException(new ExcelMissingException("Could not establish a connection to the \"" + pair.Value.UserFriendlyName + "\" Worksheet."),false);
                }
            }
        }

        public void Release()
        {
            // Sheet pointers are released before the workbook's; each branch is cast to
            // ExcelSheet.
            foreach (var pair in Branches)
            {
                (pair.Value as ExcelSheet).Release();
            }
            if (this.workbook != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(workbook);
                }
                catch (Exception e)
                {
                    CheckException(e, false);
                }
            }
        }

        public void RefreshAll()
        {
            try
            {
                // Any exception from the refresh is discarded, so callers get no signal that it
                // failed.
                this.workbook.RefreshAll();
            }
            catch { /*Ignore*/ }
        }

        bool DeleteFailedSheets()
        {
            try
            {
                // Iterates a copy made by ToList, because removing entries from Branches while
                // enumerating it directly would throw InvalidOperationException.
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

        #region events from excel
        /// <summary>
        /// Hooks workbook_BeforeClose to the workbook's BeforeClose event.
        /// </summary>
        public void SetClosedEvent()
        {
            if (workbook != null)
                workbook.BeforeClose += workbook_BeforeClose;
        }

        /// <summary>
        /// Unhooks workbook_BeforeClose from the workbook's BeforeClose event.
        /// </summary>
        public void RemoveClosedEvent()
        {
            if (workbook != null)
                workbook.BeforeClose -= workbook_BeforeClose;
        }

        /// <summary>
        /// Cancel is left unchanged, so the close goes ahead. Marking the book failed and unhooking
        /// are wrapped in their own try, so the informational message below is still queued and
        /// sent even if they fail.
        /// </summary>
        private void workbook_BeforeClose(ref bool Cancel)
        {
            LogTrace.WriteInfo("Entering Before Close");
            try
            {
                BState = BaseState.Fail;
                this.RemoveClosedEvent();
            }
            catch { }
            ResourceInfo resInfo = new ResourceInfo(Server.UserFriendlyName, Server.Computer.UserFriendlyName);
            resInfo.Source = this.GetType().Name;
            resInfo.MessageLevel = Level.Information;
            resInfo.ErrorCode = 0x87000000;
            resInfo.Description = "The \"" + this.UserFriendlyName + "\" Workbook has been closed.";
            ResourceInfo.EnqueueIfUnique(resInfo);
            SendMessage();
        }
        #endregion

        #region browse
        /// <summary>
        /// A new ExcelSheet is built for every worksheet but added only when its identifier is not
        /// already a key. Existing sheet branches and their tables therefore persist across
        /// browses. Exceptions in the loop are swallowed, and whatever Branches holds is still
        /// returned.
        /// </summary>
        public override List<Resource> Browse()
        {
            if (workbook == null)
            {
                BState = Resource.BaseState.Fail;
                return new List<Resource>();
            }
            try
            {
                // Failed sheets are pruned first, so a reopened worksheet with the same identifier
                // gets a fresh branch rather than the failed one.
                DeleteFailedSheets();
                foreach (Worksheet sheet in workbook.Sheets)
                {
                    ExcelSheet table = new ExcelSheet(this, sheet, sheet.Name);
                    if (!BranchExists(table.GetIdentifier()))
                        Branches.Add(table.GetIdentifier(), table);
                }
            }
            catch (Exception)
            {
            }
            List<Resource> excelResources = new List<Resource>();
            excelResources.AddRange(Branches.Values.Cast<Resource>());
            return excelResources;
        }

        #endregion

        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }

        public override string CheckException(Exception e, bool bSendMessage)
        {
            LogTrace.WriteError("Full Error message for " + UserFriendlyName + ": " + Environment.NewLine + e.ToString());
            ResourceInfo resInfo = new ResourceInfo(Server.UserFriendlyName, Server.Computer.UserFriendlyName);
            resInfo.Source = this.GetType().Name;
            resInfo.MessageLevel = Level.Error;
            resInfo.ErrorCode = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(e);

            // Only an ExcelMissingException with this HRESULT gets workbook-specific text, which
            // is queued, sent when asked and logged. Every other exception returns the base text
            // without sending, whatever bSendMessage is.
            switch (resInfo.ErrorCode)
            {
                case 0x80131600:
                    if (e is ExcelMissingException)
                    {
                        resInfo.Description = string.Format("Encountered an error connecting to the \"{0}\" Workbook in Microsoft Excel.", UserFriendlyName);
                        resInfo.Description += string.Format("{0}Cause: The Workbook was likely deleted or closed.", Environment.NewLine);
                        resInfo.Description += string.Format("{0}Suggested action: Reload the proper Excel save file with the \"{1}\" Workbook, or refresh the Excel Server to see updated list of Workbooks.",
                                                Environment.NewLine, UserFriendlyName);
                    }
                    else
                    {
                        resInfo.Description += base.CheckException(e, false);
                        return resInfo.Description;
                    }
                    break;
                default:
                    resInfo.Description += base.CheckException(e, false);
                    return resInfo.Description;
            }
            ResourceInfo.EnqueueIfUnique(resInfo);
            if (bSendMessage)
                SendMessage();
            LogTrace.WriteError("ExcelBook.cs.cs CheckException method defines this error as: " + Environment.NewLine + resInfo.Description);
            return resInfo.Description;
        }
    }
}
