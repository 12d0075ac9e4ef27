/*
 * Loads CSV data into a DataGridView, lets the user edit it through menus, the keyboard and drag
 * and drop, and writes it back to a CSV file. Data arrives through the Open overloads, the File
 * menu, the placeholder label or a drop; file loads go through LoadFileToGridViewControl and then
 * FitGridView. _filepath and HasChanges are shared by every load and save path: they build the
 * window title and decide whether Save writes directly or asks for a name first. Header clicks and
 * the Ctrl key switch the grid between row and column selection modes, and that mode decides what
 * Delete, Insert, copy and paste act on.
 */
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Debugging;
using Resources.UserControls;
using Resources;
using Resources.Extensions;
using System.ComponentModel;
using CommonInterfaces.Modals;
using System.Threading;
using System.Threading.Tasks;

namespace OPCExpert.Modals
{
    public partial class CsvEditorDialog : Form
    {
        public CsvEditorDialog()
        {
            // Builds the menus, grid, label and combo box and hooks most of their events; the
            // grid's CellValueChanged, SortCompare and Sorted handlers are attached later, in the
            // Load handler.
            InitializeComponent();
        }

        /// <summary>
        /// Binds the list as the grid's data source. The path, HasChanges and the title are left
        /// unchanged.
        /// </summary>
        public void Open(List<CsvCalculationFile> records)
        {
            dataGridView1.DataSource = records;
        }

        /// <summary>
        /// Same binding as the overload above, for CsvFile records.
        /// </summary>
        public void Open(List<CsvFile> records)
        {
            dataGridView1.DataSource = records;
        }

        /// <summary>
        /// Starts true, so a new dialog shows "*" in its title, and the first Save opens the Save
        /// As dialog because the path is still the "Untitled.csv" placeholder.
        /// </summary>
        private bool HasChanges { get; set; } = true;
        /// <summary>
        /// Save compares against this exact string to detect a document that has never been given a
        /// name, so the placeholder must stay identical wherever it is assigned.
        /// </summary>
        private string _filepath = "Untitled.csv";

        /// <summary>
        /// Shared by both loading overloads. Each load replaces it with a new bar, and each load's
        /// finally block closes it.
        /// </summary>
        private CustomProgressBar progress_bar = null;

        /// <summary>
        /// Shows rows that were already parsed, using the item's server description in the progress
        /// label. The rows are added synchronously on the calling thread, and neither _filepath nor
        /// HasChanges changes, so the title still names the previous file.
        /// </summary>
        void Open(List<List<string>> table, UAItem item)
        {
            try
            {

                // Display the Loading Progress dialog
                progress_bar = new CustomProgressBar("OPC Expert CSV Editor");
                progress_bar.SetLabel($"Loading from {item.Server.Description}...");
                progress_bar.SetStyle(ProgressBarStyle.Marquee);
                progress_bar.SetLocation(this);
                progress_bar.ButtonsVisible(false);

                (new Thread(() => CustomProgressBar.ProgressBarThread(progress_bar))
                { IsBackground = true }).Start();

                // The progress window is driven from the background thread started above while the
                // rows are added here. IsBackground keeps that thread from holding the process
                // open.
                dataGridView1.AddRows(table);

                // label1 was added to Controls first, so it starts at the top of the z-order and
                // covers the grid. Sending it back and bringing the grid forward reveals the data.
                label1.SendToBack();
                dataGridView1.BringToFront();
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when loading . Error: {error}");
            }
            finally
            {
                // Runs on both success and failure, so the marquee never outlives the load. The ?.
                // covers a bar that was never assigned.
                progress_bar?.Close();
            }
        }

        /// <summary>
        /// Loads a CSV file from disk, showing a marquee progress window while the grid extension
        /// reads it.
        /// </summary>
        async Task Open(string path)
        {
            try
            {
                // The path is recorded before loading, so the title and later saves use it. If the
                // load below fails, it is logged and the path goes back to "Untitled.csv".
                _filepath = path;

                // Display the Loading Progress dialog
                progress_bar = new CustomProgressBar("OPC Expert CSV Editor");
                // Only the file name is shown in the label, not the full path.
                progress_bar.SetLabel($"Loading {Path.GetFileName(_filepath)}...");
                progress_bar.SetStyle(ProgressBarStyle.Marquee);
                progress_bar.SetLocation(this);
                progress_bar.ButtonsVisible(false);

                var t = new Thread(() => CustomProgressBar.ProgressBarThread(progress_bar))
                { IsBackground = true };
                t.Start();
                
                // LoadFileToGridViewControl catches and logs its own failures and does not
                // rethrow. The grid is therefore brought to the front below even after a failed
                // load, and the catch here mainly sees errors from setting up the progress window.
                await LoadFileToGridViewControl(_filepath);

                label1.SendToBack();
                dataGridView1.BringToFront();
             }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when loading {Path.GetFileName(path)}. Error: {error}");
            }
            finally
            {
                progress_bar?.Close();
            }
        }

