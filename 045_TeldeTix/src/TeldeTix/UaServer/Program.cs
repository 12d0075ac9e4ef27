using System;
using System.Linq;
using System.Windows.Forms;
using Opc.Ua.Configuration;
using Opc.Ua;
using System.Configuration;
using System.IO;
using PlugIn;
using TeldeTix.UaServer.Properties;
using System.Reflection;
using Opc.Ua.Server.Controls;
using System.Xml;
namespace TeldeTix.UaServer
{
    static class Program
    {
        /// <summary>
        /// Serializes assembly resolution so concurrent resolve requests do not create the plugins
        /// folder or load the same file twice.
        /// </summary>
        static object m_resolvelock=new object();
        /// <summary>
        /// The path to the plugins folder.
        /// </summary>
        /// <remarks>
        /// The path of this property is specified in the application configuration file.
        /// </remarks>
       
        public static string PluginsFolder => Path.IsPathRooted(PluginsFolderAppSetting) ? PluginsFolderAppSetting : Path.Combine(ExeLocation, PluginsFolderAppSetting);
        /// <summary>
        /// Reads the plugins folder entry from the application configuration file; a relative value
        /// is combined with the executable folder by PluginsFolder.
        /// </summary>
        private static string PluginsFolderAppSetting => ConfigurationManager.AppSettings[ConfigurationSetting.PluginsFolder.ToString()];
        /// <summary>
        /// Returns the folder where the executable is located.
        /// </summary>
        private static string ExeLocation
        {
            get
            {
                // CodeBase is a file URI, so spaces and other characters arrive escaped and must
                // be unescaped before being treated as a file path.
                Uri uri = new Uri(Assembly.GetEntryAssembly().CodeBase);
                UriBuilder uriBuilder = new UriBuilder(uri);
                string path = Uri.UnescapeDataString(uriBuilder.Path);
                return Path.GetDirectoryName(path);
            }

        }



        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            UAPluginApplicationInstance application = new UAPluginApplicationInstance();
            application.ApplicationType = ApplicationType.Server;
            application.ConfigSectionName = @"TeldeTix.UA.PluginServer";
            try
            {
                
                
                // Installing needs administrator rights; when run interactively without elevation
                // the user is told how to retry and nothing further happens.
                if (Environment.GetCommandLineArgs().Any(arg => arg?.ToLower() == "/install"))
                {
                    if (!IsElevated && Environment.UserInteractive)
                    {
                        MessageBox.Show("Right-click and select 'run as Administrator'", "Administrator permissions are required.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                
                // process the command line
                    if (application.ProcessCommandLine())
                    {
                        // A handled command line such as install or uninstall ends the program
                        // here, before any configuration file is checked or created.
                        return;
                    }
           

                // check if running as a service.
                CheckForConfigurationFiles(application);

                // The configuration files must exist before this branch, because a service cannot
                // show dialogs or be restarted by the user to pick up an extracted config.
                if (!Environment.UserInteractive)
                {
                    // As a service the server is started without the interactive certificate check
                    // and without the form.
                    application.StartAsService(new ExpertUAPluginServer());
                    return;
                }  

              

                    // load the application configuration.
                    application.LoadApplicationConfiguration(false);

                    // check the application certificate.
                    application.CheckApplicationInstanceCertificate(false, 2048);

                    // create the  server.
                    ExpertUAPluginServer server = new ExpertUAPluginServer();

                    // start the server.
                    application.Start(server);

                    // run the application interactively.
                    Application.Run(new ServerForm(application));

                
            }
            catch (Exception e)
            {
                // Any startup failure, including a missing or invalid configuration, ends in this
                // dialog instead of an unhandled crash.
                ExceptionDlg.Show(application.ApplicationName, e);
            }
        }
        static bool IsElevated
        {
            get { return new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator); }
        }

        /// <summary>
        /// Ensures the .exe.config exists next to the executable; when it is missing it is
        /// extracted from resources and the process restarts so ConfigurationManager reads it.
        /// </summary>
        static void CheckForConfigurationFiles(ApplicationInstance theapp)
        {


            ApplicationConfiguration configuration = null;
            //try to find the InstalledLocation
            //1. try to find a configfile in the application path
                //ExeConfiguration contains and writes to the currentconfigfile.
                
                try
                {
                    // HasFile is false when no .exe.config sits next to the executable.
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    if (!config.HasFile)
                    {
                        ExtractResource(Path.GetFileName(Assembly.GetExecutingAssembly().Location) + ".config", Assembly.GetExecutingAssembly().Location + ".config");//Put the config file in the appropriate directory
                      

                        //restart application to reload configuration
                        Application.Restart();
                        // Exits this instance right after the restart request so two copies do not
                        // run with different configurations.
                        Environment.Exit(0);
                    }
                }
                catch (Opc.Ua.ServiceResultException sre)
                {
                    // This status code alone is swallowed; every other service error is rethrown.
                    if (sre.StatusCode == (uint) 0x80890000)
                    {

                    }
                    else
                    {
                        throw sre;
                    }
                }

        
            // configuration is never assigned above, so this check always runs.
            if (configuration==null)
            {

                // The XML configuration path comes from the named section of the .exe.config,
                // which is why that file has to exist first.
                string configfilepath1 = ApplicationConfiguration.GetFilePathFromAppConfig(theapp.ConfigSectionName);


                //Problems could rise if the exe file is moved and the custom "OPC Expert UA Server.Xml" isn't in the right folder
               
                if (!File.Exists(configfilepath1))
                {

                    // Only warns when a desktop is available; as a service the missing file is
                    // reported later when loading fails.
                    if (Environment.UserInteractive)
                    {
                        MessageBox.Show("The filepath doesn't exist!" + Path.Combine(Directory.GetCurrentDirectory(), configfilepath1));
                    }
                  

                  
                }

             

            }



        }












        /// <summary>
        /// Extract Xml files that can't be found on the configuration path of the service/executable
        /// Show a message in case the extracted file can't be written
        /// </summary>
        /// <param name="resourcename">Resource file name that is embedded in the assembly</param>
        /// <param name="filename">Filename on the storage</param>
        private static void ExtractResource(string resourcename, string filename)
        {
           
            
            // The resource name is the assembly's default namespace followed by the file name, so
            // renaming either the namespace or the embedded file breaks the lookup.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TeldeTix.UAServer." + resourcename))
            using (StreamReader reader = new StreamReader(stream))
            {
                string result = reader.ReadToEnd();

                    try
                    {
                        File.WriteAllText(filename, result);
                }
                    catch (Exception ex)
                    {
                        // A write failure is shown to the user and then rethrown, so the caller
                        // does not go on to restart.
                        MessageBox.Show("OPC Expert UA Server could not create a configuration file." + Environment.NewLine + Environment.NewLine + "Windows says:" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + @"OPC Expert UA Server must be able to create a configuration file to execute properly." + Environment.NewLine + @"Ensure OPC Expert UA Server has proper read/write access to the """ + Assembly.GetExecutingAssembly().Location.Replace(@"\OPC Expert UA Server.exe", "") + @""" folder.", "OPC Expert UA Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        throw;
                    }
            }

        }
        /// <summary>
        /// Resolves .NET references 
        /// </summary>
        private static Assembly ResolveResourcesFromFolder(object sender, ResolveEventArgs args)
        {
            // Turns a full assembly name such as "Name, Version=..., Culture=..." into just
            // "Name", or strips ".dll" from a bare file name.
            string resourceName = "";
            lock (m_resolvelock)
            {
                resourceName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
                // Returning null for serializer assemblies lets the runtime fall back to
                // generating them instead of searching the plugins folder.
                if (resourceName.Contains("XmlSerializers")) return null;

                // The plugins folder is created on first use so a fresh install does not fail
                // here.
                if (!Directory.Exists(PluginsFolder))
                    Directory.CreateDirectory(PluginsFolder);
                //Find the DLL somewhere/

                string filename = "";



                if (File.Exists(PluginsFolder + "/" + resourceName + ".dll"))
                {
                    filename = PluginsFolder + "/" + resourceName + ".dll";

                }
                else
                {
                    // A missing DLL leaves filename empty, so the LoadFrom call below throws
                    // rather than returning null.
                    Console.WriteLine("Cannot find dll: " + resourceName);
                }

                // use filename as usefull reference to load it
                return Assembly.LoadFrom(filename);
            }
        }

    }
}
