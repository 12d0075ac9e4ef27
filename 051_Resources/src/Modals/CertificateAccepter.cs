/*
 * Shows a modal dialog that describes an X509 certificate so the user can accept or reject it. The
 * constructor builds the controls, stores the two store-location strings and the certificate, and
 * fills the label with the certificate's details. The Accept and Reject buttons close the dialog
 * with DialogResult OK or Cancel, which the designer assigns to them, and AlwaysTrustCertificate
 * exposes the checkbox, which starts checked.
 */
using System;
using System.Windows.Forms;

using Opc.Ua;
using Opc.Ua.Security.Certificates;

namespace Resources.Modals
{
    public partial class CertificateAccepter : Form
    {
        private string m_rejectedstorelocation;
        private string m_acceptedstorelocation;
        private System.Security.Cryptography.X509Certificates.X509Certificate2 m_certificate;

        /// <summary>
        /// Reads and writes the checkbox directly rather than a field, so it reports whatever the
        /// user left ticked.
        /// </summary>
        public bool AlwaysTrustCertificate
        {
            get { return cb_AlwaysTrustCertificate.Checked; }
            set { cb_AlwaysTrustCertificate.Checked = value; }
        }

        public CertificateAccepter( string rejectedstorelocation, string acceptedstorelocation, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            // Must run first, because it creates lbl_Certinfo, which DisplayCertificateInfo writes
            // to.
            InitializeComponent();

            m_rejectedstorelocation = rejectedstorelocation;
            m_acceptedstorelocation = acceptedstorelocation;

            // The cert to work with.
            m_certificate = certificate;
            // A null certificate makes GetCertificateInfo throw a NullReferenceException, so
            // construction fails.
            DisplayCertificateInfo(m_certificate);
        }

        private void btn_Accept_Click(object sender, EventArgs e)
        {

        }
        private void DisplayCertificateInfo(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            string Certinfo = GetCertificateInfo(certificate);

            lbl_Certinfo.Text = Certinfo;
        }

        /// <summary>
        /// Builds five "label:\tvalue" lines joined by Environment.NewLine, with no trailing
        /// newline; dates use the current culture's default format.
        /// </summary>
        private string GetCertificateInfo(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            string Certinfo = "Issuer:\t" + certificate.Issuer;
            Certinfo += Environment.NewLine;
            Certinfo += "Subject:\t" + certificate.Subject;
            Certinfo += Environment.NewLine;
            Certinfo += "Valid From:\t" + certificate.NotBefore.ToString();
            Certinfo += Environment.NewLine;
            Certinfo += "Valid to:\t" + certificate.NotAfter.ToString();
            Certinfo += Environment.NewLine;
            Certinfo += "Thumbprint:\t" + certificate.Thumbprint;

            return Certinfo;
        }

        private void MoveCertificate()
        {
        }

        private void btn_RejectCert_Click(object sender, EventArgs e)
        {

        }
    }
}
