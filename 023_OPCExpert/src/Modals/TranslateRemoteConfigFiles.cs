/*
 * Rewrites a server plugin's configuration so that it points at this machine. The user picks a
 * file: an .xml file is loaded as an OPC UA application configuration, and a .config file is
 * opened as an exe configuration. Both routes ask PluginLookup to map the application name to a
 * service name and a service directory. They then build log, certificate-store and setting paths
 * from those two values and the current working directory, and save the file back in place.
 * Relative service directories resolve against the current directory, so the results depend on
 * where the program was started.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Configuration;
using System.IO;
using System.Xml;
using Opc.Ua;
using Opc.Ua.Configuration;
#endregion

namespace OPCExpert.Modals
{
    public partial class TranslateRemoteConfigFiles : Form
    {
        /// <summary>
        /// Holds the most recently chosen file. The status texts in btn_OpenFile_Click read it.
        /// </summary>
        string FilePath = "";
        private bool FolderCheck = false;
        public TranslateRemoteConfigFiles()
        {
            InitializeComponent();
        }

      /// <summary>
      /// Returns false when the ApplicationUri is not the three-part urn:host:name shape, or when
      /// the save fails. Otherwise it rewrites the URI, base addresses, trace path and certificate
      /// subject, plus the certificate store paths when a service directory is known, and returns
      /// true.
      /// </summary>
      private bool UpdateXMLFile(string path)
        {

            System.IO.FileInfo pathinfo = new System.IO.FileInfo(path);
            var configuration = ApplicationConfiguration.LoadWithNoValidation(pathinfo, typeof(ApplicationConfiguration));
            // Exactly three parts are required. For example, "urn:OldHost:OPCExpertUAServer"
            // splits into "urn", "OldHost" and "OPCExpertUAServer". One more colon gives four
            // parts, and the file is rejected.
            var uriarray = configuration.ApplicationUri.Split(new char[] { ':' });
            if (uriarray.Length != 3)
            {
                return false;
            }
  
            var applicationname = uriarray[2];
            var hostname = Dns.GetHostName();
            string servicedirectory = "";
            string servicename = "";

            // PluginLookup lowercases only its own copy of the name, so applicationname keeps its
            // original case for the new URI and the subject name. An unknown name leaves both
            // strings empty.
            PluginLookup(applicationname, ref servicedirectory, ref servicename);

            configuration.ApplicationUri = string.Format("urn:{0}:{1}", hostname, applicationname);
            UpdateBaseAddresses(configuration.ServerConfiguration.BaseAddresses);


            // Path.Combine skips the empty segment. With no matching service, the log therefore
            // goes to "<current dir>\Log Files\UA Plugin Server.txt".
            var logpath = Path.Combine(Directory.GetCurrentDirectory(),"Log Files", servicename, "UA Plugin Server.txt");

            configuration.TraceConfiguration.OutputFilePath = Path.GetFullPath(logpath); 

            // For the name "OPCExpertUAServer" on host "PC1", the subject becomes
            // "CN=OPCExpertUAServer, DC=PC1".
            configuration.SecurityConfiguration.ApplicationCertificate.SubjectName = string.Format("CN={0}, DC={1}",applicationname, hostname);
            
            // Thumbprint and raw data are cleared so that nothing from the previous certificate
            // remains; the new subject name is the only identifying value left.
            configuration.SecurityConfiguration.ApplicationCertificate.Thumbprint = null;

            configuration.SecurityConfiguration.ApplicationCertificate.RawData = null;

            // The Protobuf, IoT and SelvaRo entries in PluginLookup set only a service name. For
            // those, the store paths stay as they were in the file.
            if (!string.IsNullOrWhiteSpace(servicedirectory))
            {

                // Each store path is made absolute, so a relative service directory such as "OPC
                // Expert UA Server" lands under the current directory.
                var machineCertstore = Path.Combine(servicedirectory, "CertificateStores", "MachineDefault");
                machineCertstore = Path.GetFullPath(machineCertstore);

                var machineCertstoreapplications = Path.Combine(servicedirectory, "CertificateStores", "UA Applications");
                machineCertstoreapplications = Path.GetFullPath(machineCertstoreapplications);

                var machineCertstorecertificateauthorities = Path.Combine(servicedirectory, "CertificateStores", "UA Certificate Authorities");
                machineCertstorecertificateauthorities = Path.GetFullPath(machineCertstorecertificateauthorities);

                var machineCertstorerejected = Path.Combine(servicedirectory, "CertificateStores", "RejectedCertificates");
                machineCertstorerejected = Path.GetFullPath(machineCertstorerejected);

                configuration.SecurityConfiguration.ApplicationCertificate.StorePath = machineCertstore;
                configuration.SecurityConfiguration.TrustedPeerCertificates.StorePath = machineCertstoreapplications;
                configuration.SecurityConfiguration.TrustedIssuerCertificates.StorePath = machineCertstorecertificateauthorities;
                configuration.SecurityConfiguration.RejectedCertificateStore.StorePath = machineCertstorerejected;
            }

            // Policies are matched by a case-insensitive "sha" in their URI, so Basic256Sha256 is
            // removed while None, Basic128Rsa15 and Basic256 stay. The ToList copy is needed
            // because removing from the collection while the Where query enumerates it would
            // throw.
            if (Resources.EComputer.isLocalWindowsXP())
            {
                var shaserverpolicies = configuration.ServerConfiguration.SecurityPolicies.Where(s => s.SecurityPolicyUri.ToLower().Contains("sha")).ToList();
                foreach (var item in shaserverpolicies)
                {
                    configuration.ServerConfiguration.SecurityPolicies.Remove(item);
                }
            }



            try
            {
                // Writes over the file the configuration was loaded from.
                configuration.SaveToFile(configuration.SourceFilePath);
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError(string.Format("An error occurred when saving the Xml file to disk: \"{0}\". Error: {1}", configuration.SourceFilePath, ex));
                return false;
            }

            return true;
        }



      /// <summary>
      /// Every address keeps its scheme, port and path, but the host is taken from a default
      /// UriBuilder: host "localhost".
      /// </summary>
      private void UpdateBaseAddresses(StringCollection baseAddresses)
      {
          var oldvalues = new UriBuilder();


        // ToList iterates over a snapshot, so removing from baseAddresses does not break the loop.
        // Each address is removed and re-appended in turn, which keeps the original order: [A, B]
        // becomes [B, A'] and then [A', B'].
        foreach (var item in baseAddresses.ToList())
        {
            var uri = new UriBuilder(item);
            uri.Host = oldvalues.Host;

            baseAddresses.Remove(item);
            baseAddresses.Add(uri.ToString());
        }

      }

      /// <summary>
      /// Opens a .config file through ConfigurationManager and rewrites six appSettings keys from
      /// the service name and directory that PluginLookup finds. A save failure is written to the
      /// log and does not change the returned value.
      /// </summary>
      private bool UpdateConfigurationFile(string execonfigurationfile)
      {
          var appInstance = new ApplicationInstance();

          var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = execonfigurationfile }, ConfigurationUserLevel.None);

          // The lookup key is the whole file name, extension included.
          var applicationname = Path.GetFileName(execonfigurationfile);
          var serviceDirectory = "";
          var servicename = "";

          PluginLookup(applicationname, ref serviceDirectory, ref servicename);

          // The XML configuration path is made absolute. ServiceDirectory and ACLFileLocation, by
          // contrast, are stored as the relative names PluginLookup returns.
          var configurationFile = Path.Combine(serviceDirectory, servicename + ".xml");
          configurationFile = Path.GetFullPath(configurationFile);

          // Each key is removed before it is added, because Add on an existing appSettings key
          // joins the new value to the old one with a comma instead of replacing it.
          config.AppSettings.Settings.Remove("LogFolder");
          config.AppSettings.Settings.Add("LogFolder", Path.Combine(Directory.GetCurrentDirectory(), "Log Files", servicename));

          config.AppSettings.Settings.Remove("ACLFileLocation");
          config.AppSettings.Settings.Add("ACLFileLocation", Path.Combine(serviceDirectory, "AccessControl.xml"));

          // ACLFileLocation is built on the service directory, but the client configuration sits
          // under the current directory, in a folder named after the service.
          var clientconfigpath=Path.Combine(Directory.GetCurrentDirectory(), servicename, "ClientConfiguration.xml");

          config.AppSettings.Settings.Remove("ClientConfiguration");
          config.AppSettings.Settings.Add("ClientConfiguration", clientconfigpath);
          
          config.AppSettings.Settings.Remove("ServiceDirectory");
          config.AppSettings.Settings.Add("ServiceDirectory", serviceDirectory);


          config.AppSettings.Settings.Remove("ConfigurationPath");
          config.AppSettings.Settings.Add("ConfigurationPath", configurationFile);

          // Joins the entries with commas and trims the trailing one: ["OpcExpert"] gives
          // "OpcExpert", and ["A", "B"] would give "A,B," and then "A,B".
          var namespacearray = new List<string> { "OpcExpert" };
          var liststring = "";
          namespacearray.ForEach(l =>
              {
                  liststring = liststring + l + ',';
              });
          liststring = liststring.TrimEnd(',');

          config.AppSettings.Settings.Remove("NamespaceArray");
          config.AppSettings.Settings.Add("NamespaceArray", liststring);

          

          // Save writes back to the mapped file itself.
          try
          {
              config.Save();
          }
          catch (Exception cefex)
          {
              Debugging.LogTrace.WriteError("The configuration file could not be saved: " + execonfigurationfile);
              Debugging.LogTrace.WriteError("The error: "+ cefex.ToString());
          }

          return true;
      }






            /// <summary>
            /// Lowercases the name and compares it with each known service name, stripped of spaces
            /// and lowercased. For example, "opcexpertmodbusslaveuaserver" matches "OPC Expert
            /// Modbus Slave UA Server". The first match sets serviceName. In seven of the ten
            /// entries it also sets a serviceDirectory, which may differ from the service name:
            /// Modbus Slave maps to "OPC Expert Modbus Slave Server". With no match, both ref
            /// values keep what the caller passed in.
            /// </summary>
            private void PluginLookup(string aplicationName, ref string serviceDirectory, ref string serviceName)
            {
                aplicationName = aplicationName.ToLower();
                if (aplicationName == "OPC Expert Simulation Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "OPC Expert Simulation Server";
                    serviceDirectory = "OPC Expert Simulation Server";
                }
                else if (aplicationName == "OPC Expert PerfMon Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "OPC Expert PerfMon Server";
                    serviceDirectory = "OPC Expert PerfMon Server";
                }
                else if (aplicationName == "OPC Expert UA Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = serviceDirectory = "OPC Expert UA Server";
                }
                else if (aplicationName == "OPC Expert Protobuf UA Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "OPC Expert Protobuf UA Server";
                }
                else if (aplicationName == "OPC Expert IoT UA Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "OPC Expert IoT UA Server";
                }
                else if (aplicationName == "OPC Expert Rest API UA Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "OPC Expert Rest API UA Server";
                    serviceDirectory = "OPC Expert Rest API Server";
                }
                else if (aplicationName == "SelvaRo OPC UA Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "SelvaRo OPC UA Server";
                }
                else if (aplicationName == "OPC Expert Modbus Slave UA Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "OPC Expert Modbus Slave UA Server";
                    serviceDirectory = "OPC Expert Modbus Slave Server";
                }
                else if (aplicationName == "OPC Expert Modbus Master UA Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "OPC Expert Modbus Master UA Server";
                    serviceDirectory = "OPC Expert Modbus Master Server";
                }
                else if (aplicationName == "OPC Expert MQTT Publisher UA Server".Replace(" ", string.Empty).ToLower())
                {
                    serviceName = "OPC Expert MQTT Publisher UA Server";
                    serviceDirectory = "OPC Expert MQTT Publisher Server";
                }
            }

        private void btn_OpenFile_Click(object sender, EventArgs e)
        {
            try
            {
                // Only .xml and .config files are offered. The extension is then compared
                // case-sensitively, so a name ending in ".XML" matches neither branch, and the
                // only effect is that the progress bar is hidden again.
                using (OpenFileDialog openFileDialog = new OpenFileDialog() { Filter = "XML, XML Configuration File|*.xml;*.config" })
                {
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        lbl_Update.Text = "Reconfigering file " + FilePath;
                        pbr_progress.Visible = true;

                        FilePath = openFileDialog.FileName;

                        if (System.IO.File.Exists(FilePath) && (System.IO.Path.GetExtension(FilePath) == ".xml"))
                        {
                            if (UpdateXMLFile(FilePath))
                            {
                                lbl_Update.Text = "Reconfigered file " + FilePath;
                            }
                            else
                            {
                                lbl_Update.Text = "Given XML File was not a plugin configuration file.";
                            }
                        }
                        else if (System.IO.Path.GetExtension(FilePath) == ".config")
                        {
                            if (UpdateConfigurationFile(FilePath))
                            {
                                lbl_Update.Text = "Reconfigered file " + FilePath;
                            }
                            else
                            {
                                lbl_Update.Text = "Given XML File was not a plugin configuration file.";
                            }
                        }
                        pbr_progress.Visible = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from loading, parsing or saving lands here and is reported against
                // the chosen path.
                lbl_Update.Text = "Failed to open file " + FilePath;
                pbr_progress.Visible = false;

            }
        }

        private void btn_OpenFolder_Click(object sender, EventArgs e)
        {
        }
    }
}
