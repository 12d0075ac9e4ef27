/*
 * Keeps a file-based allow and deny list for server certificates in a folder next to the running
 * assembly, with "Accepted" and "Rejected" subfolders that hold DER files named by certificate
 * hash. AccessControlList checks the rejected files first and then the accepted ones, and files
 * any certificate found in neither as rejected. AcceptCertificate and RejectCertificate write
 * these files, and MoveToAcceptedCertificates promotes a rejected file by path. Both lists are
 * read from disk again on every check, so a file moved by hand takes effect on the next TLS
 * handshake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Resources
{
    public class CertificateAccessControl
    {
		/// <summary>
		/// Certificates are matched by hash string, so the rejected list wins when the same
		/// certificate sits in both folders. A certificate seen for the first time always returns
		/// false, because it is written to Rejected and then refused.
		/// </summary>
		public static bool AccessControlList(X509Certificate certificate)
        {
			if (GetRejectedCertificates().Where(c => c.GetCertHashString() == certificate.GetCertHashString()).Any())
				return false;
			if (GetAcceptedCertificates().Where(c => c.GetCertHashString() == certificate.GetCertHashString()).Any())
				return true;


			// Once this file exists, later calls for the same certificate stop at the rejected
			// check above and return false without writing again.
			RejectCertificate(certificate);
			// Action: not implementing an acceptable certificates list, however you can choose to accept
			// the certificate outside the context of this function and then move the certificate to the
			// accepted directory to allow to TLS connnection to be established

			return false;

		}
		

		public static void AcceptCertificate(X509Certificate certificate)
        {
			// CreateDirectory does nothing when the folder already exists, so the first call on a
			// fresh install still works.
			var root = Path.Combine(GetMqttCertificatesDirectory(), "Accepted");
		    Directory.CreateDirectory(root);
			// Naming the file by hash means accepting the same certificate again overwrites one
			// file instead of adding a duplicate.
			string cert_name = $"{certificate.GetCertHashString()}.der";
			string filePath = Path.Combine(root, cert_name);
			
			// Export with X509ContentType.Cert writes only the public certificate in DER form,
			// with no private key.
			File.WriteAllBytes(filePath, certificate.Export(X509ContentType.Cert));
		}
	

		public static string RejectCertificate(X509Certificate certificate)
		{
			var root = Path.Combine(GetMqttCertificatesDirectory(), "Rejected");
			Directory.CreateDirectory(root);
			string cert_name = $"{certificate.GetCertHashString()}.der";
			string filePath = Path.Combine(root, cert_name);
			File.WriteAllBytes(filePath, certificate.Export(X509ContentType.Cert));
			// The returned path is what MoveToAcceptedCertificates expects as its argument.
			return filePath;
		}

		/// <summary>
		/// A file that does not read as a certificate is skipped. Returns null rather than an
		/// empty list when the folder cannot be read, so callers that enumerate the result throw.
		/// </summary>
		public static IEnumerable<X509Certificate> GetRejectedCertificates()
        {
            try
            {
				var root = Path.Combine(GetMqttCertificatesDirectory(), "Rejected");
				Directory.CreateDirectory(root);

				// Extension includes the dot and the comparison is case-sensitive, so a file
				// ending in ".DER" is not loaded.
				var files =
				from file in new DirectoryInfo(root).GetFiles()
				where file.Extension == ".der" || file.Extension == ".cer"
				select file;
				List<X509Certificate> certs = new List<X509Certificate>();  
				foreach(var f in files)
                {
					try { certs.Add(new X509Certificate(f.FullName)); }
					catch (Exception e) { Console.WriteLine("MqttNetworkStream: GetRejectedCertificates: " + f.Name + ": " + e.Message); }
                }
				return certs;
			}
            catch (Exception e)
            {
				Console.WriteLine("MqttNetworkStream: GetRejectedCertificates: " + e.Message);

			}

			return null;
		}

		/// <summary>
		/// Same as GetRejectedCertificates but over the Accepted folder, including the null result
		/// when the folder cannot be read.
		/// </summary>
		public static IEnumerable<X509Certificate> GetAcceptedCertificates()
		{
			try
			{
				var root = Path.Combine(GetMqttCertificatesDirectory(), "Accepted");
				Directory.CreateDirectory(root);

				var files =
				from file in new DirectoryInfo(root).GetFiles()
				where file.Extension == ".der" || file.Extension == ".cer"
				select file;

				List<X509Certificate> certs = new List<X509Certificate>();
				foreach (var f in files)
				{
					try { certs.Add(new X509Certificate(f.FullName)); }
					catch (Exception e) { Console.WriteLine("MqttNetworkStream: GetAcceptedCertificates: " + f.Name + ": " + e.Message); }
				}
				return certs;
			}
			catch (Exception e)
			{
				Console.WriteLine("MqttNetworkStream: GetAcceptedCertificates: " + e.Message);

			}

			return null;
		}

		/// <summary>
		/// With the assembly in C:\App this yields C:\App\CertificateStores\MqttCertificates.
		/// </summary>
		public static string GetMqttCertificatesDirectory()
        {
			var path = GetActiveDirectory();
			path = Path.Combine(path, "CertificateStores");
			path = Path.Combine(path, "MqttCertificates");
			return path;

		}
		public static string GetActiveDirectory()
		{
			// CodeBase is a file URI; UriBuilder.Path gives its escaped path and
			// UnescapeDataString turns sequences such as %20 back into spaces before the folder is
			// taken.
			var assemblyName = Assembly.GetExecutingAssembly().CodeBase;
			UriBuilder uri = new UriBuilder(assemblyName);
			string assemblyName1 = Uri.UnescapeDataString(uri.Path);

			string folder = Path.GetDirectoryName(assemblyName1);
			string folder1 = folder + "\\";
			return folder1;
		}
		/// <summary>
		/// File.Move throws when the Accepted folder has not been created yet or a file of the same
		/// name is already there; this method does not create the folder.
		/// </summary>
		public static void MoveToAcceptedCertificates(string rejected_path)
        {
			string name = Path.GetFileName(rejected_path);
			string dirPath = Path.Combine(GetMqttCertificatesDirectory(), "Accepted");
			string accepted = Path.Combine(dirPath, name);
			File.Move(rejected_path,accepted);
			
        }


	}

}
