/*
 * Runs the main window that edits an ordered list of CSV rules, previews their combined output in
 * a grid, and saves the list as a config file or an XML reference file. Rules live in _rules and
 * are mirrored in listBoxRules. Selecting a rule re-applies every rule up to it through
 * CsvRuleManager and redraws dataListView. Saved and SavedPath track the open document; while it
 * is unsaved, Open, New and closing first ask through a dialog. Saving a .config also writes a
 * Reference.xml next to the executable, records it as the active configuration and restarts the
 * "OPC Expert File Server" Windows service, and most steps log exceptions through ClassLibraryLog
 * instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using CSVfileServer.Properties;
using CsvClassLibrary;
using CsvClassLibrary.Rules;
using System.Xml.Linq;
using GenerateXMLForm;
using CSVfileServer.Modals;

namespace CSVfileServer
{
    public partial class CsvFileServerForm : Form
    {
        #region Fields/Attributes

        private Type _drag_type;
        private List<string> _attributes = new List<string> { "ItemID", "Name", "Value", "Path", "DataType", "Quality", "Writeable", "Description","Timestamp" };
        private string[] _dataTypes = new[]
        {
            "System.Boolean",
            "System.Byte",
            "System.Char",
            "System.DateTime",
            "System.Decimal",
            "System.Double",
            "System.Int16",
            "System.Int32",
            "System.Int64",
            "System.Object",
            "System.SByte",
            "System.Single",
            "System.String",
            "System.UInt16",
            "System.UInt32",
            "System.UInt64"
        };

        /// <summary>
        /// Ordered rule list that is applied and saved. Its order must match listBoxRules, because
        /// several handlers index _rules with listBoxRules.SelectedIndex. PopulateFromConfigFile
        /// and the move methods replace this reference rather than editing it in place.
        /// </summary>
        private List<Rule> _rules = new List<Rule>();
        /// <summary>
        /// Created with the form, but the members shown here never read it.
        /// </summary>
        private CsvFileReader _fileReader = new CsvFileReader();

        private readonly string _logFile = "CsvFileServer.log";
        /// <summary>
        /// False means the document has unsaved changes; ToggleUnsaved inverts its argument into
        /// this flag. Open, New and closing show the save prompt only while it is false.
        /// </summary>
        private bool Saved = false;
        /// <summary>
        /// Path of the current document, or empty for an untitled one. Its extension picks what
        /// Save writes: .config writes a config file and .xml writes a reference file.
        /// </summary>
        private string SavedPath = "";
        /// <summary>
        /// Cleared by CheckArgument when a file came in on the command line, so that Form1_Load
        /// skips loading SampleDataFile.config.
        /// </summary>
        private bool _LOAD_SAMPLE = true;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Exceptions from InitializeComponent are logged, not rethrown, so the caller still gets a
        /// form object even if building the controls failed.
        /// </summary>
        public CsvFileServerForm()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                WriteLog("InitializeComponent: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the controls and then loads a .csv or .config named as the first argument, before
        /// Load runs. A failure in either step is only logged.
        /// </summary>
        public CsvFileServerForm(string[] args)
        {

            try
            {
                InitializeComponent();
                CheckArgument(args);

            }
            catch (Exception ex)
            {
                WriteLog("InitializeComponent: " + ex.Message);
            }


        }

        #endregion

        #region Implementation

        #region User Defined

        /// <summary>
        /// Writes a message to the class library log
        /// </summary>
        /// <param name="message"></param>
        private void WriteLog(string message)
        {
            // Every entry gets the prefix "Rules to CSV: " so that this form's messages can be
            // told apart in the shared library log.
            ClassLibraryLog.WriteLog("Rules to CSV: " + message);
        }

        /// <summary>
        /// Checks first parametar of command line for .csv or .config parameters
        /// </summary>
        /// <param name="args">command line args</param>
        private void CheckArgument(string[] args)
        {

            try
            {
                // With no arguments, FirstOrDefault gives null and Path.GetExtension(null) returns
                // null, so neither branch runs and the sample config is still loaded on Load. A
                // null args array makes FirstOrDefault throw, and the catch below logs it.
                if (Path.GetExtension(args.FirstOrDefault()) == ".csv")
                {
                    PopulateFromCsvFile(args.FirstOrDefault());
                    _LOAD_SAMPLE = false;
                }
                else if (Path.GetExtension(args.FirstOrDefault()) == ".config")
                {

                    PopulateFromConfigFile(args.FirstOrDefault());
                    _LOAD_SAMPLE = false;
                }

            }
            catch (Exception ex)
            {
                WriteLog("CheckArgument: " + ex.Message);
            }

        }


        /// <summary>
        /// Adds a new Rule to _rules and the listBox and selects it
        /// </summary>
        /// <param name="rule">new Rule</param>
        private void AddNewRule(Rule rule)
        {
            // Null is ignored, so callers can pass a dialog result straight in when the user
            // cancelled.
            if (rule == null)
            {
                return;
            }
            try
            {
                // The rule is added to _rules and to the list box together, keeping their indexes
                // aligned.
                _rules.Add(rule);
                listBoxRules.Items.Add(rule);
                // Selecting the new item raises listBoxRules_SelectedIndexChanged, which previews
                // every rule up to and including this one.
                listBoxRules.SelectedItem = rule;
                listBoxRules.Focus();
                ToggleSetConfigOptions(true);
                ToggleUnsaved(true);
                UpdateStatus("Added " + rule.Name);

            }
            catch (Exception ex)
            {
                WriteLog("AddNewRule:" + ex.Message);
            }
        }

        /// <summary>
        /// Removes rule from listBox and _rules
        /// </summary>
        /// <param name="rule"></param>
        private void RemoveRule(Rule rule)
        {
            try
            {
                // The index is taken before removal so that the item that slides into the freed
                // slot can be selected.
                int i = listBoxRules.Items.IndexOf(rule);
                _rules.Remove(rule);
                listBoxRules.Items.Remove(rule);
                // Clamp into the shrunken list. For example, removing index 2 of 3 leaves 2 items,
                // so i becomes 1. Removing the only rule leaves 0 items, so i becomes -1 and the
                // selection is cleared.
                i = i < 0 ? 0 : i;
                i = i >= listBoxRules.Items.Count - 1 ? listBoxRules.Items.Count - 1 : i;
                listBoxRules.Focus();
                // Setting the index raises SelectedIndexChanged, which redraws the preview for the
                // rules that remain.
                listBoxRules.SelectedIndex = i;
                ToggleUnsaved(true);
                UpdateStatus("Removed " + rule.Name);

            }
            catch (Exception ex)
            {
                WriteLog("RemoveRule:" + ex.Message);
            }
        }

        /// <summary>
        /// Removes all rules of the given type from _rules
        /// </summary>
        /// <param name="type"></param>
        private void RemoveRuleByType(string type)
        {
            try
            {
                // FindAll returns a separate list, so removing from _rules inside this loop does
                // not disturb the enumeration. The list box is not touched here.
                foreach (Rule rule in _rules.FindAll(item => item.Type == type))
                {
                    _rules.Remove(rule);
                }

            }
            catch (Exception ex)
            {
                WriteLog("RemoveRuleByType:" + ex.Message);
            }
        }

        /// <summary>
        /// Opens csv or config file and pass the path further
        /// </summary>
        private void OpenFileDialog()
        {

            try
            {
                // With unsaved changes, only the save prompt is shown and the method returns. The
                // user has to choose Open again to pick a file.
                if (!Saved)
                {
                    SaveChangesDialog();
                    return;
                }
                OpenFileDialog ofd = new OpenFileDialog
                {
                    Filter = "Csv (*.csv)|*.csv|Config (*.config)|*.config"
                };
                using (ofd)
                {

                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        // A .config replaces the whole rule list; a .csv is added as one more
                        // OpenSourceRule after the existing rules.
                        if (Path.GetExtension(ofd.FileName) == ".config")
                        {
                            PopulateFromConfigFile(ofd.FileName);
                        }
                        else if (Path.GetExtension(ofd.FileName) == ".csv")
                        {
                            AddNewRule(new OpenSourceRule(ofd.FileName));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                WriteLog("OpenCsvDialog:" + ex.Message);
            }
        }

        private void EnableConfiguration()
        {
            // Turns on the Tools > Add Reference file item, which the designer and Form1_Load
            // leave disabled until a config has been loaded.
            addReferenceFileToolStripMenuItem.Enabled = true;
        }

        /// <summary>
        /// Opens config file and pass the path further
        /// </summary>
        private void OpenConfigDialog()
        {

            try
            {
                // Same save-first guard as OpenFileDialog: the file dialog opens only when there
                // are no unsaved changes.
                if (!Saved)
                {
                    SaveChangesDialog();
                    return;
                }
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Filter = "Config (*.config) |*.config";
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        PopulateFromConfigFile(ofd.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("OpenConfigDialog:" + ex.Message);
            }
        }

        /// <summary>
        /// Opens CreateRuleDialog and pass rule for creation or editing
        /// Later listView is populated with new data
        /// </summary>
        private void CreateRuleDialog()
        {
            try
            {
                // The first dialog only picks what kind of rule to make. RuleDialogManager then
                // shows the editor for that kind and returns the rule, or a value that AddNewRule
                // ignores if it is null.
                using (CreateRuleDialog form = new CreateRuleDialog())
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        Rule tempRule = RuleDialogManager.ShowRuleDialog(form.RuleDialogResult);
                        AddNewRule(tempRule);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("CreateRuleDialog: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets new file saved state
        /// </summary>
        /// <param name="state">State of Save</param>
        private void ToggleUnsaved(bool state)
        {
            // The argument means "now unsaved", so ToggleUnsaved(true) sets Saved to false, and
            // the title is refreshed to show or drop the asterisk.
            Saved = !state;
            UpdateTitle();

        }
        /// <summary>
        /// Enables or disables buttons and menu accordingly
        /// </summary>
        /// <param name="state">State of option to generate config file</param>
        private void ToggleSetConfigOptions(bool state)
        {

        }

        /// <summary>
        /// Sets the title of the window depends if file saved state is false
        /// </summary>
        private void UpdateTitle()
        {
            try
            {
                // For example, SavedPath "a.config" with Saved false gives the title "OPC Expert
                // File Server - *a.config"; an empty path shows "Untitled".
                string filename = string.IsNullOrEmpty(SavedPath) ? "Untitled" : Path.GetFileName(SavedPath);
                string text = Saved ? string.Format("OPC Expert File Server - {0}", filename) : string.Format("OPC Expert File Server - *{0}", filename);
                Text = text;
            }
            catch (Exception ex)
            {
                WriteLog("UpdateTitle: " + ex.Message);
            }
        }

        /// <summary>
        /// Create columns of listView
        /// </summary>
        /// <param name="count">Number of ListView columns to create</param>
        /// <param name="header">ListView columns name</param>
        private void CreateColumns(int count, List<string> header)
        {
            try
            {
                // Column 0 is an unnamed 40-pixel column that holds the row number from CreateRow.
                // The data columns follow it at 100 pixels each.
                dataListView.Columns.Add("");
                for (int i = 0; i < count; i++)
                {
                    // Header text is used where it exists and is non-empty; otherwise the column
                    // gets its 1-based position. For example, count 3 with header ["A","","C","D"]
                    // gives columns "A", "2", "C", and the fourth header entry is ignored because
                    // only count columns are made.
                    string name = (i + 1).ToString();
                    if (i < header.Count)
                    {
                        name = string.IsNullOrEmpty(header[i]) ? name : header[i];
                    }
                    dataListView.Columns.Add(name);
                }
                for (int i = 0; i < dataListView.Columns.Count; i++)
                {
                    if (i == 0)
                    {
                        dataListView.Columns[i].Width = 40;
                    }
                    else
                    {
                        dataListView.Columns[i].Width = 100;
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog("CreateColumns: " + ex.Message);
            }
        }

        /// <summary>
        /// Populates listView from csv file path
        /// </summary>
        /// <param name="path"></param>
        private void PopulateFromCsvFile(string path)
        {
            try
            {
                // ToggleUnsaved follows because the command-line path leaves the document untitled
                // and unsaved, even though AddNewRule has already marked it unsaved.
                AddNewRule(new OpenSourceRule(path));
                ToggleUnsaved(true);
            }
            catch (Exception ex)
            {
                WriteLog("PopulateFromCsvFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Populates listWiew from rules collection
        /// </summary>
        /// <param name="rules"></param>
        private void PopulateListView(List<Rule> rules)
        {
            try
            {
                // Clearing before the early returns means an empty or failed rule set leaves the
                // grid blank rather than showing stale rows.
                dataListView.Clear();
                if (rules == null || rules.Count == 0)
                {
                    return;
                }
                // The first row of the result is treated as the header and the rest as data.
                // GetMaxColumns sizes the grid so that ragged rows still fit.
                List<List<string>> collection = CsvRuleManager.ApplyRuleCollection(rules, false);
                if (collection == null || collection.Count == 0)
                {
                    return;
                }
                dataListView.BeginUpdate();
                dataListView.Clear();
                CreateColumns(CsvRuleManager.GetMaxColumns(collection), collection.First());
                // The row number is found with IndexOf on the full collection, so it counts the
                // header as row 0 and data starts at 1. An identical repeated row gets the number
                // of its first occurrence.
                foreach (List<string> item in collection.Skip(1))
                {
                    dataListView.Items.Add(CreateRow(collection.IndexOf(item), item));
                }
                dataListView.EndUpdate();

            }
            catch (Exception ex)
            {
                WriteLog("PopulateListView: " + ex.Message);
            }
        }
        /// <summary>
        /// Creates rows for listView
        /// </summary>
        /// <param name="index">index of row</param>
        /// <param name="array">array of strings separated by column numbers</param>
        /// <returns></returns>
        private ListViewItem CreateRow(int index, IEnumerable<string> array)
        {
            // The first cell is the row number, which fills the leading unnamed column, and each
            // value becomes a sub-item in the data columns that follow.
            ListViewItem listViewIem = new ListViewItem(index.ToString());
            foreach (string item in array)
            {
                listViewIem.SubItems.Add(item);
            }
            return listViewIem;
        }
        /// <summary>
        /// Check for validity csv and config files on drag drop event
        /// </summary>
        /// <param name="e"></param>
        private void HandleListViewDragDrop(DragEventArgs e)
        {
            try
            {
                // Only a single dropped file is handled; several files at once, or an empty file,
                // are ignored without a message.
                List<string> list = ((string[])e.Data.GetData(DataFormats.FileDrop)).ToList();
                if (list.Count > 1)
                {
                    return;
                }
                string path = list.First();
                if (new FileInfo(path).Length == 0)
                {
                    return;
                }
                // This mirrors OpenFileDialog: a .csv appends a source rule and a .config replaces
                // all rules. Other extensions are already refused in DragEnter and DragOver.
                if (Path.GetExtension(path) == ".csv")
                {
                    AddNewRule(new OpenSourceRule(path));
                }
                else
                {
                    if (Path.GetExtension(path) == ".config")
                    {
                        PopulateFromConfigFile(path);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("HandleListViewDragDrop: " + ex.Message);
            }

        }
        /// <summary>
        /// Accepts one non-empty .xml file dropped on the reference box and only puts its path into
        /// tbReference. Nothing is loaded or validated here.
        /// </summary>
        private void HandleReferenceDragDrop(DragEventArgs e)
        {
            try
            {
                List<string> list = ((string[])e.Data.GetData(DataFormats.FileDrop)).ToList();
                if (list.Count > 1)
                {
                    return;
                }
                string path = list.First();
                if (new FileInfo(path).Length == 0)
                {
                    return;
                }
                if (Path.GetExtension(path) == ".xml")
                {
                    tbReference.Text = path;
                }
            }
            catch (Exception ex)
            {
                WriteLog("HandleReferenceDragDrop: " + ex.Message);
            }

        }

        /// <summary>
        /// Updates status message
        /// </summary>
        /// <param name="message"></param>
        private void UpdateStatus(string message)
        {
            statusLabel.Text = message;
        }

        /// <summary>
        /// Fits windows to view columns
        /// </summary>
        private void FullViewColumns()
        {
            try
            {
                // Sums the current column widths so the form can be resized to fit them exactly.
                int width = 0;
                for (int i = 0; i < dataListView.Columns.Count; i++)
                {
                    width += (dataListView.Columns[i].Width);
                }

                // For example, columns 40 + 3×100 = 340 in a 612-pixel list give diff -272. Adding
                // 30 for the scrollbar shrinks the form by 242 pixels. MinimumSize still bounds
                // the result.
                int diff = (width - dataListView.Width);
                int scrollbar = dataListView.Scrollable ? 30 : 0;
                this.Width += diff + scrollbar;
                // The height is kept at least 9/16 of the new width, using integer division: a
                // width of 654 gives (654/16)*9 = 40*9 = 360.
                int increment = ((this.Width / 16) * 9);
                this.Height = this.Height < increment ? increment : this.Height;
            }
            catch (Exception ex)
            {
                WriteLog("FullViewColumns: " + ex.Message);
            }
        }

        /// <summary>
        /// Populates controls from configuration file
        /// </summary>
        /// <param name="path">Path to configuration file</param>
        private void PopulateFromConfigFile(string path)
        {
            try
            {
                // A null result leaves the current rules, path and saved state unchanged.
                CsvConfiguration configFile = CsvConfigurationManager.ReadConfigFile(path);
                if (configFile == null)
                {
                    return;
                }

                // Clearing the old list before swapping in the loaded one matters because other
                // code may still hold that old reference.
                _rules.Clear(); // clean array before new multiple sourcees
                _rules = configFile.Rules;
                // The grid shows all the rules. PopulateListBox only fills the list box without
                // selecting anything, so the full preview stays until the user clicks a rule.
                PopulateListView(_rules);
                PopulateListBox(_rules);
                // The loaded file becomes the save target and counts as saved, so a later Ctrl+S
                // with no edits does nothing.
                SavedPath = path;
                ToggleUnsaved(false);
                EnableConfiguration();
                UpdateStatus("Populated ListView with " + Path.GetFileName(path));
                ToggleSetConfigOptions(true);
            }
            catch (Exception ex)
            {
                WriteLog("PopulateFromConfigFile: " + ex.Message);
            }
        }

        private void PopulateListBox(List<Rule> rules)
        {
            try
            {
                // The list box is rebuilt from scratch so that its order matches the rules list
                // exactly.
                listBoxRules.Items.Clear();
                foreach (Rule rule in rules)
                {
                    listBoxRules.Items.Add(rule);
                }

            }
            catch (Exception ex)
            {

                WriteLog("PopulateListBox: " + ex.Message);
            }
        }

        /// <summary>
        /// Populates controls from configuration rules
        /// </summary>
        /// <param name="rules">Rules from configuration file</param>
        private void PopulateControls(List<Rule> rules)
        {
            PopulateListView(rules);
        } 
        #endregion
        #region Override
        #endregion
        #region Events



        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // A new form starts unsaved. Loading the sample config below marks it saved again
                // if that file reads without error.
                ToggleUnsaved(true);
                addReferenceFileToolStripMenuItem.Enabled = false;
                // The arrow images are added at run time from resources under the keys "Up" and
                // "Down", which the move buttons then use as ImageKey.
                this.imageList1.Images.Add("Up", Resources.Triangle_pointing_up);
                this.imageList1.Images.Add("Down", Resources.Triangle_pointing_down);
                btnMoveUp.ImageKey = "Up";
                btnMoveDown.ImageKey = "Down";


                CenterToScreen();
                if (_LOAD_SAMPLE)
                {
                    // The relative path is resolved against the process's current directory, and a
                    // missing file only produces a log entry.
                    string path = "SampleDataFile.config";
                    PopulateFromConfigFile(path);
                }

            }
            catch (Exception ex)
            {
                WriteLog("Form1_Load: " + ex.Message);
            }

        }


        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog();
        }

        private void CsvFileServerForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+S saves only while there are unsaved changes. Ctrl+N goes through NewFile,
            // which prompts when the document is unsaved.
            if (e.Control && e.KeyCode == Keys.O)
            {
                OpenFileDialog();

            }
            else if (e.Control && e.KeyCode == Keys.S && Saved == false)
            {
                SaveFile();
            }
            else if (e.Control && e.Shift && e.KeyCode == Keys.S)
            {
                SaveAs();
            }
            else if (e.Control && e.KeyCode == Keys.N)
            {
                NewFile();
            }

        }

        private void listView1_DragDrop(object sender, DragEventArgs e)
        {
            // DragOver sets Link only for .csv and .config files, so this check blocks any other
            // drop.
            if (e.Effect == DragDropEffects.Link)
            {
                HandleListViewDragDrop(e);
            }
        }

        private void listView1_DragOver(object sender, DragEventArgs e)
        {
            // Only the first dragged path decides whether the drop is allowed;
            // HandleListViewDragDrop later rejects drops of more than one file.
            string ext = System.IO.Path.GetExtension(((string[])e.Data.GetData(DataFormats.FileDrop)).ToList().First());
            if (ext == ".config" || ext == ".csv")
            {
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void listView1_DragEnter(object sender, DragEventArgs e)
        {
            string ext = System.IO.Path.GetExtension(((string[])e.Data.GetData(DataFormats.FileDrop)).ToList().First());
            if (ext == ".config" || ext == ".csv")
            {
                // On enter the source's allowed effect is used; DragOver then narrows it to Link,
                // which is the effect DragDrop checks for.
                e.Effect = e.AllowedEffect;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Open save file dialog and generates configuration file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void generateConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Writes the current rules to the chosen file without changing SavedPath or the saved
            // state.
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Config files (*.config)|*.config|All files (*.*)|*.*";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    CsvConfigurationManager.WriteConfigFile(_rules, sfd.FileName);
                }
            }
        }



        private void autoResizeColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Two passes: first size the columns to their cell content, then apply header sizing.
            dataListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            dataListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

        }

        private void fitColumnsToViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Size the columns to their content first, so that FullViewColumns resizes the form to
            // that total, then apply header sizing.
            dataListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            FullViewColumns();
            dataListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The help window is modal and centred on this form; it is never disposed here.
            HelpForm form = new HelpForm();
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowDialog();
        }

        private void btnDeclareRules_Click(object sender, EventArgs e)
        {
            this.CreateRuleDialog();
        }

        private void OpenSourceDialog()
        {
            // CSV-only counterpart of OpenFileDialog that appends one OpenSourceRule. It has no
            // unsaved-changes guard.
            OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = "Csv (*.csv)|*csv"
            };
            using (ofd)
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    AddNewRule(new OpenSourceRule(ofd.FileName));
                }
            }
        }



        private void saveConfigFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Save menu item goes through SaveAsActiveConfigurationFile, so saving can also
            // set the active configuration and restart the service.
            SaveAsActiveConfigurationFile();
        }

        private void SaveFile()
        {
            // With a known path the file is saved in place; otherwise the user is asked for one
            // through SaveAs.
            if (!string.IsNullOrEmpty(SavedPath))
            {
                Save();
                return;
            }
            SaveAs();

        }

        private void SaveOutputFile()
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Xml files (*.xml)|*.xml";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    string path = sfd.FileName;
                    // The rules are applied, the header row is replaced by OPC headers, and the
                    // result is turned into CSV lines and then XML. The same sequence appears in
                    // SaveAsReferenceFile, GenerateXDocument and GenerateReferenceXML.
                    List<List<string>> collection = CsvRuleManager.ApplyRuleCollection(_rules, false);
                    // No file is written when the rules produce no rows.
                    if (collection == null || collection.Count < 1)
                    {
                        return;
                    }
                    collection[0] = CsvConfigurationManager.OpcHeaders(collection.First());
                    List<string> list = CsvConfigurationManager.GenerateCsvData(collection);
                    XDocument xdoc = GenerateXML.GenerateXDocument(list);
                    xdoc.Save(path);

                }
            }
        }

        private void SaveAsReferenceFile(string path)
        {
            try
            {
                // With no rules, nothing is written. With rules but no output rows, the empty
                // XDocument made above is saved.
                if (_rules.Count > 0)
                {
                    List<List<string>> collection = CsvRuleManager.ApplyRuleCollection(_rules, false);
                    XDocument xdoc = new XDocument();
                    if (collection != null && collection.Count > 0)
                    {
                        collection[0] = CsvConfigurationManager.OpcHeaders(collection.First());
                        List<string> list = CsvConfigurationManager.GenerateCsvData(collection);
                        xdoc = GenerateXML.GenerateXDocument(list);
                    }
                    xdoc.Save(path);

                }
            }
            catch (Exception ex)
            {

                WriteLog(ex.Message);
            }



        }

        private void OpenReferenceDialog()
        {
            OpenFileDialog ofd = new OpenFileDialog()
            {
                Filter = "Xml (*.xml)|*xml"
            };
            using (ofd)
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    tbReference.Text = ofd.FileName;
                    // The confirmation tooltip stays over the text box for 3000 ms.
                    toolTip1.Show("Reference file added", tbReference, 3000);
                }
            }
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveAs();
        }

        private void Save()
        {
            try
            {
                // Dispatch on extension. An .xml path writes the reference XML but leaves the
                // saved state as it was, and any other extension writes nothing.
                if (Path.GetExtension(SavedPath) == ".xml")
                {
                    SaveAsReferenceFile(SavedPath);
                    return;
                }
                if (Path.GetExtension(SavedPath) == ".config")
                {
                    CsvConfigurationManager.WriteConfigFile(_rules, SavedPath);
                    // A saved .config is also made the active configuration at once, which
                    // regenerates Reference.xml and restarts the service.
                    SetAsActiveConfigurationFile();
                    UpdateStatus(string.Format(@"File ""{0}"" saved.", Path.GetFileName(SavedPath)));
                    ToggleUnsaved(false);
                    return;
                }

            }
            catch (Exception ex)
            {
                WriteLog("Save: " + ex.Message);
            }
        }
        private void SaveAs()
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                // The dialog suggests the current file name and opens in the executable's folder.
                // The chosen path becomes SavedPath before Save runs, so Save picks the format
                // from its extension.
                sfd.FileName = string.IsNullOrEmpty(SavedPath) ? "Untitled" : Path.GetFileName(SavedPath);
                sfd.Filter = "Config files (*.config)|*.config|Xml files (*.xml)|*.xml|All files (*.*)|*.*";
                sfd.RestoreDirectory = true;
                sfd.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    SavedPath = sfd.FileName;
                    Save();
                }
            }
        }

        private void saveOutputToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveOutputFile();
        }

        private void addReferenceFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Does nothing once a reference path is already shown, so this menu item can only fill
            // an empty box.
            if (!string.IsNullOrEmpty(tbReference.Text)) return;
            OpenReferenceDialog();
        }

        private void tbReference_DragEnter(object sender, DragEventArgs e)
        {
            // Only .xml files are accepted on the reference box, and only the first dragged path
            // is checked.
            string ext = System.IO.Path.GetExtension(((string[])e.Data.GetData(DataFormats.FileDrop)).ToList().First());
            if (ext == ".xml")
            {
                e.Effect = e.AllowedEffect;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void tbReference_DragOver(object sender, DragEventArgs e)
        {
            string ext = System.IO.Path.GetExtension(((string[])e.Data.GetData(DataFormats.FileDrop)).ToList().First());
            if (ext == ".xml")
            {
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void tbReference_DragDrop(object sender, DragEventArgs e)
        {
            // DragOver sets Link only for .xml files, so this check blocks any other drop.
            if (e.Effect == DragDropEffects.Link)
            {
                HandleReferenceDragDrop(e);
            }
        }

        private void btnCreateRule_Click(object sender, EventArgs e)
        {
            this.CreateRuleDialog();
        }

        private void btnDeleteRule_Click(object sender, EventArgs e)
        {
            if (listBoxRules.SelectedItem != null)
            {
                RemoveRule((Rule)listBoxRules.SelectedItem);
            }
        }

        private void listBoxRules_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Move-up needs an item above the selection and move-down needs one below. For
            // example, with 3 items and index 2 selected, up is enabled and down is disabled.
            btnDeleteRule.Enabled = (listBoxRules.Items.Count != 0) ? true : false;
            btnMoveUp.Enabled = (listBoxRules.SelectedIndex > 0) ? true : false;
            btnMoveDown.Enabled = (listBoxRules.SelectedIndex < 0 || listBoxRules.SelectedIndex == listBoxRules.Items.Count - 1) ? false : true;
            // The null-conditional leaves the description empty when nothing is selected.
            tbDescription.Text = ((Rule)listBoxRules.SelectedItem)?.Description();
            // The preview shows the effect of the rules up to and including the selected one.
            // Index 2 takes the first 3 rules, and no selection (-1) takes none, which clears the
            // grid.
            int number = listBoxRules.SelectedIndex + 1;
            List<Rule> temp = _rules.Take(number).ToList();
            PopulateListView(temp);
        }

        private void btnMoveUp_Click(object sender, EventArgs e)
        {
            MoveUpRule(listBoxRules.SelectedIndex);
        }

        private void btnMoveDown_Click(object sender, EventArgs e)
        {
            MoveDownRule(listBoxRules.SelectedIndex);
        }

        private void MoveUpRule(int index)
        {
            // Indexing _rules with the list-box index relies on both lists keeping the same order.
            // The button is enabled only when the selected index is above 0.
            Rule rule = _rules[index];
            if (rule == null)
            {
                return;
            }
            // MoveUp returns a new list, which replaces _rules. Both views are then rebuilt and
            // the moved rule is reselected, which refreshes the preview to end at that rule.
            _rules = _rules.MoveUp(rule);
            ToggleUnsaved(true);
            PopulateListView(_rules);
            PopulateListBox(_rules);
            listBoxRules.SelectedItem = rule;
        }

        private void MoveDownRule(int index)
        {
            Rule rule = _rules[index];
            if (rule == null)
            {
                return;
            }
            // Same steps as MoveUpRule, moving the rule one place down.
            _rules = _rules.MoveDown(rule);
            ToggleUnsaved(true);
            PopulateListView(_rules);
            PopulateListBox(_rules);
            listBoxRules.SelectedItem = rule;

        }

        private void EditRule(Rule rule)
        {
            if (rule == null) return;
            // The dialog's result replaces the rule at its old position, so the rule order is
            // kept. Both views are then rebuilt.
            Rule tmpRule = RuleDialogManager.ShowRuleDialog(rule);
            _rules[_rules.IndexOf(rule)] = tmpRule;
            PopulateListView(_rules);
            PopulateListBox(_rules);
            listBoxRules.SelectedItem = rule;
            ToggleUnsaved(true);
        }

        private void listBoxRules_DoubleClick(object sender, EventArgs e)
        {
            // The guard prevents indexing _rules with -1 when the double-click lands on empty
            // space.
            if (listBoxRules.SelectedIndex < 0) return;
            EditRule(_rules[listBoxRules.SelectedIndex]);
        }

        private void editRuleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // MouseDown selects the item under the cursor before this menu is shown, so
            // SelectedIndex refers to the clicked rule.
            EditRule(_rules[listBoxRules.SelectedIndex]);
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBoxRules.SelectedItem != null)
            {
                RemoveRule((Rule)listBoxRules.SelectedItem);
            }
        }

        private void openTreeViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Builds the XML from every rule and opens the tree-view window without blocking this
            // form.
            XDocument xDocument = GenerateXDocument(_rules);
            XmlSimulationForm form = new XmlSimulationForm(xDocument);
            form.Show();
        }

        private XDocument GenerateXDocument(List<Rule> rules)
        {
            try
            {
                // Any failure while building the XML is swallowed and null is returned; nothing is
                // logged.
                List<List<string>> collection = CsvRuleManager.ApplyRuleCollection(rules);
                collection[0] = CsvConfigurationManager.OpcHeaders(collection.First());
                List<string> list = CsvConfigurationManager.GenerateCsvData(collection);
                return GenerateXML.GenerateXDocument(list);
            }
            catch
            {
                return null;
            }

        }

        private void listBoxRules_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {

                // A right-click on an item selects it before the menu opens, so the menu actions
                // apply to that item. A click on empty space shows no menu.
                int index = listBoxRules.IndexFromPoint(e.Location);
                if (index != ListBox.NoMatches)
                {
                    listBoxRules.SelectedIndex = index;
                    lbRulesContextMenu.Show(Cursor.Position);
                }
            }
        }

        private void listBoxRules_DragDrop(object sender, DragEventArgs e)
        {
            // The insertion point is the current selection, which DragOver keeps moved to the item
            // under the mouse. Only the list box order changes here; _rules keeps its order.
            int index = listBoxRules.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            // Get the item being dragged.
            object item = e.Data.GetData(_drag_type);

            // See if we got an item.
            if (item != null)
            {
                // Remove the item from its original position.
                listBoxRules.Items.Remove(item);

                // Insert the item.
                listBoxRules.Items.Insert(index, item);

                // Select the item in its new position.
                listBoxRules.SelectedIndex = index;

                // Set the drag type to nothing.
                _drag_type = null;
            }
        }

        /// <summary>
        /// Accepts any drag as a move and moves the selection to the item under the pointer. That
        /// selection is the index DragDrop later inserts at.
        /// </summary>
        private void listBoxRules_DragOver(object sender, DragEventArgs e)
        {
            // Only accept move actions.
            e.Effect = DragDropEffects.Move;

            // See where the mouse is.
            Point pt = listBoxRules.PointToClient(new Point(e.X, e.Y));

            // Find the item under the mouse.
            int index = listBoxRules.IndexFromPoint(pt);
            // When the pointer is not over an item, the previous selection is kept.
            if (index < 0) return;

            // Select the item under the mouse.
            listBoxRules.SelectedIndex = index;
        }

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NewFile();
        }

        private void SaveChangesDialog()
        {
            string caption = "Save file";
            string filename = Path.GetFileName(SavedPath);
            // An untitled document is named "Untitled" in the question.
            string message = string.IsNullOrEmpty(filename) ? "Would you like to save change to Untitled?" : string.Format("Would you like to save change to {0}?", filename);
            using (CustomMessageBox msg = new CustomMessageBox())
            {
                msg.StartPosition = FormStartPosition.CenterParent;
                msg.Text = caption;
                msg.Message = message;
                DialogResult result = msg.ShowDialog();

                // Yes saves, which may open Save As. No discards the rules through ClearControls.
                // Cancel leaves everything as it is. The action that called this dialog does not
                // continue in any case.
                if (result == DialogResult.Yes)
                {
                    SaveFile();
                }
                else if (result == DialogResult.No)
                {
                    ClearControls();
                }
                else if (result == DialogResult.Cancel)
                {
                    return;
                }
            }
        }

        private void ClearControls()
        {
            _rules.Clear();
            listBoxRules.Items.Clear();
            btnMoveDown.Enabled = false;
            btnMoveUp.Enabled = false;
            tbDescription.Clear();
            dataListView.Clear();
            // Resetting the path and marking the document saved lets the next Open or New go ahead
            // without prompting.
            SavedPath = "";
            ToggleUnsaved(false);
            UpdateStatus("Open or Drop a file to start");
        }

        private void NewFile()
        {
            // A saved document is cleared at once. An unsaved one goes through the prompt, where
            // choosing No clears it.
            if (Saved)
            {
                ClearControls();
            }
            else
            {
                SaveChangesDialog();
            }

        }

        private void listBoxRules_KeyDown(object sender, KeyEventArgs e)
        {

            // The Delete key behaves like the Delete button and removes the selected rule.
            if (e.KeyCode == Keys.Delete)
            {
                if (listBoxRules.SelectedItem != null)
                {
                    RemoveRule((Rule)listBoxRules.SelectedItem);
                }
            }
        }

        private void CsvFileServerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing goes ahead on Yes after saving, or on No without saving. Cancel sets
            // e.Cancel and keeps the form open.
            if (!Saved)
            {
                CustomMessageBox msg = new CustomMessageBox();
                string title = string.IsNullOrEmpty(SavedPath) ? "Untitled" : SavedPath;
                msg.Message = string.Format("Save changes to {0}?", title);
                msg.StartPosition = FormStartPosition.CenterParent;
                DialogResult result = msg.ShowDialog();
                if (result == DialogResult.Yes)
                {
                    SaveFile();
                }
                else if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void saveAsActiveConfigFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveAsActiveConfigurationFile();
        }
        private void SaveAsActiveConfigurationFile()
        {
            try
            {
                // SaveFile already sets a .config as active inside Save. The call below covers the
                // other saved case, an .xml path, so that it is also made active.
                SaveFile();
                if (!string.IsNullOrEmpty(SavedPath) && Path.GetExtension(SavedPath) != ".config")
                {
                    SetAsActiveConfigurationFile();
                }
            }
            catch (Exception ex)
            {
                // A failure while setting the active file is reported in an error dialog and in
                // the status bar, and is also logged.
                using (CustomErrorBox msg = new CustomErrorBox())
                {

                    msg.Message = "Unable to set active configuration file";
                    msg.Text = "OPC Expert File Server";
                    msg.StartPosition = FormStartPosition.CenterParent;
                    msg.ShowDialog();
                }
                UpdateStatus("Unable to set Active configuration file.");
                WriteLog(ex.Message);
            }
        }

        private void SetAsActiveConfigurationFile()
        {
            // Reference.xml is regenerated from the current rules, next to the executable, and its
            // full path is recorded together with SavedPath. The service is then restarted so that
            // it picks up the change.
            string csv = GenerateReferenceXML("Reference.xml");

            CsvConfigurationManager.WriteActiveConfiguration(SavedPath, csv);
            UpdateStatus(string.Format(@"Active configuration file is set as ""{0}""", SavedPath));
            RestartService("OPC Expert File Server", 2000);
        }

        /// <summary>
        /// Start the specified service
        /// </summary>
        /// <param name="serviceName">Name of the service to start</param>
        /// <param name="timeoutMilliseconds">Maximum amount of time to wait for the service to enter the running state</param>
        public void StartService(string serviceName, int timeoutMilliseconds)
        {
            // The wait is bounded by the timeout. If the service fails to start or the wait runs
            // out, the exception is logged and not rethrown.
            ServiceController service;
            service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("StartService: Service Name: {0} : {1}", serviceName, ex.Message));
            }
        }

        /// <summary>
        /// Stop the specified service
        /// </summary>
        /// <param name="serviceName">Name of the service to stop</param>
        /// <param name="timeoutMilliseconds">Maximum amount of time to wait for the service to enter the stopped state</param>
        public void StopService(string serviceName, int timeoutMilliseconds)
        {
            // Mirror of StartService that waits for the Stopped state; failures are logged, not
            // rethrown.
            ServiceController service;
            service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("StopService: Service Name: {0} : {1}", serviceName, ex.Message));
            }
        }

        /// <summary>
        /// Restart the specified service
        /// </summary>
        /// <param name="serviceName">Name of the service to restart</param>
        /// <param name="timeoutMilliseconds">Maximum amount of time to wait for the service to stop and start again</param>
        private void RestartService(string serviceName, int timeoutMilliseconds)
        {
            try
            {
                ServiceController service = new ServiceController(serviceName);
                // A stopped service is only started, with its own 500 ms wait, and the timeout
                // given here is not used.
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    StartService(serviceName, 500);
                    return;
                }
                // One budget covers both the stop and the start. For example, with 2000 ms and a
                // stop that takes 700 ms, the start may wait 1300 ms. WaitForStatus throws when a
                // wait runs out, so an overrun ends in the catch below.
                int tick = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                // count the rest of the timeout
                int millisec = Environment.TickCount;
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec - tick));
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception ex)

            {
                WriteLog(string.Format("RestartService: Service Name: {0} : {1}", serviceName, ex.Message));
            }
        }

        private string GenerateReferenceXML(string path)
        {
            List<List<string>> collectionAll = CsvRuleManager.ApplyRuleCollection(_rules, false);
            // A relative name is placed in the folder of the executing assembly. Its CodeBase URI
            // is unescaped so that encoded characters in the path become plain text again.
            if (!Path.IsPathRooted(path))
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string codeBasePath = Uri.UnescapeDataString(uri.Path);
                string dirPath = Path.GetDirectoryName(codeBasePath);
                string fullDirPath = dirPath + @"\";
                path = Path.Combine(fullDirPath, path);
            }

            // The header row is replaced with OPC headers only when there is output, and the CSV
            // and XML are built in either case.
            if (collectionAll != null && collectionAll.Count > 0)
            {
                collectionAll[0] = CsvConfigurationManager.OpcHeaders(collectionAll.First());
            }

            List<string> summaryList = CsvConfigurationManager.GenerateCsvData(collectionAll);

            XDocument xdoc = GenerateXML.GenerateXDocument(summaryList);

            xdoc.Save(path);
            // The full path is returned so the caller can record it as the active reference file.
            return path;
        }

        private void fixedColumnWidthToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Resets the number column to 28 pixels and every data column to 100, then resizes the
            // form to fit.
            for (int i = 0; i < dataListView.Columns.Count; i++)
            {
                if (i == 0)
                {
                    dataListView.Columns[i].Width = 28;
                }
                else
                {
                    dataListView.Columns[i].Width = 100;
                }

            }
            FullViewColumns();
        }

        private void setAsActiveConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Has an effect only once the document has a path; an untitled document is ignored.
            if (!string.IsNullOrEmpty(SavedPath))
            {
                SetAsActiveConfigurationFile();
            }
        }

        private void setActiveReferenceFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The reference dialog opens first. With no rules, the chosen XML itself becomes the
            // active reference, recorded with an empty configuration path. With rules, the rules
            // are saved and their own generated reference is made active instead.
            OpenReferenceDialog();
            if (_rules.Count == 0)
            {
                // If the dialog was cancelled and the box is still empty, nothing is recorded.
                if (string.IsNullOrEmpty(tbReference.Text)) return;
                CsvConfigurationManager.WriteActiveConfiguration("", tbReference.Text);
                UpdateStatus(string.Format(@"Active reference file is set as ""{0}""", tbReference.Text));
                MessageBox.Show(string.Format(@"Active reference file is set as ""{0}""", tbReference.Text));
            }
            else
            {
                SaveAsActiveConfigurationFile();
            }

        }
        #endregion
        #endregion

    }
}
