/*
 * Represents one named table on a worksheet as a branch whose children are ExcelItem rows. The
 * table's workbook name doubles as its anchor range. Browse reads the named cells to the right of
 * the anchor as column names, then walks down while the cell below has a name starting with an
 * underscore. Each such row becomes one item mapping every column name to its cell location. The
 * worksheet comes from the parent ExcelSheet at construction, is not serialized and must be
 * restored by ReInitializeCOMPointer. Failed items are pruned at the start of every browse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugging;
using Microsoft.Office.Interop.Excel;
using Resources.Extensions;
using static CommonInterfaces.Interfaces;

namespace Resources
{
    [Serializable]
    public class ExcelTable : EBranch
    {

        #region Member variables

        /// <summary>
        /// The workbook-level name this table was found under; BrowseIDTable resolves it to the
        /// anchor range.
        /// </summary>
        private string fullname;
        public sLocation TableLocation { get; private set; }
        private string uniqueID;
        public string FullName
        {
            get
            {
                return fullname;
            }
            private set
            {
                fullname = value;
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Copied from the parent at construction and not serialized, so it is null after
        /// deserialization until ReInitializeCOMPointer runs.
        /// </summary>
        [NonSerialized()]
        private Worksheet sheet;
        #endregion

        #region Constructors
        public ExcelTable(Resource parent, string sname)
            : this(parent, null, sname, new sLocation(-1, -1))
        {

        }
        public ExcelTable(Resource parent, object pointer, string sname, sLocation sloc)
            : base(parent, sname)
        {
            fullname = pointer as string;
            // The server's identifier must occur in the name, since IndexOf returns -1 otherwise
            // and Substring(-1) throws ArgumentOutOfRangeException. With identifier "ID",
            // "Tbl_ID7" gives "ID7".
            uniqueID = fullname.Substring(fullname.IndexOf((Server as ExcelServer).ExpertTableIdentifier));
            // The parent must be an ExcelSheet; its worksheet is shared, not looked up again.
            sheet = (parent as ExcelSheet).Sheet;
            Items = new Dictionary<string, EItem>();
            Branches = new Dictionary<string, EBranch>();
            TableLocation = sloc;
            // For example, server "S", book "B", sheet "Sh" and table "Table1" give four parts
            // joined by the separator.
            BrowsePath = Server.UserFriendlyName + DirectoryPathSeparator + parent.Parent.UserFriendlyName + DirectoryPathSeparator + this.Parent.UserFriendlyName  + DirectoryPathSeparator + UserFriendlyName;
        }
        #endregion

        #region Base members overrides
        public override List<Resource> Browse()
        {
            return BrowseIDTable();

        }
        #endregion

        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }

        #region Private Members
        private List<Resource> BrowseIDTable()
        {
            List<string> names = new List<string>();
            Range currentcell;
            Range startrange = null;

            // Failed items are removed before re-reading, so a row whose item failed can be
            // rebuilt below.
            DeleteFailedItems();
                try
                {
                    startrange = sheet[fullname];
                }
                catch
                {
                    // If the name no longer resolves, an empty list is returned and existing items
                    // are left in place.
                    return new List<Resource>();
                }
                currentcell = startrange;
                names.Add(fullname);
                // The first column name is the table name without "_" + uniqueID: "Tbl_ID7" with
                // uniqueID "ID7" gives "Tbl".
                names[0] = names[0].Replace("_" + uniqueID, "");
                try
                {
                    // Next moves one cell to the right. The walk ends when the next cell has no
                    // name, which Excel signals with a COMException caught below.
                    while ((currentcell.Next.Name as Microsoft.Office.Interop.Excel.Name).Name != null) //We have horizontal table here!
                    {
                        currentcell = currentcell.Next;
                        string item = (currentcell.Name as Microsoft.Office.Interop.Excel.Name).Name;
                        // Searching from index 1 skips a leading underscore: "_Temp_ID7" becomes
                        // "_Temp".
                        if (item.IndexOf('_', 1) > 0) //search for second undescore in the name. if it exist, cut it off.
                            item = item.Remove(item.IndexOf('_', 1));
                        names.Add(item);
                    }
                }
                catch (System.Runtime.InteropServices.COMException e )
                {
                    // This HRESULT just ends the walk; any other COM error is reported without
                    // sending.
                    if (e.ErrorCode == -2146827284) //BROKEN RANGE PROBABLY* (has revealed a situation in which a spreadsheet range is corrupt.)
                    {
                        
                    }
                    else
                        CheckException(e, false);
                }
                currentcell = startrange;

                //check for vertical table
                try
                {
                    // A row counts while the cell below the current one has a name starting with
                    // '_'. Each row's first cell and the cells to its right are paired with the
                    // column names in order. With names [Tbl, _Temp] and a row at (5, 2), Tbl maps
                    // to (5, 2) and _Temp to (5, 3).
                    while ((currentcell.get_Offset(1, 0).Name as Microsoft.Office.Interop.Excel.Name).Name[0] == '_')
                    {
                        HasItems = true;
                        currentcell = currentcell.get_Offset(1, 0);
                        Dictionary<string, sLocation> nameAndLocation = new Dictionary<string, sLocation>();
                        Range tempRange = currentcell;
                        for (int i = 0; i < names.Count; i++)
                        {
                            nameAndLocation.Add(names[i], new sLocation(tempRange.Row, tempRange.Column));
                            tempRange = tempRange.Next;
                        }
                        ExcelItem item = new ExcelItem(this, nameAndLocation);
                        // Items already keyed by this identifier are kept, so repeated browses do
                        // not duplicate rows.
                        if (!ItemExists(item.GetItemIdentifier()))
                            Items.Add(item.GetItemIdentifier(), item);
                    }
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    if (e.ErrorCode == -2146827284) //BROKEN RANGE PROBABLY* (has revealed a situation in which a spreadsheet range is corrupt.)
                    {

                    }
                    else
                        CheckException(e, false);
                }
            // Returns every item held, including ones added by earlier browses.
            List<Resource> excelResources = new List<Resource>();
            excelResources.AddRange(Items.Values.Cast<Resource>());
            return excelResources;
        }

        bool DeleteFailedItems()
        {
            try
            {
                // Keys are gathered first and removed afterwards, because removing from Items
                // while enumerating it would throw.
                List<String> UidsToRemove = new List<string>();
                foreach (KeyValuePair<string, EItem> item in Items)
                {
                    if (item.Value.BState == BaseState.Fail)
                    {
                        UidsToRemove.Add(item.Key);
                    }
                }
                foreach (String uid in UidsToRemove)
                {
                    Items[uid].Delete();
                    Items.Remove(uid);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }
        #endregion Private Members

        /// <summary>
        /// Any non-Worksheet pointer clears the reference. The return value tells whether the table
        /// now has a worksheet.
        /// </summary>
        public bool ReInitializeCOMPointer(object pointer) //the workbook object references invalid memory on deserialization
        {
            if (pointer is Worksheet)
                sheet = pointer as Worksheet;
            else
                sheet = null;

            return (sheet != null);
        }
    }
}
