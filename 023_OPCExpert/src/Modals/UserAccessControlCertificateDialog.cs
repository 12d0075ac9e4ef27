/*
 * Lists certificate files found under a service directory, lets the user add more by file dialog
 * or drag and drop, remove rows, open a certificate and read its subject parts, and hands back the
 * certificates of the selected rows. On load, the certs folders of two stores are read into
 * X509Certificate2 objects. Each one is wrapped in a CertificateListViewItem whose Tag keeps the
 * certificate. A dictionary keyed by serial number is shared by every add path and keeps one row
 * per serial. Imports copy the file into the UA Applications certs folder before adding it, and
 * the public static directory helpers can be called without a dialog instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace OPCExpert.Modals
{
    public partial class UserAccessControlCertificateDialog : Form
    {
        public static string CertificateFolder { get; set; } = $"{Program.ResourceFolder}\\CertificateStores\\UA Applications\\certs";

        /// <summary>
        /// Maps serial number to row and is filled only by AddCertificate, so loading the same
        /// certificate from both stores, or importing it twice, yields one row.
        /// </summary>
        private Dictionary<string, CertificateListViewItem> CertificateListViewItemDictionary { get; set; } 
            = new Dictionary<string, CertificateListViewItem>();

        public UserAccessControlCertificateDialog(string service_directory)
        {
            InitializeComponent();
            // CertificateFolder is static, so the most recently constructed dialog sets it for
            // all. Imports are copied into, and loading reads from, the CertificateStores
            // subfolders under it.
            CertificateFolder = service_directory;
        }
        /// <summary>
        /// Load runs after the constructor, so CertificateFolder already holds the service
        /// directory here; columns are added before loading so each row's two subitems line up
        /// under Computer and Serial #.
        /// </summary>
        private void UserAccessControlCertificateDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.OpcExpert;
            CenterToParent();
            AddListViewHeaders();
            LoadAllCertificates(CertificateFolder);
        }
        private void AddListViewHeaders()
        {
            lv_certificates.Columns.Add("Name");
            lv_certificates.Columns.Add("Computer");
            lv_certificates.Columns.Add("Serial #");

            for (int i = 0; i < lv_certificates.Columns.Count; i++)
            {
                // Integer split of the list width minus a small margin: with the designer width of
                // 295 and three columns, each gets 295 / 3 - 2 = 96 pixels.
                lv_certificates.Columns[i].Width = lv_certificates.Width / lv_certificates.Columns.Count - 2;
            }
        }

        /// <summary>
        /// Reads the UA Applications certs folder first and the RejectedCertificates certs folder
        /// second, both under directory_path; because later duplicates by serial are dropped, a
        /// certificate in both keeps the first folder's row. Nothing loads if directory_path itself
        /// is missing.
        /// </summary>
        private void LoadAllCertificates(string directory_path) {
            if (Directory.Exists(directory_path)) {

                string certs_directory = $"{directory_path}\\CertificateStores\\UA Applications\\certs"; ;                 
                LoadAllCertificates(new DirectoryInfo(certs_directory));

                string rejected_certs_directory = $"{directory_path}\\CertificateStores\\RejectedCertificates\\certs";
                LoadAllCertificates(new DirectoryInfo(rejected_certs_directory));
            }          
        }
        /// <summary>
        /// A missing folder is skipped quietly. Once rows exist, the first is selected, which
        /// through SelectedIndexChanged fills the subject list.
        /// </summary>
        private void LoadAllCertificates(DirectoryInfo directory)
        {
            try
            {
                if (!directory.Exists)
                    return;

                var certificates = GetCertificatesFromDirectory(directory);

                foreach (X509Certificate2 certificate in certificates)
                {
                    AddCertificate(certificate);
                }

                if (lv_certificates.Items.Count > 0)
                    lv_certificates.Items[0].Selected = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void OpenCertificate(string path)
        {
            try
            {
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Selected rows are collected first and removed afterwards, because removing an item
        /// shrinks SelectedItems while it is being indexed and would skip rows. Only the list view
        /// changes; files on disk stay.
        /// </summary>
        private void RemoveSelectedCertificates()
        {
            try
            {
                List<CertificateListViewItem> certificates_to_add = new List<CertificateListViewItem>();

                for (int i = 0; i < lv_certificates.SelectedItems.Count; i++)
                {
                    if (lv_certificates.SelectedItems[i] is CertificateListViewItem lv_certificate)
                    {
                        certificates_to_add.Add(lv_certificate);
                    }
                }

                foreach (CertificateListViewItem certificate in certificates_to_add)
                {
                    lv_certificates.Items.Remove(certificate);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void OpenSelectedCertificates()
        {
            try
            {
                for (int i = 0; i < lv_certificates.SelectedItems.Count; i++)
                {
                    // Rows without a Path get one from a temporary copy of their certificate.
                    // AddCertificate uses the certificate constructor, which leaves Path null.
                    if (lv_certificates.SelectedItems[i] is CertificateListViewItem lv_certificate)
                    {
                        if (string.IsNullOrEmpty(lv_certificate.Path) && lv_certificate.Tag is X509Certificate2 certificate)
                        {
                            // The temp file is named by thumbprint and holds the DER bytes;
                            // storing its path on the row lets later opens reuse it without
                            // writing again.
                            lv_certificate.Path = Path.Combine(Path.GetTempPath(), certificate.Thumbprint + ".cer");
                            File.WriteAllBytes(lv_certificate.Path, certificate.RawData);
                        }
                        if (!string.IsNullOrEmpty(lv_certificate.Path))
                            OpenCertificate(lv_certificate.Path);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Splits the subject name at each comma and lists the trimmed parts, e.g. "CN=Server,
        /// O=Plant" becomes "CN=Server" and "O=Plant". Clearing first means the list shows the
        /// parts of one certificate only.
        /// </summary>
        private void ShowSubject(X509Certificate certificate)
        {
            try
            {
                lb_subject.Items.Clear();

                var splitted_subject = certificate.Subject.Split(',');

                foreach (string subject in splitted_subject)
                {
                    lb_subject.Items.Add(subject.Trim());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// One list row per certificate: Text is its simple name, the subitems are DNS name and
        /// serial number, and Tag keeps the X509Certificate2 that ShowSubject, GetCertificates and
        /// OpenSelectedCertificates read back.
        /// </summary>
        public class CertificateListViewItem : ListViewItem
        {
            public string SerialNumber { get; set; }
            public string Path { get; set; }

            /// <summary>
            /// Parses the file through the certificate constructor first, then records the source
            /// path so the row can be opened from disk.
            /// </summary>
            public CertificateListViewItem(string path) : this(new X509Certificate2(path))
            {
                Path = path;
            }
            public CertificateListViewItem(X509Certificate2 certificate)
            {
                Text = certificate.GetNameInfo(X509NameType.SimpleName, false);
                SubItems.Add(certificate.GetNameInfo(X509NameType.DnsName, false));
                SubItems.Add(certificate.SerialNumber);
                SerialNumber = certificate.SerialNumber;

                Tag = certificate;
            }
        }
        private void AddCertificate(string path)
        {
            X509Certificate2 certificate = new X509Certificate2(path);
            AddCertificate(certificate);
        }
        /// <summary>
        /// Serial numbers are compared as strings, so two certificates with the same serial share
        /// one row, the first one added.
        /// </summary>
        private void AddCertificate(X509Certificate2 certificate)
        {
            CertificateListViewItem item = new CertificateListViewItem(certificate);

            if (!CertificateListViewItemDictionary.ContainsKey(item.SerialNumber))
            {
                lv_certificates.Items.Add(item);
                CertificateListViewItemDictionary[item.SerialNumber] = item;
            }
        }

        /// <summary>
        /// Copies the chosen file, keeping its file name, into the UA Applications certs folder
        /// under CertificateFolder, creating the folder on demand. If a file of that name is
        /// already there, nothing is copied or added, even when its content differs.
        /// </summary>
        private void ImportCertificate(string path)
        {
            string certificateFileName = Path.Combine(CertificateFolder, "CertificateStores", "UA Applications", "certs", Path.GetFileName(path));
            
            if (!File.Exists(certificateFileName))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(certificateFileName));
                File.Copy(path, certificateFileName);

                if (File.Exists(certificateFileName))
                {
                    // The row is built from the copy, so its Path points inside the store rather
                    // than at the source file.
                    AddCertificate(certificateFileName);
                }
            }
        }
        
        /// <summary>
        /// Shared by the Import button and Ctrl+O; the file dialog returns one file per call.
        /// </summary>
        private void Import()
        {
            try
            {
                using (OpenFileDialog fileDialog = new OpenFileDialog())
                {
                    fileDialog.InitialDirectory = Path.Combine(CertificateFolder, "CertificateStores");
                    fileDialog.Filter = "CERT|*.cert|CRT|*.crt|DER|*.der|All files|*.*";

                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {
                        ImportCertificate(fileDialog.FileName);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the certificates of the rows selected at call time, or an empty list if none is
        /// selected.
        /// </summary>
        public List<X509Certificate> GetCertificates()
        {
            List<X509Certificate> certificates = new List<X509Certificate>();

            foreach (CertificateListViewItem item in lv_certificates.SelectedItems)
            {
                X509Certificate2 certificate = item.Tag as X509Certificate2;

                if (certificate != null)
                {
                    certificates.Add(certificate);
                }
            }

            return certificates;
        }

        /// <summary>
        /// Gives null when the folder does not exist, while an existing empty folder gives an empty
        /// list.
        /// </summary>
        public static List<X509Certificate2> GetCertificatesFromDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                return GetCertificatesFromDirectory(new DirectoryInfo(path));
            }
            else
                return null;
        }
        public static List<X509Certificate2> GetCertificatesFromDirectory(DirectoryInfo directory)
        {
            List<X509Certificate2> certificates = new List<X509Certificate2>();

            FileInfo[] files = directory.GetFiles();

            foreach (FileInfo file in files)
            {
                // A substring test on the whole file name, not an extension check; any name
                // containing ".cert" already matches ".cer".
                if (file.Name.Contains(".cert") || file.Name.Contains(".cer") || file.Name.Contains(".der"))
                {
                    // A file that X509Certificate2 cannot parse is skipped.
                    try
                    {
                        certificates.Add(new X509Certificate2(file.FullName));
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                    }
                }
            }

            return certificates;
        }

        private void btn_browse_Click(object sender, EventArgs e)
        {
            Import();
        }
        /// <summary>
        /// Ctrl+O and Ctrl+Delete trigger the same actions as the Import and Remove buttons.
        /// </summary>
        private void UserAccessControlCertificateDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.O)
            {
                Import();
            }
            else if (e.Control && e.KeyCode == Keys.Delete)
            {
                RemoveSelectedCertificates();
            }
        }
        /// <summary>
        /// With several rows selected, the subject shown is that of the last entry in
        /// SelectedItems; clearing the selection leaves the previous subject list in place.
        /// </summary>
        private void lv_certificates_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lv_certificates.SelectedItems.Count > 0 &&
                lv_certificates.SelectedItems[lv_certificates.SelectedItems.Count - 1].Tag is X509Certificate2 lv_certificate
                )
            {
                ShowSubject(lv_certificate);
            }
        }
        private void lv_certificates_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OpenSelectedCertificates();
        }
        /// <summary>
        /// Setting DialogResult closes the modal dialog; OK is also the AcceptButton, so Enter
        /// takes this path.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
        private void btn_remove_Click(object sender, EventArgs e)
        {
            RemoveSelectedCertificates();
        }
        private void lb_subject_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        private void btn_view_Click(object sender, EventArgs e)
        {
            OpenSelectedCertificates();
        }
        private void lv_certificates_DragOver(object sender, DragEventArgs e)
        {

        }
        /// <summary>
        /// Link is the effect DragDrop checks for; a drag that carries no files gets None and is
        /// refused.
        /// </summary>
        private void lv_certificates_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Link;
            else
                e.Effect = DragDropEffects.None;
        }
        /// <summary>
        /// Each dropped path goes through ImportCertificate and so shares its copy and duplicate
        /// rules. Any exception ends the loop and is swallowed, so the drop shows no error.
        /// </summary>
        private void lv_certificates_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Effect == DragDropEffects.Link)
                {
                    var items = ((string[])e.Data.GetData(DataFormats.FileDrop)).ToList();

                    foreach (string item in items)
                    {
                        ImportCertificate(item);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
