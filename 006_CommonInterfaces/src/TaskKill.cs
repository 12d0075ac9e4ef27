using System;
using System.Diagnostics;

namespace CommonInterfaces
{
    /// <summary>
    /// Standard Windows TaskKill interface / wrapping class.
    /// </summary>
    public class TaskKill
    {
        /// <summary>
        /// Kill a process by using the standard Windows TaskKill
        /// command. This method calls the process <c>taskkill</c>
        /// The arguments presented are the following:
        /// <list type="bullet">
        /// <item><c>-f</c> - specifies to force kill the process</item>
        /// <item><c>-im</c> - specifies we are about to provide a process image name (name.exe).</item>
        /// </list>
        /// The method will then return the TaskKill descriptor in order to state whether or not
        /// it failed or closed.
        /// </summary>
        /// <returns>
        /// True is returned if the application was closed, else False
        /// </returns>
        public static bool Kill(string name)
        {
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = "taskkill";
                p.StartInfo.CreateNoWindow = true;
                // Quotes are stripped and trailing backslashes trimmed, so the name cannot end the
                // quoted argument early. Null becomes an empty name, e.g. a"b.exe\ becomes
                // "ab.exe".
                p.StartInfo.Arguments = "-f -im \"" + (name ?? "").Replace("\"", "").TrimEnd('\\') + "\"";
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();

                // Output is read before waiting so a full pipe cannot block the wait.
                string output = p.StandardOutput.ReadToEnd().Trim();

                p.WaitForExit();
                // Only the start of the output is checked, so with several matching processes the
                // result follows the first line. Error text goes to stderr, which is not read
                // here.
                return output.StartsWith("SUCCESS:");
            }
        }

        /// <summary>
        /// A failure to start taskkill returns false instead of throwing.
        /// </summary>
        public static bool TryKill(string name)
        {
            try
            {
                return Kill(name);
            }catch(Exception e)
            {
            }

            return false;
        }
    }
}
