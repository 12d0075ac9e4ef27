// Stands in for Microsoft.Owin.FileSystems (no registry serves it): a file system rooted in one folder, which refuses
// paths that lead out of that folder.
using System;
using System.IO;

namespace Microsoft.Owin.FileSystems
{
    public interface IFileSystem
    {
        bool TryGetFileInfo(string subpath, out FileInfo file);

        bool TryGetDirectoryContents(string subpath, out DirectoryInfo directory);
    }

    public class PhysicalFileSystem : IFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public string Root { get; }

        public bool TryGetFileInfo(string subpath, out FileInfo file)
        {
            string path = GetFullPath(subpath);
            file = path != null && File.Exists(path) ? new FileInfo(path) : null;
            return file != null;
        }

        public bool TryGetDirectoryContents(string subpath, out DirectoryInfo directory)
        {
            string path = GetFullPath(subpath);
            directory = path != null && Directory.Exists(path) ? new DirectoryInfo(path) : null;
            return directory != null;
        }

        private string GetFullPath(string subpath)
        {
            string path = Path.GetFullPath(Path.Combine(Root, (subpath ?? "").TrimStart('/', '\\')));
            string root = Root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(root, StringComparison.Ordinal) || path == Root.TrimEnd(Path.DirectorySeparatorChar) ? path : null;
        }
    }
}
