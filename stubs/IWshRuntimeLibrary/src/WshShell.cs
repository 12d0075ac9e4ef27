// Stand-in for the Windows Script Host Object Model interop (IWshRuntimeLibrary): only the
// shortcut calls the setup program (042) makes, WshShellClass.CreateShortcut, TargetPath and Save.
// Save writes a Shell Link (.lnk) file that points at the target path.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        public WshShortcut(string path) { FullName = path; }

        public string FullName { get; }
        public string TargetPath { get; set; } = "";

        /// <summary>
        /// Writes the link: the 76-byte header, then a LinkInfo holding the target as local base
        /// path on a fixed volume, then the terminal block.
        /// </summary>
        public void Save()
        {
            byte[] target = Encoding.Default.GetBytes(TargetPath + "\0");
            const int infoHeader = 0x1C, volumeSize = 0x11;
            int infoSize = infoHeader + volumeSize + target.Length + 1;

            using (var writer = new BinaryWriter(File.Create(FullName)))
            {
                writer.Write(0x4C);                                                     // HeaderSize
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray()); // LinkCLSID
                writer.Write(0x02);                                                     // LinkFlags: HasLinkInfo
                writer.Write(File.Exists(TargetPath) ? 0x20 : 0x10);                     // FileAttributes
                writer.Write(new byte[24]);                                             // creation, access, write times
                writer.Write(File.Exists(TargetPath) ? (int)new FileInfo(TargetPath).Length : 0);
                writer.Write(0);                                                        // IconIndex
                writer.Write(1);                                                        // ShowCommand: normal
                writer.Write((short)0);                                                 // HotKey
                writer.Write(new byte[10]);                                             // reserved

                writer.Write(infoSize);                                                 // LinkInfoSize
                writer.Write(infoHeader);                                               // LinkInfoHeaderSize
                writer.Write(0x01);                                                     // VolumeIDAndLocalBasePath
                writer.Write(infoHeader);                                               // VolumeIDOffset
                writer.Write(infoHeader + volumeSize);                                  // LocalBasePathOffset
                writer.Write(0);                                                        // CommonNetworkRelativeLinkOffset
                writer.Write(infoHeader + volumeSize + target.Length);                  // CommonPathSuffixOffset
                writer.Write(volumeSize);                                               // VolumeIDSize
                writer.Write(3);                                                        // DriveType: fixed
                writer.Write(0);                                                        // DriveSerialNumber
                writer.Write(0x10);                                                     // VolumeLabelOffset
                writer.Write((byte)0);                                                  // empty volume label
                writer.Write(target);                                                   // LocalBasePath
                writer.Write((byte)0);                                                  // CommonPathSuffix
                writer.Write(0);                                                        // TerminalBlock
            }
        }
    }
}
