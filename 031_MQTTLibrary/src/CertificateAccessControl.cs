using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;


namespace MQTT_Library
{
    //      A simple class built for storing/loading/archiving rejected Certificates
    public class CertificateAccessControl
    {
        // AccessControlList() - Checks to confirm whether or not the X509 Certificate is already accepted (Located within the MqttCertificates\Accepted or MqttCertificates\Rejected directories)
        public static bool AccessControlList(X509Certificate certificate)
        {
            // A null path puts the folders under the application's own certificate directory.
            return AccessControlList(certificate, null);
        }

        /// <summary>
        /// The rejected list is checked before the accepted list, so a certificate found in both
        /// folders is refused. A certificate found in neither folder is written to Rejected and
        /// refused.
        /// </summary>
        public static bool AccessControlList(X509Certificate certificate, string path)
        {
            // Certificates are matched by hash string only, the same value that is used for their
            // file names.
            if (GetRejectedCertificates(path).Where(c => c.GetCertHashString() == certificate.GetCertHashString()).Any())
            {
                return false;
            }
            else if (GetAcceptedCertificates(path).Where(c => c.GetCertHashString() == certificate.GetCertHashString()).Any())
            {
                return true;
            }
            else
            {
                // Writing an unknown certificate here means it will be found in Rejected on every
                // later check, until it is moved.
                RejectCertificate(certificate, path);
                return false;
            }
        }

        // AcceptCertificate() Allows user to directly insert X509 Certificates into the "Accepted" folder
        public static void AcceptCertificate(X509Certificate certificate)
        {
            AcceptCertificate(certificate, null);
        }
        public static void AcceptCertificate(X509Certificate certificate, string path)
        {
            // When a path is given, the Accepted folder is placed under that path instead of the
            // certificate directory.
            string acceptedPath = string.IsNullOrEmpty(path) ? Path.Combine(GetMqttCertificatesDirectory(), "Accepted") : Path.Combine(path, "Accepted");
            Directory.CreateDirectory(acceptedPath);

            // Naming the file by its hash means accepting the same certificate twice overwrites
            // one file.
            string fileName = certificate.GetCertHashString() + ".der";
            string filePath = Path.Combine(acceptedPath, fileName);

            // Exported as raw certificate bytes (DER), which matches the .der extension.
            File.WriteAllBytes(filePath, certificate.Export(X509ContentType.Cert));
        }



        // RejectCertificate() - Allows user to directly insert X509Certificates into the "Rejected" folder.
        public static string RejectCertificate(X509Certificate certificate)
        {
            return RejectCertificate(certificate, null);
        }
        /// <summary>
        /// Returns the written file path so the caller can later pass it to
        /// MoveToAcceptedCertificates.
        /// </summary>
        public static string RejectCertificate(X509Certificate certificate, string path)
        {
            string rejectedPath = string.IsNullOrEmpty(path) ? Path.Combine(GetMqttCertificatesDirectory(), "Rejected") : Path.Combine(path, "Rejected");
            Directory.CreateDirectory(rejectedPath);

            string fileName = certificate.GetCertHashString() + ".der";
            string filePath = Path.Combine(rejectedPath, fileName);

            File.WriteAllBytes(filePath, certificate.Export(X509ContentType.Cert));
            return filePath;
        }


