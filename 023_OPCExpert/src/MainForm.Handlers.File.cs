using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Debugging;
using Licensing;
using Resources;
using Resources.InterProcess;

namespace OPCExpert
{
    /// <summary>
    /// File menu: New, Open, Recent, Save, Save As, Import CSV to Archive and Exit.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        private const string SaveFileFilter = "OPC Expert CSV savefile(.csv)|*.csv|All files (*.*)|*.*";

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<EItem> items = m_Listviews[lvRealTimeItems];
            if (items.Count > 0)
            {
                DialogResult answer = CustomMessageBox.CustomShowDialog("Do you want to save the items in the list before starting a new file?",
                    "OPC Expert", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, null, null, 340);
                if (answer == DialogResult.Cancel) return;
                if (answer == DialogResult.Yes) TSB_Save_Click(sender, e);

                List<EItem> active = items.Where(i => i.Subscription != null).ToList();
                if (active.Count > 0) UnsubscribeItems(active);
                foreach (EItem item in items)
                {
                    if (item.Tag is CommonInterfaces.Interfaces.Nodes nodes) nodes.Inlistview = false;
                }
                items.Clear();
                lvRealTimeItems.VirtualListSize = 0;
                lvRealTimeItems.Invalidate();
            }
            sFullSaveFilePath = null;
            bSaveFileAvailable = false;
            SetTitle(LicenseManagerStatic.Licensed, LicenseManagerStatic.MaintenanceExpired, LicenseManagerStatic.LicensedDateExpired, "");
            UpdateRowCount();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog opener = new OpenFileDialog())
            {
                opener.Filter = SaveFileFilter;
                opener.InitialDirectory = string.IsNullOrEmpty(sFullSaveFilePath) ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(Path.GetFullPath(sFullSaveFilePath));
                if (opener.ShowDialog() != DialogResult.OK) return;
                LoadFile(opener.FileName);
                sFullSaveFilePath = opener.FileName;
                bSaveFileAvailable = true;
                FillRecentFiles();
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TSB_Save_Click(sender, e);
            FillRecentFiles();
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string path;
            using (SaveFileDialog saver = new SaveFileDialog())
            {
                saver.Filter = SaveFileFilter;
                saver.AddExtension = true;
                saver.DefaultExt = "csv";
                saver.FileName = string.IsNullOrEmpty(sFullSaveFilePath) ? sOpcExpertFileName : Path.GetFileName(sFullSaveFilePath);
                saver.InitialDirectory = string.IsNullOrEmpty(sFullSaveFilePath) ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(Path.GetFullPath(sFullSaveFilePath));
                if (saver.ShowDialog() != DialogResult.OK) return;
                path = saver.FileName;
            }
            // SaveFile makes the file the current one: title, recent files and File > Save.
            SaveFile(path);
            FillRecentFiles();
        }

        private void FileRecent_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            string path = e.ClickedItem?.Tag as string;
            if (string.IsNullOrEmpty(path)) return;
            TSMI_File.DropDown.Close();
            if (!File.Exists(path))
            {
                CustomMessageBox.CustomShowDialog("The file \"" + path + "\" no longer exists.");
                return;
            }
            LoadFile(path);
            sFullSaveFilePath = path;
            bSaveFileAvailable = true;
        }

        /// <summary>Imports an OPC Expert CSV file into a new archive instead of the item list.</summary>
        private void importCSVToArchiveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var opener = new OpenFileDialog())
            {
                opener.Filter = "CSV files (*.csv)|*.csv";
                if (opener.ShowDialog() != DialogResult.OK) return;
                string filename = Path.GetFileName(opener.FileName);
                CustomProgressBar openThreadProgressBar = new CustomProgressBar();
                openThreadProgressBar.StopVisible(false);
                openThreadProgressBar.CancelVisible(false);
                openThreadProgressBar.SetLocation(Location.X + (this.Width / 2), Location.Y + (this.Height / 2));
                openThreadProgressBar.Text = "Importing to archive: " + filename;
                openThreadProgressBar.StatusText = "Creating the archive items...";
                openThreadProgressBar.SetStyle(ProgressBarStyle.Marquee);
                if (!RunningasService)
                {
                    Thread thddialogbox = new Thread(() => { openThreadProgressBarShowDialog(openThreadProgressBar); });
                    thddialogbox.Start();
                }
                string path = opener.FileName;
                Thread thd = new Thread(() => { ParseCSVFile(path, openThreadProgressBar, true); CloseProgressBar(openThreadProgressBar); });
                thd.IsBackground = true;
                thd.Start();
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The save files kept in the configuration (entries with a file and no server URL), the
        /// most recent first.
        /// </summary>
        private List<string> GetRecentFiles()
        {
            List<FileName> saved = ExpertConfiguration.Settings?.SaveFiles;
            if (saved == null) return new List<string>();
            return saved.Where(f => !string.IsNullOrEmpty(f.File) && string.IsNullOrEmpty(f.URL))
                        .Select(f => f.File).Reverse()
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .Take(Math.Max(ExpertConfiguration.Options.PreviousProjects, 0)).ToList();
        }

        /// <summary>Fills File &gt; Recent with the recent save files.</summary>
        private void FillRecentFiles()
        {
            TSMI_FileRecent.DropDownItems.Clear();
            if (!ExpertConfiguration.Options.ShowPreviousProjects)
            {
                TSMI_FileRecent.Visible = false;
                return;
            }
            int number = 1;
            foreach (string file in GetRecentFiles())
            {
                ToolStripMenuItem recent = new ToolStripMenuItem("&" + number++ + " " + file) { Tag = file };
                TSMI_FileRecent.DropDownItems.Add(recent);
            }
            TSMI_FileRecent.Visible = TSMI_FileRecent.DropDownItems.Count > 0;
        }
    }
}
