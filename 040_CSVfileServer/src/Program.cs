namespace CSVfileServer
{
    static class Program
    {
        /// <summary>
        /// Writes the simulation cache XML from the arguments ReferenceFile:, InputFile:,
        /// ConfigFile: and OutputFile:.
        /// </summary>
        static void Main(string[] args)
        {
            CacheFileServer.ProcessOutput(args);
        }
    }
}