        // GetRejectedCertificates() - Pulls all Rejected Certificates from the appropriate directory.
        public static IEnumerable<X509Certificate> GetRejectedCertificates()
        {
            return GetRejectedCertificates(null);
        }
        /// <summary>
        /// Creates the folder if it is missing, so an empty list comes back instead of a failure.
        /// A file that does not read as a certificate is logged and skipped; any other error is
        /// logged and null is returned, and a caller that enumerates the result will then throw.
        /// </summary>
        public static IEnumerable<X509Certificate> GetRejectedCertificates(string path)
        {
            try
            {
                string rejectedPath = string.IsNullOrEmpty(path) ? Path.Combine(GetMqttCertificatesDirectory(), "Rejected") : Path.Combine(path, "Rejected");
                Directory.CreateDirectory(rejectedPath);
                // Only .der and .cer files are loaded. Any other file in the folder is ignored.
                IEnumerable<FileInfo> fileInfos = new DirectoryInfo(rejectedPath).GetFiles().Where(i => i.Extension == ".der" || i.Extension == ".cer");
                var certificates = new List<X509Certificate>();
                foreach (var fileInfo in fileInfos)
                {
                    try { certificates.Add(new X509Certificate(fileInfo.FullName)); }
                    catch (Exception ex) { Console.WriteLine($"GetRejectedCertificates: {fileInfo.Name}: {ex.Message}"); }
                }
                return certificates;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GetRejectedCertificates: {ex.Message}");
                return null;
            }
        }

        // GetAcceptedCertificates() - Pulls all Accepted Certificates from the appropriate directory.
        public static IEnumerable<X509Certificate> GetAcceptedCertificates()
        {
            return GetAcceptedCertificates(null);
        }
        /// <summary>
        /// Works the same way as GetRejectedCertificates: it creates the folder if needed, returns
        /// null on any other error, skips a file that is no certificate, and reads only .der and .cer files.
        /// </summary>
        public static IEnumerable<X509Certificate> GetAcceptedCertificates(string path)
        {
            try
            {
                string acceptedPath = string.IsNullOrEmpty(path) ? Path.Combine(GetMqttCertificatesDirectory(), "Accepted") : Path.Combine(path, "Accepted");
                Directory.CreateDirectory(acceptedPath);
                IEnumerable<FileInfo> fileInfos = new DirectoryInfo(acceptedPath).GetFiles().Where(i => i.Extension == ".der" || i.Extension == ".cer");

                var certificates = new List<X509Certificate>();
                foreach (var fileInfo in fileInfos)
                {
                    try { certificates.Add(new X509Certificate(fileInfo.FullName)); }
                    catch (Exception ex) { Console.WriteLine($"GetAcceptedCertificates: {fileInfo.Name}: {ex.Message}"); }
                }
                return certificates;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GetAcceptedCertificates: {ex.Message}");
                return null;
            }
        }
        /// <summary>
        /// Builds the certificate folder under the assembly folder. It is not created here.
        /// </summary>
        public static string GetMqttCertificatesDirectory()
        {
            // Current directory of entry assembly
            string app_dir = GetActiveDirectory();

            // Creates folder for MQTT certificates to be saved
            app_dir = Path.Combine(app_dir, "CertificateStores");
            app_dir = Path.Combine(app_dir, "MqttCertificates");
            return app_dir;
        }
        /// <summary>
        /// Uses the location of this library's assembly, which is not necessarily the entry
        /// program.
        /// </summary>
        public static string GetActiveDirectory()
        {
            string appDirectory;

            // Current directory of entry assembly
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            // Unescapes the URI path so that spaces and other escaped characters in folder names
            // become plain text again.
            string path = Uri.UnescapeDataString(uri.Path);
            appDirectory = Path.GetDirectoryName(path);
            // Adds a Windows separator at the end. Path.Combine accepts a base path that ends with
            // it.
            appDirectory = appDirectory + "\\";
            return appDirectory;
        }

        // MoveToAcceptedCertificates() - assists in pulling Ceritificates out of the "Rejected" directory into the "Accepted" directory.
        public static void MoveToAcceptedCertificates(string rejected_path)
        {
            string fileName = Path.GetFileName(rejected_path);

            string mqttPath = GetMqttCertificatesDirectory();
            string acceptedPath = Path.Combine(mqttPath, "Accepted");
            string accepterFilePath = Path.Combine(acceptedPath, fileName);

            // Move Cert from Rejected to Accepted
            File.Move(rejected_path, accepterFilePath);
        }
    }
}