        /// <summary>
        /// Builds the title from HasChanges and the file name only. For example, the path
        /// data\tags.csv with unsaved edits gives "OPC Expert CSV Editor - *tags.csv".
        /// </summary>
        void SetTitle()
        {
            SetTitle("OPC Expert CSV Editor - " + $"{(HasChanges ? "*" : string.Empty)}{Path.GetFileName(_filepath)}");
        }

        /// <summary>
        /// Form.Text must be set on the UI thread. When this is called from another thread, it
        /// re-enters itself through Invoke, which waits until the UI thread has applied the title.
        /// </summary>
        void SetTitle(string title)
        {
            if (InvokeRequired) 
            {
                Invoke(new MethodInvoker(() => SetTitle(title)));
            }
            else
            {
                this.Text = title;
            }
        }

        /// <summary>
        /// Awaits the grid's LoadFileAsync extension. On success it enables both save items, marks
        /// the document clean and sizes the window to the data. On failure it logs the error and
        /// returns to the untitled, dirty state, so the next Save asks for a file name.
        /// </summary>
        async Task LoadFileToGridViewControl(string path)
        {
            try
            {
                await dataGridView1.LoadFileAsync(path);
                saveAsToolStripMenuItem.Enabled = true;
                saveToolStripMenuItem.Enabled = true;
                // Must be set before SetTitle so the new title carries no "*".
                HasChanges = false;
                SetTitle();

                // Runs after the title update so the window is resized to the data just loaded.
                FitGridView();
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when loading {Path.GetFileName(path)}. Error: {error}");
                // Undoes the path that Open(string) recorded before loading, so a later Save
                // cannot overwrite the file that failed to load.
                _filepath = "Untitled.csv";
                HasChanges = true;
                SetTitle();
            }
        }

