/*
 * Extension methods that turn a Windows Forms DataGridView into a CSV editor. LoadFile detects the
 * file's delimiter, keeps it in the grid's Tag, parses the file with CsvHelper and rebuilds the
 * grid through AddRows. The first row becomes a frozen header row held as ordinary data rather
 * than in column headers, and SaveCSV writes all rows back with the stored delimiter. Records
 * become rows by reflecting over properties that carry a CsvHelper Name attribute, and a header
 * row is added only while row 0 is blank. The remaining helpers select, insert, delete, copy and
 * reorder rows and columns, switching selection mode first where needed and renumbering row
 * headers afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using static Resources.InterProcess.Excelxml.ExcelColumns;

namespace Resources.UserControls
{
    /// <summary>
    /// Holds a property name together with an attribute name and a value; the constructor copies
    /// each argument into the matching property.
    /// </summary>
    public class AttributeProperty
    {
        public string Name { get; set; }
        public string AttributeName { get; set; }
        public string Value { get; set; }

        public AttributeProperty(string name, string attribute, string value)
        {
            this.Name = name;
            this.AttributeName = attribute;
            this.Value = value;
        }
    }

    /// <summary>
    /// LoadFile stores this in a grid's Tag so that SaveCSV writes the file back with the delimiter
    /// it was read with.
    /// </summary>
    public class CsvGridViewOptionsTag
    {
        public string FilePath { get; set; }
        /// <summary>
        /// The comma initializer is overwritten by the only constructor, so Delimiter always ends
        /// up as the value passed to it.
        /// </summary>
        public string Delimiter { get; set; } = ",";

        public CsvGridViewOptionsTag(string delimiter)
        {
            this.Delimiter = delimiter;
        }
    }

    public static class CsvGridViewControlExtensions
    {
        #region Asynchronous

        /// <summary>
        /// Runs AddItem from a thread-pool thread; the grid update is marshalled back to the UI
        /// thread through Invoke.
        /// </summary>
        public static async Task AddItemAsync(this DataGridView grid, EItem item)
        {
            // Task.Run moves the call off the caller's thread, but Invoke blocks that pool thread
            // until the UI thread has added the row, so the returned task completes only once the
            // row is in the grid.
            await Task.Run(delegate { grid.Invoke(new MethodInvoker(() => grid.AddItem(item))); });
        }

        public static async Task LoadFileAsync(this DataGridView grid, string path)
        {
            // The file is parsed on a pool thread; AddRows checks InvokeRequired and moves the
            // grid update onto the thread that owns the grid.
            await Task.Run(delegate { grid.LoadFile(path); });
        }

        #endregion

        #region Synchronous

        public static void AddItem(this System.Windows.Forms.DataGridView grid, EItem item)
        {
            AddRow(grid: grid, item: item);
        }

        public static void LoadFile(this DataGridView grid, string path)
        {
            // Rows are collected first and handed to AddRows in one go, so the grid is cleared and
            // rebuilt only after the whole file has been parsed.
            List<List<string>> table = new List<List<string>>();
            using (var sr = new StreamReader(path))
            {
                // DetectDelimiter looks at the same reader before CsvHelper starts on it; the
                // result goes into Tag so SaveCSV can reuse it, with a comma as the fallback for
                // the reader.
                grid.Tag = new CsvGridViewOptionsTag(Excelxml.DetectDelimiter(sr));
                CsvHelper.Configuration.CsvConfiguration config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = (grid.Tag as CsvGridViewOptionsTag)?.Delimiter ?? ",",
                };
                using (var csv = new CsvReader(sr, config))
                {
                    while (csv.Read())
                    {
                        List<string> row = new List<string>();
                        // Fields are read by index until TryGetField fails, so each row keeps as
                        // many fields as its own line has; rows of unequal length are evened out
                        // later when AddRows sizes the grid to the longest one.
                        for (int i = 0; csv.TryGetField<string>(i, out string value); i++)
                        {
                            row.Add(value);
                        }
                        table.Add(row);
                    }
                }
            }
            // An empty file leaves the grid's existing rows untouched, though Tag has already been
            // replaced with the detected delimiter.
            if (table.Count == 0) return;
            grid.AddRows(table);
        }

        /// <summary>
        /// Adds Headers to DataGridView.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="headers"></param>
        public static void SetHeaders(this DataGridView grid, List<string> headers)
        {
            // The column count only grows here. For example, 5 columns and 3 headers leave 5
            // columns, and the last two header cells stay empty.
            if (grid.ColumnCount < headers.Count)
            {
                grid.ColumnCount = headers.Count;
            }
            // Headers are stored as an ordinary first row, not in the column header cells;
            // HasHeaders, GetCsvRows and the row numbering in UpdateDatGridViewRowIndex all treat
            // row 0 as that header row.
            grid.AddRow(data: headers);
            // Freezing keeps the header row in view while the rest scroll. Index 0 is the row just
            // added only when the grid was empty beforehand, as it is when AddRows calls this
            // right after clearing.
            grid.Rows[0].Frozen = true;
        }

        /// <summary>
        /// Add rows to DataGridView.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="table">With first indice being the headers.</param>
        public static void AddRows(this DataGridView grid, List<List<string>> table)
        {
            // When called from a pool thread, as through LoadFileAsync, the method re-enters
            // itself on the owning thread and returns, so the code below runs on the thread that
            // owns the grid.
            if (grid.InvokeRequired)
            {
                grid.Invoke(new MethodInvoker(() => grid.AddRows(table)));
                return;
            }

            // Sizing to the longest row lets every AddRow below fit its data: for rows of 3, 5 and
            // 4 fields the grid gets 5 columns. Max throws on an empty table, and LoadFile returns
            // early before that can happen.
            grid.ColumnCount = table.Max(i => i.Count);
            // Clearing first makes the header row land at index 0, where SetHeaders freezes it.
            grid.Rows.Clear();

            for (int i = 0; i < table.Count; i++)
            {
                if (i == 0)
                {
                    grid.SetHeaders(table[i]);
                }
                else
                {
                    grid.AddRow(data: table[i]);
                }
            }
        }

        public static void AddRow(this DataGridView grid, EItem item)
        {
            // The record from GetRecord is passed on by its declared type, which decides which
            // AddRow overload receives it.
            var record = item.GetRecord();
            grid.AddRow(record: record);
        }

        public static void AddRow(this DataGridView grid, CsvFile record)
        {
            // Keys are header names and values the matching property texts. The Keys and Values of
            // one Dictionary enumerate in the same order, so each value lands under its header.
            var attributes = record.GetAttributeValues();
            // The first record added to an empty or blank grid adds the header row; later records
            // add data rows only.
            if (!grid.HasHeaders())
            {
                grid.SetHeaders(attributes.Keys.ToList());
            }
            grid.AddRow(attributes.Values.ToList());
        }

        public static void AddRow(this DataGridView grid, CsvCalculationFile record)
        {
            // Same flow as the CsvFile overload, using the CsvCalculationFile form of
            // GetAttributeValues.
            var attributes = record.GetAttributeValues();
            if (!grid.HasHeaders())
            {
                grid.SetHeaders(attributes.Keys.ToList());
            }
            grid.AddRow(attributes.Values.ToList());
        }

        public static void AddRow(this DataGridView grid, List<string> data)
        {
            // CreateCells gives the row one cell per grid column. Data must not have more entries
            // than the grid has columns, and shorter data leaves the trailing cells null.
            DataGridViewRow row = new DataGridViewRow();
            row.CreateCells(grid);
            for (int i = 0; i < data.Count(); i++)
            {
                row.Cells[i].Value = data[i];
            }

            grid.Rows.Add(row);
            // The header text depends on the row's Index, which is only assigned once the row is
            // in the grid.
            row.UpdateDatGridViewRowIndex();
        }

        private static void UpdateDatGridViewRowIndex(this DataGridViewRow row)
        {
            // Row 0 is the header row and stays unnumbered; data rows show their grid index, so
            // the first data row reads 1.
            row.HeaderCell.Value = row.Index > 0 ? row.Index.ToString() : string.Empty;
        }

        /// <summary>
        /// Reads every cell as text row by row in column Index order rather than display order, so
        /// columns moved with ShiftSelectedColumn are saved in their original order; empty cells
        /// become null.
        /// </summary>
        public static List<List<string>> GetCsvRows(this DataGridView grid)
        {
            List<List<string>> table = new List<List<string>>();
            for (int row = 0; row < grid.RowCount; row++)
            {
                DataGridViewRow gridRow = grid.Rows[row];
                List<string> rowData = new List<string>();
                for (int cell = 0; cell < gridRow.Cells.Count; cell++)
                {
                    var gridCell = gridRow.Cells[cell];
                    rowData.Add(gridCell.Value?.ToString());
                }
                // A last row whose cells are all null is dropped, so an empty trailing row, such
                // as the grid's row for new entries, is not written out as a line of empty fields.
                if (row == grid.RowCount - 1 && rowData.All(v => v == null)) continue;
                table.Add(rowData);
            }
            return table;
        }

        /// <summary>
        /// Saves DataGridView to CSV file.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="path"></param>
        public static void SaveCSV(this DataGridView grid, string path)
        {
            var rows = GetCsvRows(grid);

            using (var writer = new StreamWriter(path))
            {
                // The delimiter comes from Tag: a plain string there takes precedence, then the
                // delimiter LoadFile stored, and a comma when Tag holds neither.
                CsvHelper.Configuration.CsvConfiguration config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = grid.Tag as string ?? (grid.Tag as CsvGridViewOptionsTag)?.Delimiter ?? ","
                };
                using (var csv = new CsvWriter(writer, config))
                {
                    // Each row is written field by field and closed with NextRecord. The header
                    // row is simply the first record, and rows keep their own field counts.
                    for (int ri = 0; ri < rows.Count; ri++)
                    {
                        var row = rows[ri];
                        for (int ci = 0; ci < row.Count; ci++)
                        {
                            csv.WriteField(row[ci]);
                        }
                        csv.NextRecord();
                    }
                }
            }
        }

        /// <summary>
        /// Returns auto complete string collection for all values in a column.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public static AutoCompleteStringCollection GetSuggestedCellValues(this DataGridView grid, int column)
        {
            AutoCompleteStringCollection suggestions = new AutoCompleteStringCollection();
            List<string> bSuggestions = new List<string>();
            // Every row is scanned, including the header row at index 0. Each distinct non-empty
            // text is kept once, in first-seen order: the values a, b, a and empty give the
            // suggestions a and b. The column index must exist in every row.
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                var cell = grid.Rows[i].Cells[column];
                if (!string.IsNullOrEmpty(cell.Value?.ToString())
                    && !bSuggestions.Contains(cell.Value?.ToString()))
                {
                    bSuggestions.Add(cell.Value?.ToString());
                }
            }
            if (bSuggestions.Any())
            {
                suggestions.AddRange(bSuggestions.ToArray());
            }
            return suggestions;
        }

        /// <summary>
        /// Returns auto complete string collection of column names.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static AutoCompleteStringCollection GetSuggestedColumnNames(this DataGridView grid, List<Column> columns)
        {
            // Suggestions are the ToString text of each given Column, in list order; the grid's
            // contents are not read.
            AutoCompleteStringCollection suggestions = new AutoCompleteStringCollection();
            suggestions.AddRange(columns.Select(i => i.ToString()).ToArray());
            return suggestions;
        }

        /// <summary>
        /// Updates the row header indexes.
        /// </summary>
        /// <param name="grid"></param>
        public static void UpdateRowHeaderIndexes(this DataGridView grid)
        {
            // Needed after rows are inserted or removed, since each header shows the row's current
            // Index.
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                grid.Rows[i].UpdateDatGridViewRowIndex();
            }
        }

        /// <summary>
        /// Sets the grid's selection mode to RowHeaderSelect.
        /// </summary>
        /// <param name="grid"></param>
        public static void SetRowHeaderSelectMode(this DataGridView grid, bool keep = true)
        {
            grid.SetSelectionMode(mode: DataGridViewSelectionMode.RowHeaderSelect, keep: keep);
        }

        /// <summary>
        /// Sets the grid's selection mode to FullRowSelect.
        /// </summary>
        /// <param name="grid"></param>
        public static void SetFullRowSelectMode(this DataGridView grid, bool keep = true)
        {
            grid.SetSelectionMode(mode: DataGridViewSelectionMode.FullRowSelect, keep: keep);
        }

        /// <summary>
        /// Sets the grid's selection mode to ColumnHeaderSelect.
        /// </summary>
        public static void SetColumnHeaderSelectMode(this DataGridView grid, bool keep = true)
        {
            grid.SetSelectionMode(mode: DataGridViewSelectionMode.ColumnHeaderSelect, keep: keep);
        }

        /// <summary>
        /// Sets the grid's selection mode to FullColumnSelect.
        /// </summary>
        public static void SetFullColumnSelectMode(this DataGridView grid, bool keep = true)
        {
            grid.SetSelectionMode(mode: DataGridViewSelectionMode.FullColumnSelect, keep: keep);
        }

        /// <summary>
        /// Deletes the selected columns. 
        /// </summary>
        public static void DeleteSelectedColumns(this DataGridView grid)
        {
            // With no whole column selected, the current cell's column is selected and removed
            // instead. This needs a current cell and leaves the grid in ColumnHeaderSelect.
            if (grid.SelectedColumns.Count == 0)
            {
                grid.SetColumnHeaderSelectMode();
                grid.Columns[grid.CurrentCell.ColumnIndex].Selected = true;
                // The selection is copied into a list before the loop removes columns from the
                // grid.
                List<DataGridViewColumn> columns = grid.GetSelectedColumns();
                foreach (var column in columns)
                {
                    grid.Columns.Remove(column);
                }
            }
            else
            {
                foreach (DataGridViewColumn column in grid.SelectedColumns)
                {
                    grid.Columns.Remove(column);
                }
            }
            grid.ClearSelection();
        }

        /// <summary>
        /// Deletes the selected rows. 
        /// </summary>
        public static void DeleteSelectedRows(this DataGridView grid)
        {
            // Mirrors DeleteSelectedColumns for rows: the current cell's row is used when no full
            // row is selected, and the grid is left in RowHeaderSelect.
            if (grid.SelectedRows.Count == 0)
            {
                grid.SetRowHeaderSelectMode();
                grid.Rows[grid.CurrentCell.RowIndex].Selected = true;
                List<DataGridViewRow> rows = grid.GetSelectedRows();
                foreach (var row in rows)
                {

                    grid.Rows.Remove(row);
                }
            }
            else
            {
                foreach (DataGridViewRow row in grid.SelectedRows)
                {
                    grid.Rows.Remove(row);
                }
            }
            grid.ClearSelection();
            // Renumbers the remaining rows to match their new indices. For example, after deleting
            // row 2 of rows 1 to 4, the old row 3 shows 2.
            grid.UpdateRowHeaderIndexes();
        }

        /// <summary>
        /// Returns a list of selected cells.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static List<DataGridViewCell> GetSelectedCells(this DataGridView grid)
        {
            // Copies the live SelectedCells collection into a list, so the result does not change
            // when the selection changes afterwards; the two helpers below do the same for columns
            // and rows.
            List<DataGridViewCell> cells = new List<DataGridViewCell>();
            foreach (DataGridViewCell cell in grid.SelectedCells)
            {
                cells.Add(cell);
            }
            return cells;
        }

        /// <summary>
        /// Returns a list of selected columns.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static List<DataGridViewColumn> GetSelectedColumns(this DataGridView grid)
        {
            List<DataGridViewColumn> columns = new List<DataGridViewColumn>();
            foreach (DataGridViewColumn column in grid.SelectedColumns)
            {
                columns.Add(column);
            }
            return columns;
        }

        /// <summary>
        /// Returns a list of selected rows.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static List<DataGridViewRow> GetSelectedRows(this DataGridView grid)
        {
            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in grid.SelectedRows)
            {
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Copies the currently selected columns. If no columns are selected, the current column will be selected, and copied.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static List<DataGridViewColumn> CopySelectedColumns(this DataGridView grid)
        {
            // The returned columns are the grid's own column objects, not clones. With nothing
            // selected, the current cell's column is selected first, which needs a current cell
            // and leaves the grid in ColumnHeaderSelect.
            if (grid.SelectedColumns.Count == 0)
            {
                grid.SetColumnHeaderSelectMode();
                grid.Columns[grid.CurrentCell.ColumnIndex].Selected = true;
            }
            return grid.GetSelectedColumns().ToList();
        }

        /// <summary>
        /// Copies the currently selected rows. If no rows are selected, the current row will be selected, and copied.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static List<DataGridViewRow> CopySelectedRows(this DataGridView grid)
        {
            // Row counterpart of CopySelectedColumns: it needs a current cell when nothing is
            // selected and leaves the grid in RowHeaderSelect.
            if (grid.SelectedRows.Count == 0)
            {
                grid.SetRowHeaderSelectMode();
                grid.Rows[grid.CurrentCell.RowIndex].Selected = true;
            }
            return grid.GetSelectedRows().ToList();
        }

        public static void ShiftSelectedColumn(this DataGridView grid, bool leftShift = true)
        {
            // Returns without change when there are fewer than two columns or the current cell is
            // not selected; CurrentCell must be set for the check itself.
            if (grid.Columns.Count < 2 || !grid.CurrentCell.Selected) return;

            // Only DisplayIndex values are swapped, so each column's Index, the cell order and
            // what GetCsvRows saves stay the same. With leftShift the current column trades
            // display positions with the next index, otherwise with the previous one. For example,
            // at index 2 of 4 columns with leftShift, column 3 gets display position 2 and column
            // 2 gets 3; at index 3 the method returns because 4 < 5.
            int baseIndex = grid.CurrentCell.ColumnIndex;
            int shiftIndex = 0;
            if (leftShift)
            {
                if (grid.Columns.Count < baseIndex + 2) return;
                shiftIndex = baseIndex + 1;
            }
            else
            {
                if (0 > baseIndex - 1) return;
                shiftIndex = baseIndex - 1;
            }

            grid.Columns[shiftIndex].DisplayIndex = baseIndex;
            grid.Columns[baseIndex].DisplayIndex = shiftIndex;
        }
        /// <summary>
        /// Inserts column before the first selected column, or at the first position.
        /// </summary>
        /// <param name="grid"></param>
        public static DataGridViewColumn InsertColumn(this DataGridView grid)
        {
            return grid.InsertColumn(-1);
        }

        /// <summary>
        /// Inserts column at index position.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="index"></param>
        public static DataGridViewColumn InsertColumn(this DataGridView grid, int index)
        {
            // New columns are text columns that never sort, which keeps the column-based selection
            // modes usable after an insert.
            var column = new DataGridViewTextBoxColumn()
            {
                CellTemplate = new DataGridViewTextBoxCell(),
                Resizable = DataGridViewTriState.True,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                SortMode = DataGridViewColumnSortMode.NotSortable,
            };

            // A negative index means the position is chosen here: the lowest-index selected
            // column, otherwise the lowest column holding a selected cell, otherwise 0. With
            // selected cells in columns 4 and 2, the new column goes in at 2 and the old column 2
            // moves to 3.
            if (index < 0)
            {
                var columns = grid.GetSelectedColumns();
                if (columns.Any())
                {
                    index = columns.OrderBy(i => i.Index).FirstOrDefault().Index;
                }
                else
                {
                    var cells = grid.GetSelectedCells();
                    if (cells.Any())
                    {
                        index = cells.OrderBy(i => i.ColumnIndex).FirstOrDefault().ColumnIndex;
                    }
                    else
                    {
                        index = 0;
                    }
                }
            }
            if (index < 0) return null;

            grid.Columns.Insert(index, column);
            return column;
        }

        /// <summary>
        /// Inserts new row before the first selected row, or at the first position.
        /// </summary>
        /// <param name="grid"></param>
        /// 
        public static DataGridViewRow InsertRow(this DataGridView grid)
        {
            return grid.InsertRow(-1);
        }

        /// <summary>
        /// Inserts new row at index position.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="index"></param>
        public static DataGridViewRow InsertRow(this DataGridView grid, int index)
        {
            var row = new DataGridViewRow()
            {
                Resizable = DataGridViewTriState.True,
            };
            // CreateCells sizes the new row to the grid's current columns before it is inserted.
            row.CreateCells(grid);
            // Same placement rule as InsertColumn, by row: the lowest selected row, otherwise the
            // lowest row holding a selected cell, otherwise 0, which puts the new row ahead of the
            // header row.
            if (index < 0)
            {
                var rows = grid.GetSelectedRows();
                if (rows.Any())
                {
                    index = rows.OrderBy(i => i.Index).FirstOrDefault().Index;
                }
                else
                {
                    var cells = grid.GetSelectedCells();
                    if (cells.Any())
                    {
                        index = cells.OrderBy(i => i.RowIndex).FirstOrDefault().RowIndex;
                    }
                    else
                    {
                        index = 0;
                    }
                }
            }
            if (index < 0) return null;

            grid.Rows.Insert(index, row);
            // Insertion shifts the Index of every later row, so all headers are renumbered, not
            // only the new row's.
            grid.UpdateRowHeaderIndexes();
            return row;
        }

        /// <summary>
        /// Selects column at index.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="index"></param>
        public static void SelectColumn(this DataGridView grid, int index)
        {
            // Indices past the last column are ignored: with 3 columns, index 3 returns without
            // selecting anything.
            if (grid.ColumnCount - 1 < index) return;
            grid.SelectColumn(grid.Columns[index]);
        }

        /// <summary>
        /// Selects column.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="column"></param>
        public static void SelectColumn(this DataGridView grid, DataGridViewColumn column)
        {
            // Setting Selected on a column requires a column-based SelectionMode, which is why
            // DeleteSelectedColumns and CopySelectedColumns switch mode before doing it.
            column.Selected = true;
        }

        /// <summary>
        /// Selects row at index.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="index"></param>
        public static void SelectRow(this DataGridView grid, int index)
        {
            // Indices past the last row are ignored.
            if (grid.RowCount - 1 < index) return;
            grid.SelectRow(grid.Rows[index]);
        }

        /// <summary>
        /// Selects row.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="row"></param>
        public static void SelectRow(this DataGridView grid, DataGridViewRow row)
        {
            row.Selected = true;
        }

        /// <summary>
        /// If keep, previously selected columns or rows will remain selected.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="mode"></param>
        /// <param name="keep"></param>
        static void SetSelectionMode(this DataGridView grid, DataGridViewSelectionMode mode, bool keep = true)
        {
            if (grid.SelectionMode == mode) return;
            if (keep)
            {
                // Every column is made NotSortable first, because DataGridView rejects the
                // column-based modes while any column sorts automatically. The current selection
                // is captured before the mode switch and reapplied after it.
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
                if (mode == DataGridViewSelectionMode.FullColumnSelect
                    || mode == DataGridViewSelectionMode.ColumnHeaderSelect)
                {
                    var columns = grid.GetSelectedColumns();
                    if (mode == DataGridViewSelectionMode.FullColumnSelect)
                    {
                        foreach (DataGridViewColumn column in grid.Columns)
                        {
                            column.SortMode = DataGridViewColumnSortMode.NotSortable;
                        }
                    }
                    grid.SelectionMode = mode;
                    foreach (var column in columns)
                    {
                        column.Selected = true;
                    }
                }
                else
                {
                    List<DataGridViewRow> rows = grid.GetSelectedRows();
                    foreach (DataGridViewRow row in grid.SelectedRows)
                    {
                        rows.Add(row);
                    }
                    grid.SelectionMode = mode;
                    foreach (var row in rows)
                    {
                        row.Selected = true;
                    }
                }
            }
            else
            {
                // Without keep, the mode is switched directly, sort modes are left as they are and
                // the selection is not restored.
                grid.SelectionMode = mode;
            }
        }

        static bool IsColumnProperty(PropertyInfo property, List<Column> columns)
        {
            // A property matches when its name equals a Column's ToString text exactly, with case
            // significant.
            return columns.Any(i => i.ToString() == property.Name);
        }

        static bool HasHeaders(this DataGridView grid)
        {
            // The grid counts as having headers when any cell of row 0 has non-empty text; an
            // empty grid, or a row 0 holding only nulls or empty strings, lets the next record add
            // a header row.
            if (grid.Rows.Count > 0)
            {
                for (int i = 0; i < grid.Rows[0].Cells.Count; i++)
                {
                    if (!string.IsNullOrEmpty(grid.Rows[0].Cells[i].Value?.ToString()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns possible headers and data for CsvFile with regular item columns.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        static Dictionary<string, string> GetAttributeValues(this CsvFile record)
        {
            // The default save column set decides which CsvFile properties become grid columns.
            return record.GetAttributeValues(ExcelColumns.RegularItemColumnsDefaultSaveConfig);
        }

        /// <summary>
        /// Returns possible headers and data for CsvFile with custom columns.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        static Dictionary<string, string> GetAttributeValues(this CsvFile record, List<Column> columns)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            // Each public CsvFile property named in columns and carrying a NameAttribute adds one
            // entry: its first name is the key and the property's ToString text, or null, is the
            // value. Properties whose first name is null or empty are skipped, and a later
            // property with the same first name overwrites the earlier entry.
            foreach (var property in typeof(CsvFile).GetProperties())
            {
                if (!IsColumnProperty(property, columns)) continue;
                foreach (var attribute in property.GetCustomAttributes(true))
                {
                    if (attribute is NameAttribute nameAttribute)
                    {
                        string name = nameAttribute.Names.FirstOrDefault();
                        if (!string.IsNullOrEmpty(name))
                        {
                            properties[name] = property.GetValue(record)?.ToString();
                        }
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Returns possible headers and data for CsvCalculationFile with regular item columns.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        static Dictionary<string, string> GetAttributeValues(this CsvCalculationFile record)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            // Unlike the CsvFile overload, no column filter applies: every CsvFile property with a
            // non-empty first Name contributes a value read from the given record.
            foreach (var property in typeof(CsvFile).GetProperties())
            {
                foreach (var attribute in property.GetCustomAttributes(true))
                {
                    if (attribute is NameAttribute nameAttribute)
                    {
                        string name = nameAttribute.Names.FirstOrDefault();
                        if (!string.IsNullOrEmpty(name))
                        {
                            properties[name] = property.GetValue(record)?.ToString();
                        }
                    }
                }
            }
            return properties;
        }

        #endregion
    }
}
