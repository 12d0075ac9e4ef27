using System;
using System.Diagnostics;

namespace CommonInterfaces
{
    /// <summary>
    /// Provides the ability to call upon the Windows kernel feature <c>netstat</c>
    /// in order to look up information regarding networking on a machine. This class
    /// supports calling <c>netstat -aon</c>
    /// </summary>
    public class NetStat
    {
        /// <summary>
        /// Run <c>netstat</c> with specified <paramref name="args"/> and return the output.
        /// </summary>
        public static string Run(string args, bool wait_for_exit = true)
        {
            // Output is read to the end before waiting, because waiting first with a redirected
            // stream can block once the pipe buffer fills.
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = "netstat";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.Arguments = args;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();

                string output = p.StandardOutput.ReadToEnd().Trim();

                // When the wait is skipped, the process object is still disposed as the block
                // ends, after the output stream has already been read to its end.
                if(wait_for_exit)
                    p.WaitForExit();

                return output;
            }
        }
    }
}
