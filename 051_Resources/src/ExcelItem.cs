using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using static CommonInterfaces.Interfaces;

namespace Resources
{
    /// <summary>
    /// One row of an Expert table in an Excel sheet. The row's cells are named by the table's
    /// header: the first column holds the item's ID, the "Value" column (else the second column)
    /// its value, which Read takes from the sheet and Write puts into it.
    /// </summary>
    [Serializable]
    public partial class ExcelItem : EItem
    {
        /// <summary>
        /// Header name to the cell of this row under it, in column order.
        /// </summary>
        public Dictionary<string, sLocation> Cells { get; private set; }

        public ExcelItem(ExcelTable parent, Dictionary<string, sLocation> nameAndLocation) : base(parent, null)
        {
            Cells = nameAndLocation;
            ID = Convert.ToString(Sheet?.Read(Cells.First().Value.iColumn, Cells.First().Value.iRow));
            UserFriendlyName = ID;
            BrowsePath = parent.BrowsePath + DirectoryPathSeparator + ID;
            DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
            ItemProperties props = Properties;
            props.Writeable = true;
            SetProperties(props);
        }

        public string ID { get; private set; }

        private ExcelSheet Sheet => Parent?.Parent as ExcelSheet;

        private sLocation ValueCell
        {
            get
            {
                var value = Cells.FirstOrDefault(c => c.Key.Equals("Value", StringComparison.OrdinalIgnoreCase));
                return value.Key != null ? value.Value : Cells.Values.ElementAt(Cells.Count > 1 ? 1 : 0);
            }
        }

        public override ItemProperties Read()
        {
            ItemProperties props = Properties;
            try
            {
                props.Value = Sheet.Read(ValueCell.iColumn, ValueCell.iRow);
                props.DataType = props.Value?.GetType();
                props.SetQuality(192u);
            }
            catch (Exception e)
            {
                props.SetQuality(0u);
                CheckException(e, false);
            }
            props.SourceTimestamp = DateTime.Now;
            SetProperties(props);
            return Properties;
        }

        public override ItemProperties Write(object value)
        {
            ItemProperties props = Properties;
            try
            {
                (Sheet.Sheet.Cells[ValueCell.iRow, ValueCell.iColumn] as Range).Value2 = value;
                props.Value = value;
                props.SourceTimestamp = DateTime.Now;
                props.ResultID = 0;
            }
            catch (Exception e)
            {
                props.ResultID = -1;
                CheckException(e, false);
            }
            SetProperties(props);
            return Properties;
        }

        public override object ShallowCopy()
        {
            return MemberwiseClone();
        }
    }
}
