/*
 * Wraps an openssl.exe in an "Expert Resources\OpenSSL" folder beside the entry assembly to build
 * PKCS#12 (.pfx) files from certificate and key files, and to pull the unencrypted private key out
 * of a .pfx into a .pem. Each method quotes its paths through EscapeArgument, runs the tool
 * synchronously and waits for it to exit. The PFX builders report failure by returning the
 * exception message, or null when openssl.exe is absent.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CommonInterfaces
{
    public class OpenSsl
    {
        /// <summary>
        /// These fields initialize in textual order, so each path must stay declared after the one
        /// it is built from.
        /// </summary>
        public static string ResourceFolder = Path.Combine(ExpertLocation, "Expert Resources");
        public static string OpenSslFolder = Path.Combine(ResourceFolder, "OpenSSL");
        public static string OpenSslFilePath = Path.Combine(OpenSslFolder, "openssl.exe");

        private static string ExpertLocation
        {
            get
            {
                string codeBase = Assembly.GetEntryAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // Path.GetDirectoryName returns null for a root, so a root is returned as is.
                if (Path.GetPathRoot(path) == path)
                    return path;
                return Path.GetDirectoryName(path);
            }
        }

        private static string EscapeArgument(string value)
        {
            if (value == null)
                return "";
            // Doubles any backslashes before a quote and escapes the quote itself, so a\"b becomes
            // a\\\"b.
            value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Doubles trailing backslashes so the caller's closing quote stays a delimiter:
            // C:\dir\ becomes C:\dir\\.
            return Regex.Replace(value, @"(\\+)$", @"$1$1");
        }

        public static string CreatePfxFile(string output_filename, string device_certificate, string private_key)
        {
            try
            {
                string open_ssl = OpenSslFilePath;
                if (!output_filename.EndsWith(".pfx"))
                {
                    output_filename += ".pfx";
                }
                // A relative name is placed in OpenSslFolder; Path.Combine returns an absolute
                // name unchanged.
                string output_path = Path.Combine(OpenSslFolder, output_filename);

                // The bare "pass:" gives the .pfx an empty export password.
                string arguments = @"pkcs12 -inkey """ + EscapeArgument(private_key) + @""" -in """ + EscapeArgument(device_certificate) + @""" -export -out """ + EscapeArgument(output_path) + @""" -passout pass:";

                if (File.Exists(open_ssl))
                {
                    Process.Start(open_ssl, arguments).WaitForExit();
                    // Returns the path once the process exits, whatever its exit code.
                    return output_path;
                }
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        public static string CreatePfxFile(string output_filename, string device_certificate, string private_key, string ca_certificate)
        {
            // Delegates with an empty password.
            return CreatePfxFile(output_filename, device_certificate, private_key, ca_certificate, "");
        }

        public static string CreatePfxFile(string output_filename, string device_certificate, string private_key, string ca_certificate, string password)
        {
            try
            {
                string open_ssl = OpenSslFilePath;
                if (!output_filename.EndsWith(".pfx"))
                {
                    output_filename += ".pfx";
                }
                string output_path = Path.Combine(OpenSslFolder, output_filename);

                string arguments = string.Format(@"pkcs12 -export -out ""{0}"" -inkey ""{1}"" -in ""{2}"" -certfile ""{3}"" -passout ""pass:{4}""", EscapeArgument(output_path), EscapeArgument(private_key), EscapeArgument(device_certificate), EscapeArgument(ca_certificate), EscapeArgument(password));

                if (File.Exists(open_ssl))
                {
                    Process.Start(open_ssl, arguments).WaitForExit();
                    return output_path;
                }
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        public static bool CreatePemFile(string pfx, string output_path)
        {
            string open_ssl = OpenSslFilePath;
            if (!output_path.EndsWith(".pem"))
            {
                output_path += ".pem";
            }
            // -nocerts -nodes writes only the private key, unencrypted.
            string arguments = @"pkcs12 -in """ + EscapeArgument(pfx) + @""" -nocerts -nodes -out """ + EscapeArgument(output_path) + @"""";

            if (File.Exists(open_ssl))
            {
                Process.Start(open_ssl, arguments).WaitForExit();
            }
            // Success is judged by the output file existing. This method has no try/catch, so
            // exceptions reach the caller.
            return File.Exists(output_path);
        }
    }
}
