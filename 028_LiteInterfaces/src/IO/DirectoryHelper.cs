using System.IO;
using System.Linq;

namespace LiteInterfaces.IO
{
    public static class DirectoryHelper
    {
        /// <summary>True when the folder holds no file and no sub-folder.</summary>
        public static bool CheckFolderEmpty(string path) => !Directory.EnumerateFileSystemEntries(path).Any();
    }
}
