/*
 * Loads the server's XML configuration from the path named in the app config and repairs it for
 * the machine it runs on. When the first base address names neither this computer nor one of its
 * IPv4 addresses, its host is replaced with the local host name. When the certificate stores or
 * the trace file lie outside the executable's folder, they are re-rooted there using the relative
 * paths from an embedded default configuration. The file is written back only if one of these
 * checks changed something, and the loaded configuration is returned either way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Opc.Ua;
using Opc.Ua.Configuration;
using System.Xml;
using System.Runtime.Serialization;
namespace TeldeTix.UaServer
{
    /// <summary>
    /// An Application Instance
    /// </summary>
    public class UAPluginApplicationInstance: Opc.Ua.Configuration.ApplicationInstance
    {
        /// <summary>
        /// Returns the folder where the executable is located.
        /// </summary>
        private static string ExeLocation
        {
            get
            {
                // Turns the entry assembly's file URI into a local path, restoring escaped
                // characters such as %20, and returns its directory.
                Uri uri = new Uri(Assembly.GetEntryAssembly().CodeBase);
                UriBuilder uriBuilder = new UriBuilder(uri);
                string path = Uri.UnescapeDataString(uriBuilder.Path);
                return Path.GetDirectoryName(path);
            }

        }

        /// <summary>
        /// Checks the validity of some of the elements of the application configuration. Returns the checked configuration
        /// </summary>
        public ApplicationConfiguration CheckFilePathsandHostname()
        {
            //repair the filepath and hostnames if they don't line up with this machine

            bool boolconfigfileneededchanges = false;
            string configfilepath1 = ApplicationConfiguration.GetFilePathFromAppConfig(this.ConfigSectionName);
            // Reading without validation lets a file whose paths suit another machine still load
            // so it can be repaired.
            ApplicationConfiguration config = ApplicationConfiguration.LoadWithNoValidation(new FileInfo(configfilepath1), typeof(ApplicationConfiguration));
            // Only the first base address is checked; an empty list gives null, which skips the
            // host repair.
            string hostname = config.ServerConfiguration.BaseAddresses.FirstOrDefault();
            string computerhostname = Dns.GetHostName();
            if (!String.IsNullOrEmpty(hostname))
            {

                    var urlbuilder = new UriBuilder(hostname);
                    IPAddress theip=null;
                    // The TryParse result is ignored; when the host is a name rather than an
                    // address, theip stays null and only the name comparison below applies.
                    IPAddress.TryParse(urlbuilder.Host, out theip);

                    bool ipmatchesthis = false;

                    if (theip != null)
                    {
                        // Only IPv4 addresses of this machine are compared, so an IPv6 literal in
                        // the base address never counts as a match.
                        var host = Dns.GetHostEntry(computerhostname);
                        foreach (var ip in host.AddressList.Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
                        {
                            if (theip.ToString() == ip.ToString()) ipmatchesthis = true;
                        }
                    }


                    if (urlbuilder.Host.ToLower() != computerhostname.ToLower() && !ipmatchesthis)
                    {

                        urlbuilder.Host = computerhostname;

                        // Remove then Add moves the rewritten address to the end of the list, so
                        // if other base addresses exist it is no longer first.
                        config.ServerConfiguration.BaseAddresses.Remove(hostname);
                        config.ServerConfiguration.BaseAddresses.Add(urlbuilder.ToString());


                     
                    
                    boolconfigfileneededchanges = true;
                }
            }
              

            // The embedded default configuration is found by name suffix, first in the entry
            // assembly and then in the executing assembly.
            string configresourcename= Assembly.GetEntryAssembly().GetManifestResourceNames().FirstOrDefault(s => s.EndsWith("OPC Expert UA Server.xml"));
            Stream stream;
            if (String.IsNullOrEmpty(configresourcename))
            {
                configresourcename = Assembly.GetExecutingAssembly().GetManifestResourceNames().FirstOrDefault(s => s.EndsWith("OPC Expert UA Server.xml"));
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(configresourcename);
            }
            else
            {
                stream = Assembly.GetEntryAssembly().GetManifestResourceStream(configresourcename);
            }

            ApplicationConfiguration defaultconfig;
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                // Prohibit makes the reader throw if the embedded XML contains a DTD.
                reader.DtdProcessing = DtdProcessing.Prohibit;

                DataContractSerializer serializer = new DataContractSerializer(typeof(ApplicationConfiguration));
                defaultconfig = (ApplicationConfiguration)serializer.ReadObject(reader, false);
            }
    

            //Check the pki folder
            if (!config.SecurityConfiguration.ApplicationCertificate.StorePath.StartsWith(ExeLocation))
            {
                //reset the filepaths if the exe file is
                config.SecurityConfiguration.RejectedCertificateStore.StorePath = Path.Combine(ExeLocation, defaultconfig.SecurityConfiguration.RejectedCertificateStore.StorePath);
                // Only the application certificate path is tested above, but all four stores are
                // reset together. A relative default path P becomes ExeLocation combined with P; a
                // rooted default is returned unchanged by Path.Combine.
                config.SecurityConfiguration.ApplicationCertificate.StorePath = Path.Combine(ExeLocation, defaultconfig.SecurityConfiguration.ApplicationCertificate.StorePath);
                config.SecurityConfiguration.TrustedPeerCertificates.StorePath = Path.Combine(ExeLocation, defaultconfig.SecurityConfiguration.TrustedPeerCertificates.StorePath);
                config.SecurityConfiguration.TrustedIssuerCertificates.StorePath = Path.Combine(ExeLocation, defaultconfig.SecurityConfiguration.TrustedIssuerCertificates.StorePath);
                // Clearing these stops the old thumbprint and raw data from pinning the
                // certificate found under the previous path.
                config.SecurityConfiguration.ApplicationCertificate.Thumbprint = null;
                config.SecurityConfiguration.ApplicationCertificate.RawData = null;
                boolconfigfileneededchanges = true;
            }

            //check log file path
            if (!config.TraceConfiguration.OutputFilePath.StartsWith(ExeLocation))
            {
                //reset the filepaths if the exe file is

                config.TraceConfiguration.OutputFilePath = Path.Combine(ExeLocation, defaultconfig.TraceConfiguration.OutputFilePath);
                boolconfigfileneededchanges = true;
            }








                // The file is rewritten only when a check changed something, and it goes back to
                // the same file it was loaded from.
                if (boolconfigfileneededchanges)
            {
                string sourcefilepath = config.SourceFilePath;
                config.SaveToFile(sourcefilepath);
               
            }


            // The in-memory changes are returned even if no save was needed.
            return config;
            
        }
    }

}
