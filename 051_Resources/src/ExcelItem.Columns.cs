using System;
using System.Collections.Generic;
using System.Linq;

namespace Resources
{
    public partial class ExcelItem
    {
        /// <summary>The text of this row's cells by their header names.</summary>
        public Dictionary<string, string> ColumnValues => Cells.ToDictionary(c => c.Key, c => Convert.ToString(Sheet?.Read(c.Value.iColumn, c.Value.iRow)));
    }
}