        /// <summary>
        /// Asks for a target file, optionally prefilled with filename. On Cancel, nothing changes:
        /// not the path, not HasChanges, not the title.
        /// </summary>
        void SaveAs( string filename = null)
        {
            try
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.Filter = $"CSV Files (*.csv)|*.csv";
                    if (!string.IsNullOrEmpty(filename))
                    {
                        dialog.FileName = filename;
                    }

                    // SaveFileDialog.FileName returns a full path, so after OK _filepath never
                    // equals the bare "Untitled.csv" placeholder.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        _filepath = dialog.FileName;
                        // Because the path is now a full path, Save takes its direct-write branch
                        // rather than reopening this dialog.
                        Save();
                        SetTitle();
                    }
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when saving {Path.GetFileName(_filepath)}. Error: {error}");
            }
        }

        /// <summary>
        /// A dirty document still named "Untitled.csv" is routed to SaveAs with that name
        /// prefilled. Any other document is written to _filepath, even when HasChanges is false, so
        /// Ctrl+S after a load rewrites the same file.
        /// </summary>
        void Save()
        {
            if (HasChanges && _filepath == "Untitled.csv")
            {
                SaveAs(_filepath);
            }
            else
            {
                Save(_filepath);
                // Save(string) catches and logs its own errors, and clears HasChanges only when
                // the write succeeds.
                SetTitle();
            }
        }

        void Save(string path)
        {
            try
            {
                // An empty path writes nothing and leaves HasChanges as it was.
                if (string.IsNullOrEmpty(path))
                    return;

                // The write goes through the grid's SaveCSV extension. HasChanges is cleared on
                // the next line only if that call returns without throwing.
                dataGridView1.SaveCSV(path);
                HasChanges = false;
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when saving {Path.GetFileName(path)}. Error: {error}");
            }
        }

        /// <summary>
        /// Measures every column at its content width, freezes it there, and turns off header
        /// sorting. It then sizes the form to the sum of the column widths and row heights.
        /// Example: row headers 60 and columns of 100 and 80 give Width 240. Because MinimumSize is
        /// 640x160, the form is held at 640 wide, and a short table's height is raised to 160.
        /// </summary>
        void FitGridView()
        {
            try
            {
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                // Despite its name, ncols holds pixels. It starts at the row-header width so the
                // row-number strip is counted.
                int ncols = dataGridView1.RowHeadersWidth; // Origin 0,0 is at RowHeadersWidth      
                for (int i = 0; i < dataGridView1.Columns.Count; i++)
                {
                    int colw = dataGridView1.Columns[i].Width;
                    // Reading the width first and writing it back after setting AutoSizeMode to
                    // None keeps the measured width. The column then stops following the grid-wide
                    // AllCells mode and can be dragged by the user.
                    dataGridView1.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    // NotSortable also allows the column selection modes, which DataGridView
                    // refuses while any column has automatic sorting. Ctrl+clicking a header or
                    // choosing Sort turns automatic sorting back on.
                    dataGridView1.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                    dataGridView1.Columns[i].Width = colw;
                    ncols += colw;
                }

                Width = ncols;

                // Starts from the column-header height; each row's height is then added.
                int nrows = dataGridView1.ColumnHeadersHeight;
                for (int i = 0; i < dataGridView1.Rows.Count; i++)
                {
                    nrows += dataGridView1.Rows[i].Height;
                }

                Height = nrows;

                // Leaves no cell highlighted after the resize.
                dataGridView1.ClearSelection();
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when resizing {GetType().Name}. Error: {error}");
            }
        }

        /// <summary>
        /// Appends one grid row per EItem through the AddRow extension. HasChanges is not touched.
        /// </summary>
        void AddItems(List<EItem> items)
        {
            try
            {
                foreach (var item in items) 
                {
                    // A per-item try means one failing item is logged under its identifier and the
                    // remaining items are still added.
                    try
                    {
                        dataGridView1.AddRow(item);
                    }
                    catch (Exception error)
                    {
                        LogTrace.WriteError($"An error occurred when adding item \"{item.GetItemIdentifier()}\". Error: {error}");
                    }
                }
            }
            catch (Exception error)
            {
                // Reached when the enumeration itself fails, for example when items is null.
                LogTrace.WriteError($"An error occurred when adding items. Error: {error}");
            }
            finally
            {
                // Runs even if adding failed, so the grid is always revealed and refitted.
                label1.SendToBack();
                dataGridView1.BringToFront();
                 FitGridView();
            }
        }

        /// <summary>
        /// comboBox1 sits at the same top-left point as the grid (0,24). Bringing it to the front
        /// overlays it on the first header cells; hiding sends it and the label behind the grid.
        /// </summary>
        void ShowHeaderComboBox(bool show)
        {
            if (show)
            {
                label1.SendToBack();
                dataGridView1.BringToFront();
                comboBox1.BringToFront();
            }
            else
            {
                dataGridView1.BringToFront();
                label1.SendToBack();
                comboBox1.SendToBack();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCurrentMethod()
        {
            // NoInlining keeps this method as frame 0, so frame 1 is the method that called it and
            // its name goes into the log messages. If the JIT inlined this method, frame 1 would
            // be the caller's caller.
            var st = new StackTrace();
            var sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }

        // Without selected columns, only columns whose cells are all selected are deleted
        void DeleteSelectedColumnsOLD()
        {
            // Every exception in this method is swallowed, so a failed removal leaves the grid
            // partly changed with no log entry.
            try
            {
                if (dataGridView1.SelectedColumns.Count == 0)
                {
                    // Delete all selected cells
                    var grid = dataGridView1;
                    // Matching columns are collected first and removed afterwards, so the Columns
                    // collection is not changed while it is being scanned by index. Example: with
                    // 3 rows, a column with all 3 cells selected is removed, while one with 2
                    // selected cells stays.
                    var selectedColumns = new List<DataGridViewColumn>();
                    for (int col = 0; col < grid.ColumnCount; col++)
                    {
                        bool allCellsSelected = true;
                        for (int row = 0; row < grid.RowCount; row++)
                        {
                            if (!grid.Rows[row].Cells[col].Selected)
                            {
                                allCellsSelected = false;
                                break;
                            }
                        }
                        // With zero rows, the inner loop never runs, allCellsSelected stays true,
                        // and every column is collected.
                        if (allCellsSelected)
                        {
                            selectedColumns.Add(grid.Columns[col]);
                        }
                    }
                    foreach (var column in selectedColumns)
                    {
                        dataGridView1.Columns.Remove(column);
                    }
                }
                else
                {
                    // Delete all selected columns
                    foreach (var column in dataGridView1.SelectedColumns)
                    {
                        dataGridView1.Columns.Remove((DataGridViewColumn)column);
                    }
                }
            }
            catch (Exception){}
        }

        /// <summary>
        /// Removes the selected rows, then renumbers the row headers so they stay consecutive.
        /// Errors are ignored.
        /// </summary>
        void DeleteSelectedRowsOLD()
        {
            try
            {
                foreach (var row in dataGridView1.SelectedRows)
                {
                    dataGridView1.Rows.Remove((DataGridViewRow)row);
                }

                dataGridView1.UpdateRowHeaderIndexes();
            }
            catch (Exception){}
        }

        #region Event Handlers

        public void CSVGridViewDialog_Load(object sender, EventArgs e)
        {
            try
            {
                // At this point HasChanges is still its initial true, so a fresh dialog shows
                // "*Untitled.csv".
                SetTitle();
                CenterToParent();
                contextMenuStrip1.Opening += ContextMenuStrip1_Opening;

                // Any edit after this point marks the document dirty. LoadFileToGridViewControl
                // clears HasChanges after a load, so changes raised while a file is being loaded
                // do not leave it dirty.
                dataGridView1.CellValueChanged += DataGridView_CellValueChanged;

                // Rows created from the template afterwards can be edited.
                dataGridView1.RowTemplate.ReadOnly = false;

                // With this handler attached, every automatic column sort goes through the custom
                // comparison below.
                dataGridView1.SortCompare += DataGridView1_SortCompare;
                dataGridView1.Sorted += DataGridView1_Sorted;
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when loading {GetType().Name}. Error: {error}");
            }
        }

        /// <summary>
        /// Sorting moves rows, so the header numbers are rewritten to match the new order.
        /// </summary>
        private void DataGridView1_Sorted(object sender, EventArgs e)
        {
            var dg = sender as DataGridView;
            if (dg != null)
            {
                dg.UpdateRowHeaderIndexes();
            }
        }

        /// <summary>
        /// Row 0 is treated as the CSV header row and kept at the top. Other rows are compared by
        /// value type. Handled is set even when sender is not a grid; in that case SortResult stays
        /// 0.
        /// </summary>
        private void DataGridView1_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            var dg = sender as DataGridView;
            if (dg != null)
            {
                // When row 0 is the first operand it gets -1 if the grid's SortOrder is Ascending
                // and 1 otherwise. The next branch mirrors this when row 0 is the second operand.
                if (e.RowIndex1 == 0)
                {
                    // Keep headers at the top
                    e.SortResult = dg.SortOrder == SortOrder.Ascending ? -1 : 1;
                }
                else if (e.RowIndex2 == 0)
                {
                    // Keep headers at the top
                    e.SortResult = dg.SortOrder == SortOrder.Ascending ? 1 : -1;
                }
                else 
                {
                    // Custom sorting logic here
                    var cellValue1 = e.CellValue1 as string;
                    var cellValue2 = e.CellValue2 as string;

                    if (cellValue1 != null && cellValue2 != null)
                    {
                        // String.CompareTo is culture-sensitive and not numeric, so "10" sorts
                        // before "9".
                        e.SortResult = cellValue1.CompareTo(cellValue2);
                    }
                    else if (e.CellValue1 is int i1 && e.CellValue2 is int i2)
                    {
                        // Taken only when both cells hold boxed ints. An int compared with a
                        // string falls through to the string comparison below.
                        e.SortResult = i1.CompareTo(i2);
                    }
                    else if (e.CellValue1 is DateTime d1 && e.CellValue2 is DateTime d2)
                    {
                        e.SortResult = d1.CompareTo(d2);
                    }
                    else
                    {
                        // Default comparison
                        e.SortResult = string.Compare(e.CellValue1?.ToString(), e.CellValue2?.ToString());
                    }
                }
            }
            // Indicate that the custom sorting logic has been handled
            e.Handled = true;
        }

        /// <summary>
        /// The body is empty. Context menu items are shown or hidden in dataGridView1_CellMouseDown
        /// instead.
        /// </summary>
        private void ContextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            try
            {
            }
            catch(Exception error) 
            {
                LogTrace.WriteError($"An error occurred when loading Right-click menu. Error: {error}");
            }
        }

        private void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Any cell edit marks the document dirty, and the title gains "*" immediately.
                HasChanges = true;
                SetTitle();
            }
            catch (Exception) { }
        }

        private void Grid_Resize(object sender, EventArgs e)
        {
            try
            {
             }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when resizing {GetType().Name}. Error: {error}");
            }
        }

        /// <summary>
        /// Shared by File &gt; Open (Ctrl+O) and a click on the placeholder label, which passes
        /// null arguments. Open already logs its own errors, so this catch adds nothing to the log.
        /// </summary>
        private async void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    // The dialog starts in the process's current directory.
                    dialog.InitialDirectory = Environment.CurrentDirectory;
                    dialog.Filter = "Csv Files|*.csv;";
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        await Open(dialog.FileName);
                    }
                }
            }
            catch (Exception){}
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Ctrl+S. Whether a dialog appears is decided inside Save.
            Save();
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // No name is passed, so the dialog opens without a preset file name.
            SaveAs();
        }

        private void CsvEditorDialog_Resize(object sender, EventArgs e)
        {
        }

        private void hideRowHeadersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Toggles the row-number strip and relabels the menu item to the action that the next
            // click will perform.
            dataGridView1.RowHeadersVisible = !dataGridView1.RowHeadersVisible;
            hideRowHeadersToolStripMenuItem.Text = dataGridView1.RowHeadersVisible ? "&Hide Row Headers" : "&Show Row Headers";

            // Refits so the form width follows the changed row-header strip.
            FitGridView();
        }

        private void label1_Click(object sender, EventArgs e)
        {
            // Reuses the File > Open path, including its file dialog and its error handling.
            openToolStripMenuItem_Click(null, null);
        }

        private void CsvEditorDialog_DragEnter(object sender, DragEventArgs e)
        {
            // Check the format of the data being dragged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
                if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent("Setup Information.GetCSVData"))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Repeats the DragEnter checks on every mouse move so the copy cursor stays while dragging
        /// over the form.
        /// </summary>
        private void CsvEditorDialog_DragOver(object sender, DragEventArgs e)
        {
            // Check the format of the data being dragged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
                if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent("Setup Information.GetCSVData"))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Checks formats in a different order from DragEnter: object payloads first, then file
        /// drops, then the custom format, with plain text last. A drop carrying several formats is
        /// therefore handled as the first match in this order.
        /// </summary>
        private async void CsvEditorDialog_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
                {
                    // Object formats are looked up by the type's full name, the key under which an
                    // object placed with SetData(object) is stored.
                    var r = e.Data.GetData(typeof(List<EItem>).ToString());
                    if (r is List<EItem> items)
                    {
                        AddItems(items);
                    }
                }
                else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
                {
                    var r = e.Data.GetData(typeof(EItem));
                    if (r is EItem item)
                    {
                        AddItems(new List<EItem> { item });
                    }
                }
                else if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
                {
                    var r = e.Data.GetData(typeof(TreeNode));
                    if (r is TreeNode node)
                    {
                        // Only a node whose Tag is an EItem adds a row; other nodes are ignored
                        // without a message.
                        r = node.Tag;
                        if (r is EItem item)
                        {
                            AddItems(new List<EItem> { item });
                        }
                    }
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // FileDrop data normally arrives as a string array. Only the first entry is
                    // opened, so dropping three files loads just files[0].
                    var file = e.Data.GetData(DataFormats.FileDrop);
                    if (file is string path)
                    {
                        await Open(path);
                    }
                    else if (file is string[] files)
                    {
                        await Open(files[0]);
                    }
                }
                else if (e.Data.GetDataPresent("Setup Information.GetCSVData"))
                {
                    var r = e.Data.GetData("Setup Information.GetCSVData");
                    if (r is UAItem method)
                    {
                        // The UAItem is passed to UAServerCsvMethodManager to obtain CSV text.
                        // GetCsvTableFromString turns that text into rows, which the table
                        // overload displays without changing _filepath or HasChanges.
                        var s = UAServerCsvMethodManager.GetCsvDataMethodCall(method);
                        var table = GetCsvTableFromString(s, null);
                        Open(table, method);
                    }
                }
                else if (e.Data.GetDataPresent(DataFormats.Text))
                {
                    // Dropped text is treated as a path and opened only if that file exists. Other
                    // text is ignored.
                    string path = e.Data.GetData(DataFormats.Text).ToString();
                    if (File.Exists(path))
                    {
                        await Open(path);
                    }
                    else if (!string.IsNullOrEmpty(path))
                    {
                    }
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred during Drag & Drop call in {GetType().Name}. Error: {error}");
            }
        }

        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // Only right-clicks prepare the context menu. Left clicks keep the grid's normal
                // selection behavior.
                if (e.Button == MouseButtons.Right)
                {
                    // A column header has RowIndex -1, so right-clicking it hides row Insert and
                    // Delete and disables row Copy. A row header has ColumnIndex -1 and hides the
                    // column Copy, Insert and Delete. Shift and Sort always stay visible.
                    copyToolStripMenuItem1.Enabled = e.RowIndex >= 0;
                    insertToolStripMenuItem1.Visible = e.RowIndex >= 0;
                    deleteToolStripMenuItem1.Visible = e.RowIndex >= 0;
                    copyToolStripMenuItem.Visible = e.ColumnIndex >= 0;
                    insertToolStripMenuItem.Visible = e.ColumnIndex >= 0;
                    deleteToolStripMenuItem.Visible = e.ColumnIndex >= 0;

                    // Only change selection if Ctrl key it's not pressed
                    if (ModifierKeys.HasFlag(Keys.Control))
                    {
                    }
                    else
                    { 
                        // Without Ctrl, the right-clicked cell becomes the only selection, so the
                        // menu acts on it. With Ctrl held, the existing selection is kept.
                        dataGridView1.ClearSelection(); 

                        dataGridView1[e.ColumnIndex, e.RowIndex].Selected = true;
                    }
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred during {GetCurrentMethod()}. Error: {error}");
            }
        }
        
        private void insertColumnStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The grid's InsertColumn extension decides where the new column goes.
                dataGridView1.InsertColumn();
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when inserting {typeof(DataGridViewColumn).Name} to {typeof(DataGridView).Name}. Error: {error}");
            }
        }

        private void insertRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The grid's InsertRow extension decides where the new row goes.
                dataGridView1.InsertRow();
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when inserting {typeof(DataGridViewRow).Name} to {typeof(DataGridView).Name}. Error: {error}");
            }
        }

        private void deleteColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is deleted unless the current cell is selected. A null CurrentCell
                // throws, and the catch logs it.
                if (!dataGridView1.CurrentCell.Selected)
                    return;

                var columnIndex = dataGridView1.CurrentCell.ColumnIndex;

                // Clearing the selection and then selecting only the current cell's column narrows
                // the delete to that single column, even if several columns were selected before.
                dataGridView1.ClearSelection();

                dataGridView1.SelectColumn(columnIndex);

                dataGridView1.DeleteSelectedColumns();
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when deleting selected {typeof(DataGridViewColumn).Name} from {typeof(DataGridView).Name}. Error: {error}");
            }
        }

        private void deleteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (!dataGridView1.CurrentCell.Selected)
                    return;

                // The selection is cleared after the delete, and the headers are then renumbered
                // so the row numbers stay consecutive.
                dataGridView1.DeleteSelectedRows();
                dataGridView1.ClearSelection();

                dataGridView1.UpdateRowHeaderIndexes();
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when deleting selected {typeof(DataGridViewRow).Name} from {typeof(DataGridView).Name}. Error: {error}");
            }
        }

        private void dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Only cells inside the data area get autocomplete; header cells have a negative
            // index.
            if (dataGridView1.CurrentCell.RowIndex >= 0
                && dataGridView1.CurrentCell.ColumnIndex >= 0)
            {
                var v = e.Control as TextBox;
                if(v != null)
                {
                    v.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    // Suggestions come from the current column's values through
                    // GetSuggestedCellValues. The source is set each time the editor is shown,
                    // because DataGridView can reuse one editing TextBox for different cells.
                    v.AutoCompleteCustomSource = dataGridView1.GetSuggestedCellValues(dataGridView1.CurrentCell.ColumnIndex);
                    v.AutoCompleteSource = AutoCompleteSource.CustomSource;
                }
            }
        }

        private void dataGridView1_ColumnHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (e.ColumnIndex >= 0)
                {
                }
            }
            catch (Exception){}
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void showValidationErrorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only the flag and the menu text change here. The item starts disabled, so it cannot
            // be clicked until something enables it.
            show_validations = !show_validations;
            if (show_validations)
            {
                showValidationErrorsToolStripMenuItem.Text = "&Show Validation Errors";
            }
            else
            {
                showValidationErrorsToolStripMenuItem.Text = "&Hide Validation Errors";
            }
        }

        #endregion

        /// <summary>
        /// Starts false and is flipped by the View menu item.
        /// </summary>
        private bool show_validations = false;

        private void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // The flag is set without SetTitle, so the "*" appears only at the next title
                // update.
                HasChanges = true;

                var grid = sender as DataGridView;
                if (grid != null)
                {
                    // Ctrl+click switches the grid to row-header selection and turns on automatic
                    // sorting. SelectionMode must change first, because DataGridView rejects
                    // Automatic sort mode while a column selection mode is active.
                    if (ModifierKeys.HasFlag(Keys.Control))
                    {
                        if (grid.SelectionMode != DataGridViewSelectionMode.RowHeaderSelect)
                        {
                        }

                        grid.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

                        // Sorting is enabled for "RowHeaderSelect"
                        foreach (DataGridViewColumn column in grid.Columns)
                        {
                            column.SortMode = DataGridViewColumnSortMode.Automatic;
                        }
                        grid.ClearSelection();
                    }
                    else
                    {
                        // A plain click switches to column selection the first time and selects
                        // the clicked column if none is selected yet. Later plain clicks leave
                        // selection to the grid.
                        if (grid.SelectionMode != DataGridViewSelectionMode.ColumnHeaderSelect)
                        {
                            // Set the column selection mode first 
                            grid.SetFullColumnSelectMode(true);

                            // Check if there are no already selected columns
                            if (grid.SelectedColumns.Count == 0)
                            {
                                // Select the clicked column 
                                grid.SelectColumn(e.ColumnIndex);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        private void dataGridView1_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                var grid = sender as DataGridView;
                if (grid != null)
                {
                    // Ctrl+click on a row header switches to full-row selection and selects the
                    // clicked row if no row is selected yet. A plain click uses row-header mode
                    // and adds the clicked row to the selection.
                    if (ModifierKeys.HasFlag(Keys.Control))
                    {
                        if (grid.SelectionMode != DataGridViewSelectionMode.FullRowSelect)
                        {
                            // Set the row selection mode first 
                            grid.SetFullRowSelectMode(true);

                            // Check if there are no already selected rows
                            if (grid.SelectedRows.Count == 0)
                            {
                                // Then select the row
                                grid.SelectRow(e.RowIndex);
                            }
                        }
                    }
                    else
                    {
                        grid.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                        grid.Rows[e.RowIndex].Selected = true; // Select the clicked cell's row
                    }
                }
            }
            catch (Exception) { }
        }

        private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var grid = sender as DataGridView;
                switch(e.KeyCode)
                {
                    case Keys.Delete:
                        // In either column selection mode, Delete removes the selected columns.
                        // Otherwise it goes through the row-delete handler, which deletes only
                        // when the current cell is selected.
                        if (grid.SelectionMode == DataGridViewSelectionMode.FullColumnSelect
                            || grid.SelectionMode == DataGridViewSelectionMode.ColumnHeaderSelect)
                        {
                            grid.DeleteSelectedColumns();
                        }
                        else
                        {
                            deleteRowToolStripMenuItem_Click(null, null);
                        }
                        break;
                    case Keys.Insert:
                        // Insert follows the same rule: a column in column modes, a row otherwise.
                        if (grid.SelectionMode == DataGridViewSelectionMode.FullColumnSelect 
                            || grid.SelectionMode == DataGridViewSelectionMode.ColumnHeaderSelect)
                        {
                            grid.InsertColumn();
                        }
                        else
                        { 
                            grid.InsertRow();
                        }
                        break;
                }
             }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred during {GetCurrentMethod()}. Error: {error}");
            }
        }

        // Method to maintain behaviour between different Selection Modes when Ctrl key is released
        private void dataGridView1_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                var grid = sender as DataGridView;
                switch (e.KeyCode)
                {
                    case Keys.ControlKey:
                        // Releasing Ctrl moves a full-column or full-row mode back to the matching
                        // header-select mode, so header clicks select again and plain cell clicks
                        // select single cells.
                        if (grid.SelectionMode == DataGridViewSelectionMode.FullColumnSelect)
                        {
                            grid.SetColumnHeaderSelectMode(true);
                        }
                        else if (grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect)
                        {
                            grid.SetRowHeaderSelectMode(true);
                        }
                        break;
                    case Keys.C:
                        // These shortcuts run on key release, and only when Ctrl is the sole
                        // modifier, so Ctrl+Shift+C is ignored. Copy prefers selected columns,
                        // then rows, then the current cell.
                        if (Control.ModifierKeys == Keys.Control)
                        {
                            if ( dataGridView1.SelectedColumns.Count > 0)
                                copyColumnToolStripMenuItem_Click(null, null);
                            else if (dataGridView1.SelectedRows.Count > 0)
                                copyRowToolStripMenuItem_Click(null, null);
                            else
                                copyCellToolStripMenuItem_Click(null, null);
                        }
                        break;
                    case Keys.X:
                        if (Control.ModifierKeys == Keys.Control)
                        {
                            // Ctrl+X copies the current cell's row, then deletes the selected rows
                            // through the row-delete handler.
                            copyRowToolStripMenuItem_Click(null, null);
                            deleteRowToolStripMenuItem_Click(null, null);
                        }
                        break;
                    case Keys.V:
                        if (Control.ModifierKeys == Keys.Control)
                        {
                            // Paste checks rows before columns, which is the reverse of the copy
                            // order.
                            if (dataGridView1.SelectedRows.Count > 0)
                                pasteRowToolStripMenuItem_Click(null, null);
                            else if (dataGridView1.SelectedColumns.Count > 0) 
                                pasteColumnToolStripMenuItem_Click(null, null);
                            else
                                pasteCellToolStripMenuItem_Click(null, null);
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred during {GetCurrentMethod()}. Error: {error}");
            }
        }

        /// <summary>
        /// Selects the current cell's row and copies it as comma-joined text. Null cells are
        /// skipped entirely, so A, null, C gives "A,C" and the later values shift left.
        /// </summary>
        private void copyRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                int selectedrow = dataGridView1.CurrentCell.RowIndex;

                // Unselect any other cell before copying this one
                dataGridView1.ClearSelection();

                // Set the row selection mode first 
                dataGridView1.SetRowHeaderSelectMode(true);

                // Then select the row
                dataGridView1.SelectRow(selectedrow);

                for (int i = 0; i < dataGridView1.CurrentRow.Cells.Count; i++)
                {
                    if (dataGridView1.CurrentRow.Cells[i].Value != null)
                        sb.Append(dataGridView1.CurrentRow.Cells[i].Value.ToString() + ",");
                }
                // TrimEnd removes the trailing separator. An all-empty row produces "", which
                // Clipboard.SetText rejects; the exception is swallowed and the clipboard is left
                // unchanged.
                Clipboard.SetText(sb.ToString().TrimEnd(','));
            }
            catch (Exception){}
        }

        /// <summary>
        /// Selects the current cell's column and copies each non-null value followed by CRLF.
        /// Values x and y give "x\r\ny\r\n".
        /// </summary>
        private void copyColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                int selectedcol = dataGridView1.CurrentCell.ColumnIndex;

                // Unselect any other cell before copying this one
                dataGridView1.ClearSelection();

                // Set the column selection mode first 
                dataGridView1.SetColumnHeaderSelectMode(true);

                // Then select the column
                dataGridView1.SelectColumn(selectedcol);

                for (int i = 0; i < dataGridView1.Rows.Count; i++)
                {
                    if (dataGridView1.Rows[i].Cells[selectedcol].Value != null)
                        sb.Append(dataGridView1.Rows[i].Cells[selectedcol].Value.ToString() + "\r\n");
                }
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception){}
        }

        private void copyCellToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                int selectedrow = dataGridView1.CurrentCell.RowIndex;
                // Appending a null value adds nothing, so an empty cell leads to SetText(""),
                // which throws and is silently ignored.
                sb.Append(dataGridView1.CurrentCell.Value);
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception){}
        }

        private void pasteColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Pasted lines are written from row 0 down, whichever row is current. Pasting
                // "x\r\ny\r\n" splits into x, y and "". With 4 rows, rows 0-2 receive x, y and "",
                // and the missing fourth element throws IndexOutOfRange, which stops the loop and
                // keeps the earlier writes.
                string[] s = Clipboard.GetText().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                int selectedcol = dataGridView1.CurrentCell.ColumnIndex;
                for (int i = 0; i < dataGridView1.RowCount; i++)
                {
                    dataGridView1.Rows[i].Cells[selectedcol].Value = s[i].ToString();
                }
            }
            catch (Exception){}
        }

        private void pasteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Fields are written rightwards from the current cell's column in the current row.
                // Pasting "A,B,C" at column 2 of 4 fills columns 2 and 3; C throws when written
                // past the last column and is dropped.
                string[] s = Clipboard.GetText().Split(',');
                int selectedrow = dataGridView1.CurrentCell.ColumnIndex;
                int i = 0;
                while (i < dataGridView1.CurrentRow.Cells.Count)
                {
                    i++;
                }
                foreach (string s1 in s)
                {
                    dataGridView1.CurrentRow.Cells[selectedrow].Value = s1;
                    selectedrow++;
                }
            }
            catch (Exception){}
        }

        private void pasteCellToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The whole clipboard text, including any commas or line breaks, goes into the one
                // current cell.
                dataGridView1.CurrentCell.Value = Clipboard.GetText();
            }
            catch (Exception){}
        }

        /// <summary>
        /// The Column submenu items forward to the column copy, delete and insert handlers.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            copyColumnToolStripMenuItem_Click(sender, e);
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            deleteColumnToolStripMenuItem_Click(sender, e);
        }

        private void insertToolStripMenuItem_Click(object sender, EventArgs e)
        {
            insertColumnStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// The Row submenu items forward to the row copy, delete and insert handlers.
        /// </summary>
        private void copyToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            copyRowToolStripMenuItem_Click(sender, e);
        }

        private void deleteToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            deleteRowToolStripMenuItem_Click(sender, e);
        }

        private void insertToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            insertRowToolStripMenuItem_Click(sender, e);
        }

        private void shiftLeftToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // true shifts the selected column left and false shifts it right, through the grid's
            // ShiftSelectedColumn extension.
            dataGridView1.ShiftSelectedColumn(true);
        }

        private void shiftRightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            dataGridView1.ShiftSelectedColumn(false);
        }

        private void sortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // When invoked from the menu, sender is the menu item, so the cast yields null and
            // dataGridView1 is used.
            var grid = sender as DataGridView ?? dataGridView1;
            if (grid != null)
            {
                // This triggers row selection
                if (grid.SelectionMode != DataGridViewSelectionMode.RowHeaderSelect)
                {
                }

                // This does not sort anything itself. It switches to row-header selection first
                // and then enables automatic sorting, so the next header click sorts; the reverse
                // order would be rejected by the grid.
                grid.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

                // Sorting is enable for "RowHeaderSelect" only
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    column.SortMode = DataGridViewColumnSortMode.Automatic;
                }
                grid.ClearSelection();
            }
        }
    }
}
