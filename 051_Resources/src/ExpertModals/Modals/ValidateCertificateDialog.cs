/*
 * Shows a modal dialog that lays out one certificate's subject, issuer, validity and key details
 * in a categorized property grid and lets the user trust it, continue or cancel. The constructor
 * stores the certificate, and the Load handler wraps it in the nested grid object and hides the
 * grid's sort strip. Only the Trust button sets TrustCertificate. Continue also closes with OK, so
 * callers must read TrustCertificate to tell the two apart.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ExpertModals.Modals
{
    /// <summary>
    /// Displays a dialog box with information about a certificate that needs user validation.
    /// </summary>
    public class ValidateCertificateDialog : Form
    {
        #region Private Members
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Button btn_trust;
        private Button btn_continue;
        private Button btn_cancel;
        private PropertyGrid propertyGrid1;
        #endregion

        #region Public Properties

        /// <summary>
        /// Contains the certificate to display.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// Indicates whether the user has chosen to trust the certificate.
        /// </summary>
        public bool TrustCertificate { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the dialog.
        /// </summary>
        /// <param name="certificate">The certificate to display for the user.</param>
        public ValidateCertificateDialog(X509Certificate2 certificate)
        {
            // The designer controls are built before the certificate is stored, and Certificate
            // may still be replaced before the form is shown, since it is read only on Load.
            InitializeComponent();
            Certificate = certificate;
        }
        #endregion

        #region Event Handlers
        private void ValidateCertificateDialog_Load(object sender, EventArgs e)
        {
            // A null certificate fails here, when the form loads, rather than in the constructor.
            if (Certificate == null)
            {
                throw new ArgumentNullException("Certificate cannot be null");
            }

            // Any failure while building the grid object or hiding the strip is swallowed, so the
            // dialog still opens, possibly with an empty grid.
            try
            {
                // https://docs.microsoft.com/en-us/dotnet/framework/unmanaged-api/cryptography/cssdk-cert-get-name-string-function
                // https://docs.microsoft.com/de-de/dotnet/standard/security/retrieving-subject-and-issuer-for-an-x509-certificate
                propertyGrid1.SelectedObject = new CertificatePropertyGridObject(Certificate);
                propertyGrid1.HideSortToolStrip();
            }
            catch (Exception)
            {
                // Doesn't matter
            }
        }

        /// <summary>
        /// The Trust button does the same as Continue but also records the user's choice to trust.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            TrustCertificate = true;
            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValidateCertificateDialog));
            groupBox1 = new GroupBox();
            groupBox2 = new GroupBox();
            propertyGrid1 = new PropertyGrid();
            btn_trust = new Button();
            btn_continue = new Button();
            btn_cancel = new Button();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Location = new System.Drawing.Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(479, 101);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Status";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(propertyGrid1);
            groupBox2.Controls.Add(btn_trust);
            groupBox2.Location = new System.Drawing.Point(12, 119);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(479, 370);
            groupBox2.TabIndex = 1;
            groupBox2.TabStop = false;
            groupBox2.Text = "Details";
            // 
            // propertyGrid1
            // 
            propertyGrid1.HelpVisible = false;
            propertyGrid1.Location = new System.Drawing.Point(6, 19);
            propertyGrid1.Name = "propertyGrid1";
            propertyGrid1.PropertySort = PropertySort.Categorized;
            propertyGrid1.Size = new System.Drawing.Size(467, 316);
            propertyGrid1.TabIndex = 5;
            // 
            // btn_trust
            // 
            btn_trust.Location = new System.Drawing.Point(398, 341);
            btn_trust.Name = "btn_trust";
            btn_trust.Size = new System.Drawing.Size(75, 23);
            btn_trust.TabIndex = 4;
            btn_trust.Text = "&Trust Certificate";
            btn_trust.UseVisualStyleBackColor = true;
            btn_trust.Click += button1_Click;
            // 
            // btn_continue
            // 
            btn_continue.Location = new System.Drawing.Point(335, 495);
            btn_continue.Name = "btn_continue";
            btn_continue.Size = new System.Drawing.Size(75, 23);
            btn_continue.TabIndex = 2;
            btn_continue.Text = "C&ontinue";
            btn_continue.UseVisualStyleBackColor = true;
            btn_continue.DialogResult = DialogResult.OK;
            // 
            // btn_cancel
            // 
            btn_cancel.Location = new System.Drawing.Point(416, 495);
            btn_cancel.Name = "btn_cancel";
            btn_cancel.Size = new System.Drawing.Size(75, 23);
            btn_cancel.TabIndex = 3;
            btn_cancel.Text = "&Cancel";
            btn_cancel.UseVisualStyleBackColor = true;
            btn_cancel.DialogResult = DialogResult.Cancel;
            // 
            // ValidateCertificateDialog
            // 
            AcceptButton = btn_continue;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(503, 530);
            Controls.Add(btn_cancel);
            Controls.Add(btn_continue);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ValidateCertificateDialog";
            Text = "Certificate Validation";
            Load += ValidateCertificateDialog_Load;
            groupBox2.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Each property's Category and DisplayName attributes decide its group and label in the
        /// grid, which is set to categorized sorting.
        /// </summary>
        public class CertificatePropertyGridObject
        {
            [Category("Subject")]
            [DisplayName("Common Name")]
            public string SubjectCommonName { get; private set; }

            [Category("Subject")]
            [DisplayName("Organization")]
            public string Organization { get; private set; }

            [Category("Issuer")]
            [DisplayName("Common Name")]
            public string IssuerCommonName { get; private set; }

            [Category("Validity")]
            [DisplayName("Valid From")]
            public string ValidFrom { get; private set; }

            [Category("Validity")]
            [DisplayName("Valid To")]
            public string ValidTo { get; private set; }

            [Category("Information")]
            [DisplayName("Serial Number")]
            public string SerialNumber { get; private set; }

            [Category("Information")]
            [DisplayName("Signature Algorithm")]
            public string SignatureAlgorithm { get; private set; }

            [Category("Information")]
            [DisplayName("Key Exchange Algorithm")]
            public string KeyExchangeAlgorithm { get; private set; }

            [Category("Information")]
            [DisplayName("Thumbprint")]
            public string Thumbprint { get; private set; }

            public CertificatePropertyGridObject(X509Certificate2 certificate)
            {
                // Passing false reads the subject's simple name, and passing true reads the
                // issuer's.
                SubjectCommonName = certificate.GetNameInfo(X509NameType.SimpleName, false);
                IssuerCommonName = certificate.GetNameInfo(X509NameType.SimpleName, true);
                // Captures the O attribute of the subject up to the next comma, or a whole quoted
                // value with its quotes kept. For "CN=host, O=Example Org, C=US" this gives
                // "Example Org". With no O attribute, the group is empty and so is the result.
                Organization = Regex.Match(certificate.Subject, @"\bO\s?=\s?(""[^""]*""|[^,]*)").Groups[1].ToString().Trim();
                // The culture-formatted date string is parsed and rewritten in a fixed weekday,
                // month, day, time and year layout.
                ValidFrom = DateTime.Parse(certificate.GetEffectiveDateString()).ToString("ddd MMM dd HH:mm:ss yyyy");
                ValidTo = DateTime.Parse(certificate.GetExpirationDateString()).ToString("ddd MMM dd HH:mm:ss yyyy");
                SerialNumber = certificate.SerialNumber;
                SignatureAlgorithm = certificate.SignatureAlgorithm.FriendlyName;
                // The value is left empty when the private key is missing or is not an RSA key.
                KeyExchangeAlgorithm = (certificate.PrivateKey as System.Security.Cryptography.RSA)?.KeyExchangeAlgorithm ?? string.Empty;
                Thumbprint = certificate.Thumbprint;
            }
        }
    }
}
