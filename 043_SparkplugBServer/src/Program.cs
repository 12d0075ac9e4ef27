/*
 * Starts the Windows Forms app and, from the static constructor, registers an assembly resolver
 * that loads missing DLLs from the entry assembly's folder. When a DLL is not on disk, the
 * resolver writes a copy from the embedded Properties.Resources into that folder before loading
 * it. The path runs from CurrentDomain_AssemblyResolve through ExtractResource(name, file), which
 * gets the bytes from ExtractResource(name), writes them, and hands the full path to
 * Assembly.LoadFrom.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace SparkplugBServer
{
    static class Program
    {
        /// <summary>
        /// Turns the entry assembly's CodeBase URI into a local path and returns the folder that
        /// holds it; a bare root is returned unchanged because Path.GetDirectoryName would give
        /// null for it.
        /// </summary>
        private static string ExpertLocation
        {
            get
            {
                string codeBase = System.Reflection.Assembly.GetEntryAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                if (Path.GetPathRoot(path) == path) return path;
                return Path.GetDirectoryName(path);
            }
        }

        public static string ResourceFolder;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SparkplugBServer(args));
        }

        /// <summary>
        /// A static constructor runs before Main, so the handler is in place before the form's
        /// dependencies are first resolved.
        /// </summary>
        static Program()
        {
            ResourceFolder = ExpertLocation;
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string fileName = "";
            if (args.Name.Contains(","))
                fileName = args.Name.Substring(0, args.Name.IndexOf(','));
            else
                fileName = args.Name.Replace(".dll","");
            // Returning null for satellite resource and XmlSerializers assemblies lets the runtime
            // carry on with its own fallback instead of failing here.
            if (fileName.Contains("resources"))
            {
                return null;
            }
            if (fileName.Contains("XmlSerializers")) return null;
            if (!Directory.Exists(ResourceFolder)) Directory.CreateDirectory(ResourceFolder);

            string fullPath = "";
            // A DLL already in the folder is used in preference to the embedded copy.
            if (File.Exists(ResourceFolder + "/" + fileName + ".dll"))
            {
                fullPath = ResourceFolder + "/" + fileName + ".dll";
            }
            else
            {
                var bKey = fileName;
                // The resource key swaps dots and spaces for underscores ("Foo.Bar" gives
                // "Foo_Bar"), while the file written keeps the original name.
                fileName = fileName.Replace(".", "_");
                fileName = fileName.Replace(" ", "_");
                fullPath = ExtractResource(fileName, ResourceFolder + "/" + bKey + ".dll");
            }

            if (fullPath == null) return null;
            return System.Reflection.Assembly.LoadFrom(fullPath);
        }
        public static string ExtractResource(String sResourceName, String sfilename)
        {
            byte[] sResource = ExtractResource(sResourceName);
            if (sResource == null) return null;
            try
            {
                File.WriteAllBytes(sfilename, sResource);
            }
            catch(IOException)
            {
                //This occurs when multiple apps access the same file
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred trying to write the " + sResourceName + " to the file called: " + sfilename + ex.ToString());
                return null;
            }

            // After an IOException or UnauthorizedAccessException the path is still returned, so
            // LoadFrom uses whatever file is already there.
            return Path.GetFullPath(sfilename);
        }

        public static byte[] ExtractResource(String sResourceName)
        {
            byte[] tempBytes = null;

            ResourceManager resources = new ResourceManager(typeof(Program).Namespace + ".Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
            if (sResourceName == "OPC_Expert_SparkplugB_Server_resources") return null;
            
            try
            {
                // A resource that is not a byte array throws InvalidCastException here, which the
                // general handler reports.
                tempBytes = (byte[])resources.GetObject(sResourceName);
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                return null;
            }
            catch(Exception)
            {
                MessageBox.Show("Error occurred trying to find the embedded resource " + sResourceName + " Check the log file for more information.");
                return null;
            }
            // An empty resource is treated the same as a missing one.
            if (tempBytes == null || tempBytes.Length == 0)
            {
                return null;
            }
           
            return tempBytes;
        }
    }
   
}
