/*
 * Runs an external executable at a given path with one command-line switch and its quoted
 * arguments, waits for it to exit, and reports whether that run went through. Every public method
 * builds an argument string, passes each user value through EscapeArgument so quotes and
 * backslashes survive Windows argument parsing, and hands it to ProcessCall. ProcessCall checks
 * that the file exists, starts the process without a window and blocks until it ends.
 * TryInstallPlugin adds a second check after the install run: when a service was requested, it
 * looks for a Windows service with the given name.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;

namespace CommonInterfaces
{
    public class ExpertCommandLine
    {
        #region Public Functions

        /// <summary>
        /// Like the other wrappers, a true result only says the executable existed, started and
        /// exited; the exit code is not read.
        /// </summary>
        public static bool InstallOPC(string path)
        {
            return ProcessCall(path, "-installopc", false);
        }

        public static bool InstallRtdServer(string path)
        {
            return ProcessCall(path, "-installrtdserver", false);
        }

        public static bool UninstallRtdServer(string path)
        {
            return ProcessCall(path, "-uninstallrtdserver", false);
        }

        /// <summary>
        /// Each bool becomes "True" or "False" through bool.ToString before it reaches the string
        /// overload, which is the form TryInstallPlugin later reads back with bool.Parse.
        /// </summary>
        public static bool InstallPlugin(string path, string service_name, string url, string dll, 
            bool install_as_service, bool install_da_server, string da_server_prog_id, 
            bool show_configure, string username = "", string password = "")
        {
            return InstallPlugin(path, service_name, url, dll, install_as_service.ToString(), install_da_server.ToString(),
                da_server_prog_id, show_configure.ToString(), username, password);
        }

        public static bool InstallPlugin(string path, string service_name, string url, string dll, 
            string install_as_service, string install_da_server, string da_server_prog_id, 
            string show_configure, string username = "", string password = "")
        {
            // Seven positional values, each escaped and wrapped in double quotes; an empty or null
            // value becomes an empty quoted pair "" so later positions do not shift.
            string argument = "-installplugin \"" + EscapeArgument(service_name) + "\" \"" + EscapeArgument(url) + "\"" + " \"" + EscapeArgument(dll) + "\""
                + " \"" + EscapeArgument(install_as_service) + "\" \"" + EscapeArgument(install_da_server)
                + "\" \"" + EscapeArgument(da_server_prog_id) + "\" \"" + EscapeArgument(show_configure) + "\"";
            // Username and password travel as a pair: if either is non-empty both are appended, so
            // a password with no username is sent as "" followed by the quoted password.
            if (!string.IsNullOrEmpty(username) || !string.IsNullOrEmpty(password))
            {
                argument += " \"" + EscapeArgument(username) + "\" \"" + EscapeArgument(password) + "\"";
            }
            return ProcessCall(path, argument, false);
        }

        public static bool SetVersionNumber(string path, string assembly_version)
        {
            return ProcessCall(path, "-setversionnumber" + " \"" + EscapeArgument(assembly_version) + "\"", false);
        }

        public static bool SetNoPrompt(string path)
        {
            return ProcessCall(path, "-setnoprompt", false);
        }

        public static bool SetNoAdminPrompt(string path)
        {
            return ProcessCall(path, "-setnoadminprompt", false);
        }

        public static bool SetNoVersionPrompt(string path)
        {
            return ProcessCall(path, "-setnoversionprompt", false);
        }

        public static bool SetDescriptionFirst(string path)
        {
            return ProcessCall(path, "-setdescriptionfirst", false);
        }

        public static bool StartMinimized(string path)
        {
            return ProcessCall(path, "-startminimized", false);
        }

        public static bool InstallMimic(string path, string guid, string prog_id, string url, string type)
        {
            string argument = "-installmimic \"" + EscapeArgument(guid) + "\" \"" + EscapeArgument(prog_id) + "\" \"" + EscapeArgument(url) + "\" \"" + EscapeArgument(type) + "\"";
            return ProcessCall(path, argument, false);
        }

        public static bool UninstallMimic(string path, string description)
        {
            string argument = "-uninstallmimic \"" + EscapeArgument(description) + "\"";
            return ProcessCall(path, argument, false);
        }

        public static bool FixMimics(string path)
        {
            return ProcessCall(path, "-fixmimics", false);
        }

        public static bool UninstallPlugin(string path, string service_name)
        {
            string argument = "-uninstallplugin \"" + EscapeArgument(service_name) + "\"";
            return ProcessCall(path, argument, false);
        }

        public static bool TryInstallPlugin(string path, string service_name, string url, string dll,
            bool install_as_service, bool install_da_server, string da_server_prog_id, bool show_configure,
            string username = "", string password = "")
        {
            return TryInstallPlugin(path, service_name, url, dll, install_as_service.ToString(), install_da_server.ToString(),
                da_server_prog_id, show_configure.ToString(), username, password);
        }

        /// <summary>
        /// The service check only runs when install_as_service parses as true; with "False",
        /// success of the install run alone gives true. A value bool.Parse rejects, such as "yes",
        /// throws after the install process has already run, and the catch turns that into false.
        /// </summary>
        public static bool TryInstallPlugin(string path, string service_name, string url, string dll,
            string install_as_service, string install_da_server, string da_server_prog_id, string show_configure,
            string username = "", string password = "")
        {
            try
            {
                if (!CommonInterfaces.ExpertCommandLine.InstallPlugin(path, service_name, url, dll, install_as_service,
                    install_da_server, da_server_prog_id, show_configure,
                    username, password))
                {
                    return false;
                }

                if (bool.Parse(install_as_service))
                {
                    // Service names are compared with ==, so the match is exact and
                    // case-sensitive.
                    return (ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == service_name) != null);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Blocks the calling thread until the child exits, with no timeout. Every caller here
        /// passes window as false.
        /// </summary>
        private static bool ProcessCall(string path, string argument, bool window = false)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                using (Process proc = new Process())
                {
                    // UseShellExecute must be false for CreateNoWindow to take effect; with window
                    // false the console window is suppressed.
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.FileName = path;
                    proc.StartInfo.CreateNoWindow = !window;
                    proc.StartInfo.Arguments = argument;

                    proc.Start();
                    proc.WaitForExit();                   
                }
            }
            catch (Exception)
            {
                // Any exception from Process.Start or WaitForExit is reported as false rather than
                // thrown.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the Windows rule that backslashes are only special before a double quote or at
        /// the end of a quoted argument; null and empty values pass through unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Each run of backslashes before a quote is doubled and the quote itself is escaped:
            // a\"b becomes a\\\"b, which the child parses back to a\"b.
            value = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            // Trailing backslashes are doubled because the caller appends a closing quote: C:\dir\
            // becomes C:\dir\\, so "C:\dir\\" parses back to C:\dir\ instead of escaping the
            // quote.
            value = Regex.Replace(value, "(\\\\+)$", "$1$1");
            return value;
        }

        #endregion

        /// <summary>
        /// Switch names without the leading dash. The methods above write their switches as literal
        /// strings with a dash, not from these constants, so editing a value here does not change
        /// what they send.
        /// </summary>
        public struct Arguments
        {
            public const string NoSystemTray = "nosystemtray";
            public const string NoPrompt = "noprompt";
            public const string InstallPlugin = "installplugin";
            public const string UninstallPlugin = "uninstallplugin";
            public const string SetNoLocationPrompt = "setnolocationprompt";
            public const string SetVersionNumber = "setversionnumber";
            public const string SetNoPrompt = "setnoprompt";
            public const string SetNoAdminPrompt = "setnoadminprompt";
            public const string SetNoVersionPrompt = "setnoversionprompt";
            public const string SetDescriptionFirst = "setdescriptionfirst";
            public const string StartMinimized = "startminimized";
            public const string InstallOPC = "installopc";
            public const string InstallRtdServer = "installrtdserver";
            public const string UninstallRtdServer = "uninstallrtdserver";
            public const string InstallMimic = "installmimic";
            public const string UninstallMimic = "uninstallmimic";
            public const string FixMimics = "fixmimics";
            public const string DeleteRemainingFiles = "deleteremainingfiles";
            public const string CreateEAF = "createeaf";
            public const string CustomSubscribe = "customsubscribe";
        }
    }
}
