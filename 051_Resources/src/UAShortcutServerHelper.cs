/*
 * Static helpers that set up "shortcut" OPC UA servers. They build service names that are valid as
 * file names, move a server URL onto this machine and a free port, and turn the Sparkplug B
 * "_Properties" items published under a browsed branch into a ServerInfo. They also create a
 * UAServerManager from a name, URL and ServerInfo, and write its configuration file into the
 * service directory. The helpers share no state; callers chain them, for example by building a
 * ServerInfo, then a manager, then its configuration file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using static CommonInterfaces.Utilities;
using CommonInterfaces;
using System.IO;
using Expert_Server_Configuration;
using Debugging;

namespace Resources
{
    public class UAShortcutServerHelper
    {
        /// <summary>
        /// Marker removed from prog IDs, e.g. "Vendor.Server.DA" becomes "Vendor.Server".
        /// </summary>
        const string progID_da_indicator = ".DA";
        /// <summary>
        /// Marker removed from service names together with both of its spaces, e.g. "Foo DA Server"
        /// becomes "FooServer".
        /// </summary>
        const string da_indicator = " DA ";

        public static string GetUAServiceName(string service_name)
        {
            return service_name.Replace(da_indicator, string.Empty);
        }

        public static string GetUAProgID(string service_name)
        {
            return service_name.Replace(progID_da_indicator, string.Empty); 
        }

        /// <summary>
        /// Probes upward from the given port and returns the first one reported free, e.g. 4840
        /// busy and 4841 free returns 4841.
        /// </summary>
        public static int GetShortcutServerPort(int port)
        {
            List<PortInformation> information;
            while (!PortInformation.CheckPortAvailability(port, out information))
            {
                port++;
            }
            return port;
      }

      /// <summary>
      /// Starts at 58900 and moves up while any existing manager's URL text contains the candidate
      /// number as a substring. The match is textual, not a parsed port.
      /// </summary>
      public static int GetShortcutServerPort(Dictionary<string, UAServerManager> services)
      {
         int port = 58900;
         List<PortInformation> information;

         while (services.Values.Where(
                     i => i.ServerCreator.ServerURL.ToString().Contains(port.ToString())
                 ).Any())
         {
            port++;
            // When the next candidate is occupied, the single-port overload jumps ahead to a free
            // port, and the while condition then checks that port against the managers again.
            if (!PortInformation.CheckPortAvailability(port, out information))
            {
               foreach (var info in information)
               {
               }
               port = GetShortcutServerPort(port);
            }
         }
         return port;
      }


        /// <summary>
        /// Moves the URL onto the local machine by its name.
        /// </summary>
        public static string LocalizeProgID(string prog_id)
        {
            return LocalizeProgID(prog_id, Environment.MachineName);
        }

      /// <summary>
      /// Shortcut Servers need localized URL's. This method will check if the prog_id is an actual url and changes the 
      /// computer name to the local machine.
      /// </summary>
      public static string LocalizeProgID(string prog_id, string computer)
        {
            // Only absolute, well-formed URIs are rewritten; COM-style prog IDs are returned
            // unchanged. The host becomes the given computer, the path and query are dropped, and
            // the port becomes the first free one at or above the original.
            if (Uri.IsWellFormedUriString(prog_id, UriKind.Absolute))
            {
                UriBuilder builder = new UriBuilder(prog_id);
                builder.Host = computer;
                builder.Path = string.Empty;
                builder.Query = string.Empty;
                builder.Port = GetShortcutServerPort(builder.Port);
                prog_id = builder.ToString();
            }
            return prog_id;
        }

        /// <summary>
        /// Browses the branch, then its "_Properties" child, reads the Description, Url, Type and
        /// ProgID items, and maps Type onto a server type. It returns false when the branch is
        /// null, when either browse finds nothing, when the child is absent or when the description
        /// is empty. Any exception is logged and also gives false.
        /// </summary>
        public static bool CreateSparkplugBServerInfo(EBranch branch, out ServerInfo information)
        {
            information = new ServerInfo();
            try
            {
                if (branch == null) return false;

                // Branches is read right after this call, so the browse has to run first.
                branch.Browse();

                if (branch.Branches.Count == 0) return false;

                string sparkplugb_path = string.Concat(branch.BrowsePath, MQTT_Library.MQTT.TopicSeparator, "_Properties");
                // Child branches are looked up by their node id in namespace 2; the item ids below
                // use the same path plus the topic separator and the property name.
                string full_path = string.Format("ns={0};s={1}", 2, sparkplugb_path);
                if (!branch.Branches.TryGetValue(full_path ,out var property_branch))
                {
                    return false;
                }

                property_branch.Browse();

                if (property_branch.Items.Count == 0) return false;


                string item_id = string.Format("ns={0};s={1}{2}", 2, sparkplugb_path, MQTT_Library.MQTT.TopicSeparator);

                var description_item = property_branch.Items[string.Concat(item_id, "Description")];
                var url_item = property_branch.Items[string.Concat(item_id, "Url")];
                var type_item = property_branch.Items[string.Concat(item_id, "Type")];
                var id_item = property_branch.Items[string.Concat(item_id, "ProgID")];


                // The four items are read in one call, and their values are then taken from each
                // item's Properties.
                var results = property_branch.Server.ReadItems(new List<EItem>() { description_item, url_item, type_item, id_item });


                var application_name = description_item.Properties.GetValueAsString();
                information.Description = application_name;

                if (string.IsNullOrEmpty(information.Description)) return false;


                information.ProgID = id_item.Properties.GetValueAsString();
                information.Vendor = "Example Vendor";
                // A fresh GUID on each call, so building the same branch twice gives two different
                // identities.
                information.GUID = Guid.NewGuid().ToString();

                // Built from the raw description before it is cleaned on the next step, so the
                // service name runs its own character fixing.
                var service_name = GetServiceName(information.Description ?? string.Empty) + ".via." + SparkplugB.Namespace;


                information.Description = FixSpecialCharacters(information.Description);
                information.NewOptions = new Dictionary<string, string>()
                {
                    { "Url", url_item.Properties.GetValueAsString() },
                    { "ServiceName", service_name },
                    { "ApplicationName", application_name },
               };

                string type = (string)type_item.Properties.GetValueAsString();
                // Type holds a class name. UA servers get a localized URL and an extra Namespace
                // item; DA servers show the service name as their description; HDA servers only
                // get their type.
                if (type == typeof(UAServer).Name)
                {
                    information.Type = ServerType.UA;
                    information.ProgID = UAShortcutServerHelper.LocalizeProgID(information.ProgID);

                    var namespace_item = property_branch.Items[string.Concat(item_id, "Namespace")];
                    results = property_branch.Server.ReadItems(new List<EItem>() { namespace_item });

                    information.NewOptions["Namespace"] = namespace_item.Properties.GetValueAsString();
                }
                else if (type == typeof(OPCServer).Name)
                {
                    information.Type = ServerType.DA;
                    information.Description = service_name;
                }
                else if (type == typeof(HDAServer).Name)
                {
                    information.Type = ServerType.HDA;
                }



                // The result is whatever ServerInfo.Set reports for the filled fields.
                return information.Set;

            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
            }
            return false;
        }


        /// <summary>
        /// Fills a DA ServerInfo with a new GUID on each call.
        /// </summary>
        public static ServerInfo CreateServerInfo(string vendor, string prog_id, string description)
        {
            ServerInfo information = new ServerInfo();
            information.Vendor = vendor;
            information.Description = description;
            information.ProgID = prog_id;
            information.GUID = Guid.NewGuid().ToString();
            information.Type = ServerType.DA;

            return information;
        }

        /// <summary>
        /// Builds a UAServerManager for the shortcut server.
        /// </summary>
        public static UAServerManager CreateServerManager(string servicename, string url, ServerInfo service_info, bool run_as_service = true)
        {
            var creator = new UAServerCreator(servicename, url, 
                servicename, UAServerCreator.ServerType.Custom, run_as_service, "Shortcut Server Plugin.dll");

            // The server URL is taken from a UriBuilder over the same url string, and the server
            // starts automatically.
            creator.ServerURL = new UriBuilder(url).Uri;
            creator.AutoStart = true;
            creator.SetComServerInfo(service_info);

            var manager = new Expert_Server_Configuration.UAServerManager(creator);
            return manager;
        }


        /// <summary>
        /// Creates a shortcut server configuration file that will be read when the shortcut server is started.
        /// </summary>
        public static bool CreateConfigurationFile(UAServerManager manager, NodeDataSource source)
        {
            // Makes sure the service directory exists before Save writes into it; an existing
            // directory is left as it is.
            Directory.CreateDirectory(manager.ServiceDirectory);


            var config_path = GetConfigurationPath(manager);
            var document = NodeDataSource.ParseToDocument(source);
            document.Save(config_path);
            // Success is judged only by the file being present after the save.
            return File.Exists(config_path);
        }


        /// <summary>
        /// Gets the ShortcutConfiguration.xml path for this UAServerManager.
        /// </summary>
        public static string GetConfigurationPath(UAServerManager manager) 
        {
            return Path.Combine(manager.ServiceDirectory, "ShortcutConfiguration.xml");
        }


        /// <summary>
        /// Builds a service name from the branch name.
        /// </summary>
        public static string GetServiceName(EBranch branch)
        {
            // Remote servers get the computer's browse path appended, so the same branch name on
            // two machines gives distinct service names.
            string name = null;
            if (branch.Server.Computer.IsLocal)
            {
                name = string.Format("OPC - {0}", branch.UserFriendlyName);
            }
            else
            {
                name = string.Format("OPC - {0} ({1})", branch.UserFriendlyName, branch.Server.Computer.BrowsePath);
            }
            return FixSpecialCharacters(name);
        }

        public static string GetServiceName(string name)
        {
            name = "OPC - " + name;
            name = FixSpecialCharacters(name);
            if (name[name.Length - 1] == '/')
            {
                name = name.Remove(name.Length - 1);
            }
            return name;
        }

        /// <summary>
        /// Replaces all invalid characters in a service name with a valid one.
        /// </summary>
        public static string FixSpecialCharacters(string name)
        {
            name = name.Replace("://", ".");
            name = name.Replace(":\\\\", ".");

            // The trailing slash is removed before the per-character pass, so it is not turned
            // into a trailing "-".
            if (name.EndsWith("/"))
            {
                name = name.Substring(0, name.Length - 1);
            }

            // Each character that Path.GetInvalidFileNameChars reports for the platform is
            // replaced, so the name can be used in file paths.
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = FixServiceName(name, c.ToString());
            }
            // "@" is a valid file-name character, but it is spelled out here as well.
            name = name.Replace("@", "(at)");

            return name;
        }


        /// <summary>
        /// Replaces a certain character in the service name with something allowed.
        /// </summary>
        public static string FixServiceName(string name, string character)
        {
            // "/" becomes "-"; every other character, including ":" and "\", becomes ".".
            switch (character)
            {
                case ":":
                    return name.Replace(character, ".");
                case "/":
                    return name.Replace(character, "-");
                case "\\":
                    return name.Replace(character, ".");
                default:
                    return name.Replace(character, ".");

            }
        }

        /// <summary>
        /// Removes the first two entries of the namespace list.
        /// </summary>
        public static string FixNamespaceCsv(string csv)
        {
            // Null passes through unchanged. "a,b,c,d" gives "c,d", and a list of two or fewer
            // entries gives an empty string.
            if (csv == null) return csv;
            return string.Join(",", csv.Split(new char[] { ',' }).Skip(2));
        }
    }
}
