/*
 * Monitors whether a remote computer can be reached and explains why it cannot, alongside
 * registry, Excel and file-share helpers. Monitor runs with an EComputer as its state object. It
 * probes the port through CheckPort, uses m_retriesfailure to decide when to move State to
 * Disconnected, raises NoNetwork or NetworkGood, and then re-arms m_monitorTimer for the next run.
 * ConnectToPort is a single TCP probe that also records its 0/1/2 outcome in MonitorPortResult.
 * AddressComment compares the local and destination IPv4 addresses and returns diagnostic text, or
 * an empty string. The registry helpers open, create, set or delete keys, reporting failures in
 * dialogs and returning false instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using Debugging;
using Resources;
using Xi.Common;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using Xi.Contracts.Data;
using Microsoft.Win32;
using Opc.Ua.Client;

namespace Resources;

public partial class EComputer : Resource, IXmlSerializable
{
    /// <summary>
    /// Builds the install arguments for a registered server from its CLSID and AppID keys. The
    /// registry reading is in CommonInterfaces.Utilities, which CommonInterfaces itself calls too.
    /// </summary>
    public static Dictionary<ServerInstallationKeys, string> GetServerInstallArguments(Guid serverguid)
    {
        return CommonInterfaces.Utilities.GetServerInstallArguments(serverguid);
    }

    /// <summary>
    /// Reads a server registered under the WOW6432Node branch of HKCR (see CommonInterfaces.Utilities).
    /// </summary>
    public static Dictionary<ServerInstallationKeys, string> GetLegacyServerInstallArguments(Guid serverguid)
    {
        return CommonInterfaces.Utilities.GetLegacyServerInstallArguments(serverguid);
    }

    /// <summary>
    /// Returns one of three states. It returns NotInstalled when the ProgID is not registered. It
    /// returns Installed when the ProgID exists but no running instance can be obtained. It returns
    /// InstalledAndRunning only when a live instance was found. Any exception inside the try, from
    /// either COM call, is mapped to Installed.
    /// </summary>
    private ExcelStatus CheckForExcel()
    {
        try
        {
            Type officeType = Type.GetTypeFromProgID("Excel.Application");

            // Type.GetTypeFromProgID returns null, rather than throwing, when the ProgID has no
            // registration, so null alone identifies the not-installed case.
            if (officeType == null)                             //Office isn't installed at all if this is null
            {
                return ExcelStatus.NotInstalled;
            }
            else
            {
                //ah but it could be installed but not actually running
                object comObject = Marshal.GetActiveObject("Excel.Application");
                if (comObject == null)
                {
                    // Sends a null result into the same catch as a failed lookup, so both give
                    // Installed.
                    throw new Exception();
                }
            }

        }
        catch (Exception)
        {
            return ExcelStatus.Installed;
        }
        // Reached only when the type was found and GetActiveObject produced an object.
        return ExcelStatus.InstalledAndRunning;
    }

    /// <summary>
    /// Probes reachability by opening a TCP connection and closing it at once. The same outcome is
    /// reported three ways: the return value, bConnected and MonitorPortResult. A return of 0 means
    /// connected, 1 means refused and 2 means any other socket failure. sError stays empty on
    /// success. Exceptions other than SocketException (for example an out-of-range port) are not
    /// caught, so MonitorPortResult keeps its previous value in that case.
    /// </summary>
    private int ConnectToPort(int PortNumber, ref bool bConnected, out string sError, string hostname)
    {
        sError = "";

        try
        {
            // The TcpClient(host, port) constructor resolves the name and connects synchronously.
            // Whether the constructor completes is the whole test, and no data is sent.
            using (TcpClient tcpClient = new TcpClient(hostname, PortNumber))
            {
                tcpClient.Close();
            }

            bConnected = true;
            MonitorPortResult = 0;
            return 0; // worked

        }
        catch (SocketException excepSocket)
        {
            bConnected = false;

            // The error code is logged in hex, so 10061 appears as 274D.
            LogTrace.WriteWarning(string.Format("Caught socket exception for port: {0} on computer: {1}, error code: {2}.  ", PortNumber, BrowsePath, excepSocket.ErrorCode.ToString("X2")));
            sError = CheckSocketException(excepSocket, PortNumber);

            // 10061 is the Winsock "connection refused" code. The host answered but nothing
            // accepted on that port, which is why it is kept apart from the other failures.
            if (excepSocket.ErrorCode == 10061)
            {
                MonitorPortResult = 1;
                return 1;          // no-suitable service
            }

            // Every other socket error ends here as 2, including name-resolution failures and
            // timeouts.
            MonitorPortResult = 2;
            return 2;             // Subnet problem
        }
    }


    /// <summary>
    /// Finds a known server by comparing URL strings exactly, so the comparison is case-sensitive.
    /// It iterates over a ToList copy of Servers rather than the live collection. Any exception,
    /// such as a null server or Url, is swallowed. A null result therefore means either that no
    /// match was found or that the lookup failed.
    /// </summary>
    private EServer ServerExists(Opc.Server server)
    {
        try
        {
            foreach (EServer exServer in Servers.ToList<EServer>())
            {
                if (((object)server.Url).ToString() == exServer.Url)
                    return exServer;
            }
        }
        catch
        {
            return null;
        }

        return null;
    }


    /// <summary>
    /// Runs one monitoring cycle. When State is ServerArePresent or Active, failures first use up
    /// the retry budget. For example, with ConnectionAttempts = 3, a success resets the counter to
    /// 3, and failures take it 3→2→1→0. Only the fourth consecutive failure sets Disconnected and
    /// throws PortFailed. When State is anything else, a single negative result disconnects at
    /// once, but only if State is non-zero.
    /// </summary>
    private void Monitor(object state)
    {
        string logMessage;
        // The probe and the state tests use comp, the instance passed as timer state, while the
        // retry counter, events and logging use this.
        EComputer comp = state as EComputer;
        Int32 iRetVal;
        string err = "";
        try
        {
            bool connected = false;
            // connected comes back through the out parameter. The code treats a negative return
            // value, or connected == false, as failure in the branch below.
            iRetVal = comp.CheckPort(MonitorPort, NetworkRespondRate, ref err, out connected, BrowsePath);
            // The log line is built as time:name- port:code: and the outcome text is appended
            // later. It is written only if the method reaches the CSV write without throwing.
            logMessage = DateTime.Now.ToString() + ":" + UserFriendlyName + "- " + MonitorPort.ToString() + ":" + iRetVal.ToString() + ":";

            if (comp.State == ComputerState.ServerArePresent || comp.State == ComputerState.Active)
            {
                if (iRetVal < 0 || !connected)
                {
                    if (err == "")
                    {
                        // A return equal to the negated NetworkRespondRate is read as a timeout.
                        // For example, with NetworkRespondRate 5000, a return of -5000 gives the
                        // timeout text, while -1 gives the appliance message.
                        if (iRetVal == (NetworkRespondRate * -1))
                            logMessage += "Failed: Call timed out, please add more time for the timeout in order to see the proper error message.";
                        else
                            logMessage += "Failed: Detected a network appliance problem";
                    }
                    else
                        logMessage += "Failed: " + err;

                    // The counter reaching 0 is what turns repeated failures into a disconnect.
                    // Until then each failure only decrements it and the state is left unchanged.
                    if (m_retriesfailure == 0)
                    {
                        State = ComputerState.Disconnected;
                        OnPropertyChanged(this, new PropertyChangedEventArgs("NoNetwork"));

                        throw new ExpertException(ComputerErrorCode.PortFailed);
                    }
                    else
                    {
                        m_retriesfailure--;
                    }
                }
                else if (connected)
                {
                    // Any success refills the retry budget, so only consecutive failures count
                    // toward a disconnect.
                    m_retriesfailure = ConnectionAttempts;
                    logMessage += "Success";
                    // Chooses ServerArePresent when servers are known and Active when there are
                    // none, and assigns State only when that would change it.
                    if (State != ComputerState.ServerArePresent && Servers.Count > 0)
                        State = ComputerState.ServerArePresent;
                    else if (State != ComputerState.Active && Servers.Count == 0)
                        State = ComputerState.Active;
                }
            }
            else
            {
                // In this branch only a negative return counts as failure. A non-negative return
                // with connected false is logged as Success and leaves State alone.
                if (iRetVal < 0)
                {
                    if (err == "")
                    {
                        if (iRetVal == (NetworkRespondRate * -1))
                            logMessage += "Failed: Call timed out. Increase the timeout (in the Tools menu option) to view the full actionable and diagnostic information.  Set the timeout to 1 minute to diagnose almost all causes.";
                        else
                            logMessage += "Failed: Detected a network appliance problem";
                    }
                    else
                    {
                        LogTrace.WriteInfo("Failed: " + err);
                        logMessage += "Failed: " + err;
                    }

                    // Compares State with the enum's zero value. A computer already in that state
                    // is not moved to Disconnected and no exception is thrown, so only the CSV
                    // line records the failure.
                    if (State != 0)
                    {
                        State = ComputerState.Disconnected;

                        OnPropertyChanged(this, new PropertyChangedEventArgs("NoNetwork"));
                        throw new ExpertException(ComputerErrorCode.PortFailed);
                    }
                }
                else
                {
                    if (connected)
                    {
                        // First success from a non-connected state: ResourceInfo is cleared, State
                        // is set from the server count, the retries are refilled and NetworkGood
                        // is raised.
                        this.ResourceInfo.Clear();
                        logMessage += "Success";


                        if (comp.Servers.Count > 0)
                        {
                            LogTrace.WriteInfo("Found servers, the state is opc.");
                            comp.State = ComputerState.ServerArePresent;
                        }
                        else
                        {
                            LogTrace.WriteInfo("Found no servers, the state is active.");
                            comp.State = ComputerState.Active;
                        }

                        m_retriesfailure = ConnectionAttempts;
                        OnPropertyChanged(this, new PropertyChangedEventArgs("NetworkGood"));
                    }
                    else
                    {
                        logMessage += "Success";
                    }
                }
            }
            // Skipped when an exception was thrown above, so a cycle that disconnects writes no
            // CSV line.
            LogTrace.WriteCSV(logMessage);
        }
        catch (ThreadAbortException egh)
        {
            // Returns before the timer is re-armed, so an aborted run ends monitoring for good.
            LogTrace.WriteError("Caught an exception in the computer monitor method this should hit from a stop monitor call that aborts the thread, exception: " + egh.ToString());
            return;
        }
        catch (Exception ex)
        {
            // This also receives the PortFailed ExpertException thrown above. Execution then
            // continues to re-arm the timer, so monitoring keeps running after a disconnect.
            CheckException(ex, false);
        }

        if (m_monitorTimer != null)
        {
            // A period of -1 makes the timer fire once. Each run schedules the next after
            // NetworkCheckRate, so runs cannot overlap, and clearing m_monitorTimer stops the
            // cycle.
            m_monitorTimer.Change(NetworkCheckRate, -1);
        }

        return;
    }

    private static string AddressComment(string _BrowsePath)
    {
        IPAddress[] ipAddresses;
        string thisComputerIPAddress;
        IPAddress[] destIpAddresses;
        string destcomputerIPAddress = "";
        byte[] thisBytes;
        byte[] destBytes;
        string sFoundProblem = "";

        bool isPrivate = false;
        string _strComputerName = Dns.GetHostName();
        if (_strComputerName == null)
        {
            sFoundProblem = "Could not get hostname";
            return sFoundProblem;
        }
        try
        {
            // Only IPv4 addresses are kept. A resolution exception is returned as text instead of
            // being thrown.
            ipAddresses = Array.FindAll(Dns.GetHostAddresses(_strComputerName), a => a.AddressFamily == AddressFamily.InterNetwork);
        }
        catch (Exception ex)
        {
            return sFoundProblem = String.Format("hostNameOrAddress is an invalid IP address because : {0}.",
                               ex.Message);
        }

        if (ipAddresses == null || ipAddresses.Length == 0)
            return sFoundProblem = "Could not get valid IP address for host.";
        // there are two IPv4 addresses for windows computers, the first one is external, the 2nd one is 
        //  internal, we need to find out which one
        if (ipAddresses.Length == 4)
        {
            thisComputerIPAddress = ipAddresses[2].ToString();
            thisBytes = ipAddresses[2].GetAddressBytes();
        }
        else
        {
            thisComputerIPAddress = ipAddresses[0].ToString();
            thisBytes = ipAddresses[0].GetAddressBytes();
        }
        try
        {
            // _BrowsePath may be a host name or an address literal. An address literal is returned
            // by GetHostAddresses without a DNS lookup.
            destIpAddresses = Array.FindAll(Dns.GetHostAddresses(_BrowsePath), a => a.AddressFamily == AddressFamily.InterNetwork);
        }
        catch (Exception ex)
        {
            return sFoundProblem = String.Format("Destination hostNameOrAddress is an invalid IP address because : {0}.",
                               ex.Message);
        }

        if (destIpAddresses == null || destIpAddresses.Length == 0)
            return sFoundProblem = "Could not get valid IP address for host.";
        // there are two IPv4 addresses for windows computers, the first one is external, the 2nd one is 
        //  internal, we need to find out which one
        if (destIpAddresses.Length == 4)
        {
            destcomputerIPAddress = destIpAddresses[2].ToString();
            destBytes = destIpAddresses[2].GetAddressBytes();
        }
        else
        {
            destcomputerIPAddress = destIpAddresses[0].ToString();
            destBytes = destIpAddresses[0].GetAddressBytes();
        }

        //begin evaluation phase

        if (thisComputerIPAddress == "0.0.0.0")
        {
            return sFoundProblem = "Your computer does not have an IP address."
                              + Environment.NewLine
                              + Environment.NewLine + "Suggested Action:"
                              + Environment.NewLine + "\t- Properly connect your computer to the network"
                              + Environment.NewLine + "\t- Use a static IP address for your computer";
        }

        if (destcomputerIPAddress == "0.0.0.0")
        {
            return sFoundProblem = "The remote computer does not have an IP address."
                              + Environment.NewLine
                              + Environment.NewLine + "Suggested Action:"
                              + Environment.NewLine + "\t- Properly connect the remote computer to the network"
                              + Environment.NewLine + "\t- Use a static IP address for the remote computer";
        }

        //169.254.x.x says "using APIPA"...Automatic Private IP Addressing (APIPA)
        if (thisBytes[0] == 169 && thisBytes[1] == 254)
        {
            sFoundProblem += "This computer has an IP address generated by APIPA (Automatic Private IP Addressing).";
            if (destBytes[0] == 169 && destBytes[1] == 254)
            {
                sFoundProblem += string.Format(Environment.NewLine + "In theory, you should be able to connect to {0}.", _BrowsePath);
                sFoundProblem += Environment.NewLine + "However, the fact both computers have IP addresses generated by APIPA is typically indicative of a problem because both computers:";
                sFoundProblem += Environment.NewLine + "\t- Detected a network connection but were unable to connect to a DHCP server";
                sFoundProblem += Environment.NewLine + "\t- Are likely unable to communicate with each other";
                sFoundProblem += Environment.NewLine;
                sFoundProblem += Environment.NewLine + "Suggested Action:";
                sFoundProblem += Environment.NewLine + "\t- Use static IP addresses";
                sFoundProblem += Environment.NewLine + "\t- Ensure your network connection is working properly";
                sFoundProblem += Environment.NewLine + "\t- Ensure you can connect to your default gateway";
                sFoundProblem += Environment.NewLine + "\t- Ensure you can connect to other network resources";
            }
            else
            {
                sFoundProblem += string.Format(Environment.NewLine + "However, the destination computer's IP address ({0}) was not generated by APIPA.", destcomputerIPAddress);
                sFoundProblem += Environment.NewLine + "These computers will not be able to communicate with each other.";
                sFoundProblem += Environment.NewLine;
                sFoundProblem += Environment.NewLine + "Suggested Action:";
                sFoundProblem += string.Format(Environment.NewLine + "Ensure this computer has a proper IP address (like the remote computer at {0}).", destcomputerIPAddress);
            }
            return sFoundProblem;
        }
        else
        {
            // Covers the case where only the destination is APIPA, because the local case has
            // already returned above.
            if (destBytes[0] == 169 && destBytes[1] == 254)
            {
                sFoundProblem += string.Format("The remote computer (at {0}) has an IP address generated by APIPA (Automatic Private IP Addressing).", destcomputerIPAddress);
                sFoundProblem += string.Format(Environment.NewLine + "However, this computer's IP address ({0}) was not generated by APIPA.", thisComputerIPAddress);
                sFoundProblem += Environment.NewLine + "These computers will not be able to communicate with each other.";
                sFoundProblem += Environment.NewLine;
                sFoundProblem += Environment.NewLine + "Suggested Action:";
                sFoundProblem += string.Format(Environment.NewLine + "Ensure the remote computer ({0}) has a proper IP address (like this computer).", destcomputerIPAddress);
                return sFoundProblem;
            }
        }

        // The same selected address on both sides is reported before the private-range rules,
        // which would otherwise treat the pair as matching.
        if (thisComputerIPAddress == destcomputerIPAddress)
        {
            sFoundProblem += Environment.NewLine + "This computer has the same IP address as the remote computer.";
            sFoundProblem += Environment.NewLine + "However, each computer must have a unique IP address.";
            sFoundProblem += Environment.NewLine;
            sFoundProblem += Environment.NewLine + "Suggested Action:";
            sFoundProblem += Environment.NewLine + "\t- Ensure both computers have unique IP addresses";
            sFoundProblem += Environment.NewLine + "\t- If you are using virtualization technology for your computers, ensure each virtual computer has a unique MAC address.";
            sFoundProblem += Environment.NewLine + "\t- If you are using physical computers, ensure both are able to connect properly to the network";
            return sFoundProblem;
        }

        //RULES FOR NAT 
        //http://en.wikipedia.org/wiki/Network_address_translation
        //Private address space:
        //10.0.0.0 – 10.255.255.255 CLASS A(24-bit block, /8 prefix, 1 × class A)
        //172.16.0.0 – 172.31.255.255 CLASS B(20-bit block, /12 prefix, 16 × class B)
        //192.168.0.0 – 192.168.255.255 CLASS C(16-bit block, /16 prefix, 256 × class C)

        if (destBytes[0] == 192 && destBytes[1] == 168)
            if (!(thisBytes[0] == 192 && thisBytes[1] == 168)) isPrivate = true;

        // As written, the 172.16–31 rule fires only when the local address also starts with 172
        // and its second octet is outside 16–31.
        if (destBytes[0] == 172 && (destBytes[1] >= 16 && destBytes[1] <= 31))
            if (thisBytes[0] == 172)
                if (!(thisBytes[1] >= 16 && thisBytes[1] <= 31))
                    isPrivate = true;

        // Any destination starting with 10 is flagged when the local address does not also start
        // with 10.
        if (destBytes[0] == 10)
            if (!(thisBytes[0] == 10)) isPrivate = true;

        // Destination-side private-range findings return here, before the local-side rules are
        // evaluated.
        if (isPrivate)
        {
            sFoundProblem += string.Format(Environment.NewLine + "The destination computer (at {0}) is likely hidden behind equipment using NAT (Network Address Translation).", destcomputerIPAddress);
            sFoundProblem += string.Format(Environment.NewLine + "Therefore, this computer will be unable to connect to the computer at {0}.", destcomputerIPAddress);
            sFoundProblem += Environment.NewLine;
            sFoundProblem += Environment.NewLine + "Suggested Action:";
            sFoundProblem += string.Format(Environment.NewLine + "\t- Ensure {0} is the correct IP address of the remote computer", destcomputerIPAddress);
            sFoundProblem += Environment.NewLine + "\t- Remove network appliances using NAT";
            sFoundProblem += string.Format(Environment.NewLine + "\t- Establish a VPN connection with {0}", destcomputerIPAddress);
            sFoundProblem += Environment.NewLine + "\t- Ensure you can ping each computer from the other";
            return sFoundProblem;
        }

        // These are the same three rules with the roles swapped. They are reached only when
        // isPrivate is still false, so they describe the local computer as the hidden one.
        if (thisBytes[0] == 192 && thisBytes[1] == 168)
            if (!(destBytes[0] == 192 && destBytes[1] == 168)) isPrivate = true;

        if (thisBytes[0] == 172 && (thisBytes[1] >= 16 && thisBytes[1] <= 31))
            if (destBytes[0] == 172)
                if (!(destBytes[1] >= 16 && destBytes[1] <= 31))
                    isPrivate = true;

        if (thisBytes[0] == 10)
            if (!(destBytes[0] == 10)) isPrivate = true;

        if (isPrivate)
        {
            sFoundProblem += string.Format(Environment.NewLine + "This computer (at {0}) is likely hidden behind equipment using NAT (Network Address Translation).", thisComputerIPAddress);
            sFoundProblem += string.Format(Environment.NewLine + "Therefore, the remote computer (at {0}) will be unable to connect to this computer.", destcomputerIPAddress);
            sFoundProblem += Environment.NewLine;
            sFoundProblem += Environment.NewLine + "Suggested Action:";
            sFoundProblem += string.Format(Environment.NewLine + "\t- Ensure {0} is the correct IP address of the remote computer", destcomputerIPAddress);
            sFoundProblem += Environment.NewLine + "\t- Remove network appliances using NAT";
            sFoundProblem += string.Format(Environment.NewLine + "\t- Establish a VPN connection with {0}", destcomputerIPAddress);
            sFoundProblem += Environment.NewLine + "\t- Ensure you can ping each computer from the other";
            return sFoundProblem;
        }


        // The local address counts as reserved if it matches any of these fixed prefixes: first
        // octet 0, 128.0, 191.255, 192.0.0 or 223.255.255.
        if ( 
            thisBytes[0] == 0 || (thisBytes[0] == 128 && thisBytes[1] == 0) ||  (thisBytes[0] == 191 && thisBytes[1] == 255) || (thisBytes[0] == 192 && thisBytes[1] == 0 && thisBytes[2] == 0) || (thisBytes[0] == 223 && thisBytes[1] == 255 && thisBytes[2] == 255)
            )
        {
            
            sFoundProblem += string.Format(Environment.NewLine + "This computer (at {0}) is using a reserved IP address.", thisComputerIPAddress);
            sFoundProblem += Environment.NewLine;
            sFoundProblem += Environment.NewLine + "Suggested Action:";
            sFoundProblem += Environment.NewLine + "Ensure this computer has an IP address to which the remote computer will have proper access.";
            return sFoundProblem;
        }

        // The same prefix list is applied to the destination, and only after the local check has
        // passed.
        if (
           destBytes[0] == 0 || (destBytes[0] == 128 && destBytes[1] == 0) || (destBytes[0] == 191 && destBytes[1] == 255) || (destBytes[0] == 192 && destBytes[1] == 0 && destBytes[2] == 0) || (destBytes[0] == 223 && destBytes[1] == 255 && destBytes[2] == 255)
           ) 
        {
            sFoundProblem += string.Format(Environment.NewLine + "The remote computer (at {0}) is using a reserved IP address.", destcomputerIPAddress);
            sFoundProblem += Environment.NewLine;
            sFoundProblem += Environment.NewLine + "Suggested Action:";
            sFoundProblem += Environment.NewLine + "Ensure the remote computer has an IP address to which this computer will have proper access.";
            return sFoundProblem;
        }

        if (thisBytes[0] != destBytes[0]) isPrivate = true;
        else
            if (thisBytes[1] != destBytes[1]) isPrivate = true;

        if (isPrivate)
        {
            sFoundProblem += string.Format(Environment.NewLine + "This computer's IP address (at {0}) and the remote computer (at {1}) are significantly different", thisComputerIPAddress, destcomputerIPAddress);
            sFoundProblem += Environment.NewLine + "This indicates you are transporting OPC across very large networks, which is unlikely due to the shear number of potential barriers in the middle.";

            sFoundProblem += Environment.NewLine;
            sFoundProblem += Environment.NewLine + "Suggested Action:";

            sFoundProblem += Environment.NewLine + "\t- Ensure the IP addresses of both computers are legitimate";
            sFoundProblem += Environment.NewLine + "\t- Ensure you can ping each computer from the other";
            sFoundProblem += string.Format(Environment.NewLine + "\t- Establish a VPN connection with {0}", destcomputerIPAddress);
        }
        // Returns the last finding, or the empty initial value when none applied.
        return sFoundProblem;
    }

    /// <summary>
    /// Opens a subkey in HKLM, HKCR or HKCU. It returns null when the key does not exist, when the
    /// hive is any other value, or when opening throws. The caller owns any key returned.
    /// </summary>
    private static RegistryKey ReadRegistryKey(RegistryHive hive, String key, bool writable)
    {
        RegistryKey result = null;

        try
        {
            switch (hive)
            {
                case RegistryHive.LocalMachine:
                    result = Registry.LocalMachine.OpenSubKey(key, writable);
                    break;
                case RegistryHive.ClassesRoot:
                    result = Registry.ClassesRoot.OpenSubKey(key, writable);
                    break;
                case RegistryHive.CurrentUser:
                    result = Registry.CurrentUser.OpenSubKey(key, writable);
                    break;
            }
        }
        catch (Exception e)
        {
            // ignore exception 
        }
        return result;
    }


    /// <summary>
    /// Sets a value, first opening the key for writing and creating it when it is missing. Failures
    /// are shown in a dialog and reported as false rather than thrown. The one exception is an
    /// unsupported hive, which throws NotImplementedException before any try block.
    /// </summary>
    public static bool SetRegistryKey(RegistryHive hive, String keyname, String valuename, RegistryValueKind valueKind, Object valuedata)
    {
        bool result = true;

        RegistryKey subkeyToCreate = null;

        //Open base level for rootkey
        RegistryKey rootkey = null;
        switch (hive)
        {
            case RegistryHive.ClassesRoot:
                rootkey = Registry.ClassesRoot;
                break;
            case RegistryHive.CurrentUser:
                rootkey = Registry.CurrentUser;
                break;
            case RegistryHive.LocalMachine:
                rootkey = Registry.LocalMachine;
                break;
            default:
                throw new System.NotImplementedException("The hive " + hive.ToString() + " isn't currently implemented.");
        }

        try
        {
            // OpenSubKey returns null for a missing key. That null is what leads to the
            // CreateSubKey attempt below.
            subkeyToCreate = rootkey.OpenSubKey(keyname, true);
        }
        catch (Exception ex)
        {
            result = false;
        }

        if (subkeyToCreate == null)
        {
            try
            {
                subkeyToCreate = rootkey.CreateSubKey(keyname);
            }
            catch (Exception ex)
            {
                string msg = "OPC Expert could not create the key called: HKCR\\" + keyname + Environment.NewLine + ex.Message;
                // IsUACActive decides whether the message gives elevation and UAC steps or only a
                // generic contact line.
                if (IsUACActive())
                    msg += Environment.NewLine + Environment.NewLine +
                        "Problem: OPC Expert must have permission to write to the Registry" + Environment.NewLine +
                        "Cause: OPC Expert detected \"User Account Control\" is turned on" + Environment.NewLine + "Suggested action:" + Environment.NewLine + "\t- Option 1: Run as an Administrator"
                        + Environment.NewLine + "\t\t- Right-click \"OPC Expert.exe\"" + Environment.NewLine + "\t\t- Select \"Run as an Administrator\""
                        + Environment.NewLine + "\t- Option 2: Turn off User Account Control (UAC)" + Environment.NewLine + "\t\t- Click Start and select Control Panel"
                        + Environment.NewLine + "\t\t- Select \"User Accounts\"" + Environment.NewLine + "\t\t- Select \"Change User Account Control settings\""
                        + Environment.NewLine + "\t\t- Select \"Never notify\"" + Environment.NewLine + "\t\t- Click OK";
                else
                    msg += Environment.NewLine + "Please contact Contoso Support for specific help with this error.";

                CustomMessageBox.CustomShowDialog(msg, "OPC Expert Error", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                result = false;
            }
        }

        // The value is written only when every earlier step left result true.
        if (result == true)
        {
            try
            {
                // SetValue with an explicit kind throws when the data cannot be stored as that
                // kind. That error is caught here and returned as false.
                subkeyToCreate.SetValue(valuename, valuedata, valueKind);
            }
            catch (Exception ex)
            {
                CustomMessageBox.CustomShowDialog("OPC Expert could not set the key called: HKCR\\" + keyname + Environment.NewLine + ex.Message + Environment.NewLine + "Please contact Contoso Support for specific help with this error.");
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Same flow as the hive overload, but against a parent key the caller supplies. Here a failed
    /// open also raises its own dialog before creation is attempted.
    /// </summary>
    public static bool SetRegistryKey(RegistryKey thekey, String keyname, String valuename, RegistryValueKind valuekind, object valuedata)
    {
        bool result = true;

        //Get subkey to check if it already exists
        RegistryKey subkeyToCreate = null;
        try
        {
            subkeyToCreate = thekey.OpenSubKey(keyname, true);
        }
        catch (Exception ex)
        {
            CustomMessageBox.CustomShowDialog("OPC Expert could not open the key called: HKCR\\" + keyname + Environment.NewLine + ex.Message + Environment.NewLine + "Please contact Contoso Support for specific help with this error.");
            result = false;
        }

        if (subkeyToCreate == null)
        {
            try
            {
                subkeyToCreate = thekey.CreateSubKey(keyname);
            }
            catch (Exception ex)
            {
                string msg = "OPC Expert could not create the key called: HKCR\\" + keyname + Environment.NewLine + ex.Message;
                if (IsUACActive())
                    msg += Environment.NewLine + Environment.NewLine +
                        "Problem: OPC Expert must have permission to write to the Registry" + Environment.NewLine +
                        "Cause: OPC Expert detected \"User Account Control\" is turned on" + Environment.NewLine + "Suggested action:" + Environment.NewLine + "\t- Option 1: Run as an Administrator"
                        + Environment.NewLine + "\t\t- Right-click \"OPC Expert.exe\"" + Environment.NewLine + "\t\t- Select \"Run as an Administrator\""
                        + Environment.NewLine + "\t- Option 2: Turn off User Account Control (UAC)" + Environment.NewLine + "\t\t- Click Start and select Control Panel"
                        + Environment.NewLine + "\t\t- Select \"User Accounts\"" + Environment.NewLine + "\t\t- Select \"Change User Account Control settings\""
                        + Environment.NewLine + "\t\t- Select \"Never notify\"" + Environment.NewLine + "\t\t- Click OK";
                else
                    msg += Environment.NewLine + "Please contact Contoso Support for specific help with this error.";

                CustomMessageBox.CustomShowDialog(msg, "OPC Expert Error", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                result = false;
            }
        }

        if (result == true)
        {
            try
            {
                subkeyToCreate.SetValue(valuename, valuedata, valuekind);
            }
            catch (Exception ex)
            {
                CustomMessageBox.CustomShowDialog("OPC Expert could not set the key called: HKCR\\" + keyname + Environment.NewLine + ex.Message + Environment.NewLine + "Please contact Contoso Support for specific help with this error.");
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Maps a value to a registry kind by testing in order. A ToString starting with "0x" gives
    /// Binary, even for strings such as "0x1F". Other strings give String, an int gives DWord, and
    /// any other value whose text is "0" or "1" (for example 1L) gives Binary. Everything else,
    /// such as 5L, throws. A null value fails at the first ToString call.
    /// </summary>
    private static RegistryValueKind GetRegistryValueKind(object valuedata)
    {
        RegistryValueKind result = RegistryValueKind.String;
        if (valuedata.ToString().StartsWith("0x"))
        {
            result = RegistryValueKind.Binary;
        }
        else if (valuedata is string)
            result = RegistryValueKind.String;
        else if (valuedata is int)
            result = RegistryValueKind.DWord;
        else if (valuedata.ToString() == "0" || valuedata.ToString() == "1")
            result = RegistryValueKind.Binary;
        else
            throw new System.NotImplementedException();

        return result;
    }

    /// <summary>
    /// Deletes the key together with all of its subkeys through DeleteSubKeyTree. Any failure is
    /// turned into a false return.
    /// </summary>
    private static bool DeleteRegistryKey(RegistryKey rootkey, string keyname, bool deleteAll)
    {
        bool result = true;
        try
        {
            rootkey.DeleteSubKeyTree(keyname);
        }
        catch (Exception ex)
        {
            string msg = "OPC Expert could not delete the key called: HKCR\\" + keyname + Environment.NewLine + ex.Message;
            if (IsUACActive())
                msg += Environment.NewLine + Environment.NewLine +
                    "Problem: OPC Expert must have permission to write to the Registry" + Environment.NewLine + "Cause: OPC Expert detected \"User Account Control\" is turned on" + Environment.NewLine + "Suggested action:"
                    + Environment.NewLine + "\t- Option 1: Run as an Administrator" + Environment.NewLine + "\t\t- Right-click \"OPC Expert.exe\"" + Environment.NewLine + "\t\t- Select \"Run as an Administrator\""
                    + Environment.NewLine + "\t- Option 2: Turn off User Account Control (UAC)" + Environment.NewLine + "\t\t- Click Start and select Control Panel"
                    + Environment.NewLine + "\t\t- Select \"User Accounts\"" + Environment.NewLine + "\t\t- Select \"Change User Account Control settings\""
                    + Environment.NewLine + "\t\t- Select \"Never notify\"" + Environment.NewLine + "\t\t- Click OK";
            else
                msg += Environment.NewLine + "Please contact Contoso Support for specific help with this error.";

            msg += Environment.NewLine + "Please contact Contoso Support for specific help with this error.";

            result = false;
        }

        return result;
    }

    /// <summary>
    /// Tests administrative-share access by opening win.ini through the remote c$ share. It returns
    /// true on success and rethrows every failure, so callers must catch. FileShare.None requests
    /// exclusive access, so the open also fails if the file is already open elsewhere.
    /// </summary>
    private bool CheckForSMBAccess()
    {
        try
        {
            FileStream fs = File.Open("\\\\" + BrowsePath + "\\c$\\WINDOWS\\win.ini", FileMode.Open, FileAccess.Read, FileShare.None);
            fs.Close();
        }
        catch (Exception sfw)
        {
            throw;
        }
        return true;
    }
}
