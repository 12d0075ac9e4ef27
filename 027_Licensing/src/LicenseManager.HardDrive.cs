using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Resources;
namespace Licensing
{
    public partial class LicenseManager
    {
        /// <summary>
        /// Reads the hardware identity of this computer. An activation key names one of: the volume
        /// serial number of a drive (the system drive, or a USB drive), the serial number of a USB
        /// disk, or the MAC address. With compareKey, the identity equal to it is returned and result
        /// is true; otherwise the main identity is returned (the USB drive's when useUsb is set).
        /// suggestReboot is set when no identity could be read at all.
        /// </summary>
        internal static void GetHardDriveInfo(out string volumeSerialNumber, out string deviceId, out string macAddress, out bool? result, string compareKey, bool useUsb, out bool suggestReboot)
        {
            volumeSerialNumber = "";
            deviceId = "";
            macAddress = "";
            result = false;

            Dictionary<string, string> usbSerials = GetUsbDiskSerials();
            string systemDrive = Environment.SystemDirectory.Length > 1 ? Environment.SystemDirectory.Substring(0, 1).ToUpper() : "";
            // volume serial, device id; the system drive first, then fixed drives, then removable ones.
            List<KeyValuePair<string, string>> drives = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> removable = new List<KeyValuePair<string, string>>();
            foreach (DriveInfo info in DriveInfo.GetDrives())
            {
                if (info.Name.Length < 2 || info.Name[1] != ':')
                    continue;
                string letter = info.Name.Substring(0, 1).ToUpper();
                try
                {
                    Drive drive = Drive.GetDrive(letter);
                    if (drive == null)
                        continue;
                    usbSerials.TryGetValue(letter, out string usbSerial);
                    KeyValuePair<string, string> identity = new KeyValuePair<string, string>(drive.SerialNumber.ToString("X8"), usbSerial ?? "");
                    if (info.DriveType == DriveType.Removable || usbSerial != null)
                        removable.Add(identity);
                    else if (letter == systemDrive)
                        drives.Insert(0, identity);
                    else
                        drives.Add(identity);
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteInfo("The volume information of drive " + letter + " could not be read: " + ex.Message);
                }
            }

            try
            {
                macAddress = EComputer.GetMacAddress() ?? "";
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteInfo("The MAC address could not be read: " + ex.Message);
            }
            string mac = macAddress.Replace(":", "").Replace("-", "");

            List<KeyValuePair<string, string>> identities = (useUsb ? removable.Concat(drives) : drives.Concat(removable)).ToList();
            if (mac != "")
                identities.Add(new KeyValuePair<string, string>(mac, ""));
            suggestReboot = identities.Count == 0;
            if (identities.Count == 0)
                return;

            KeyValuePair<string, string> found = identities[0];
            if (!string.IsNullOrEmpty(compareKey))
            {
                foreach (KeyValuePair<string, string> identity in identities)
                {
                    if (string.Equals(identity.Key, compareKey, StringComparison.OrdinalIgnoreCase))
                    {
                        found = identity;
                        result = true;
                    }
                    else if (string.Equals(identity.Value, compareKey, StringComparison.OrdinalIgnoreCase))
                    {
                        found = new KeyValuePair<string, string>(identity.Value, identity.Value);
                        result = true;
                    }
                    if (result == true)
                        break;
                }
            }
            else
                result = true;
            volumeSerialNumber = found.Key;
            deviceId = found.Value;
        }

        /// <summary>
        /// The serial number of each USB disk by the letter of its drives, read through WMI.
        /// </summary>
        private static Dictionary<string, string> GetUsbDiskSerials()
        {
            Dictionary<string, string> serials = new Dictionary<string, string>();
            try
            {
                Dictionary<string, string> disks = new Dictionary<string, string>();
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Index, PNPDeviceID FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                        disks["Disk #" + disk["Index"] + ","] = parseSerialFromDeviceID(disk["PNPDeviceID"].ToString());
                }
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition"))
                {
                    foreach (ManagementObject link in searcher.Get())
                    {
                        // Antecedent: ...Win32_DiskPartition.DeviceID="Disk #1, Partition #0"; Dependent: ...Win32_LogicalDisk.DeviceID="E:"
                        string partition = getValueInQuotes(link["Antecedent"].ToString());
                        string letter = getValueInQuotes(link["Dependent"].ToString()).Substring(0, 1).ToUpper();
                        foreach (KeyValuePair<string, string> disk in disks)
                        {
                            if (partition.StartsWith(disk.Key))
                                serials[letter] = disk.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteInfo("The USB disks could not be read: " + ex.Message);
            }
            return serials;
        }
    }
}
