/*
 * Part of the EComputer resource that prepares a computer for OPC and diagnoses its connectivity.
 * It writes the OPC interface registry keys under HKEY_CLASSES_ROOT, plus two proxy/stub CLSIDs in
 * the 64-bit machine view and the OpcEnum service. It removes them again and verifies them on the
 * local machine. RegisterOPCInterfaces, UnRegisterOPCInterfaces and CheckOPCInterfaces all walk
 * the same SetupInterfaceArray key list and add the same Wow6432Node prefix on 64-bit systems, so
 * a change to one must be mirrored in the others. The rest checks UAC registry policy, probes TCP
 * ports, pings a host and builds user-facing diagnosis text, with port 135 as the default
 * diagnosis port.
 */
using System;

using System.Xml.Serialization;
using System.Xml.Schema;

using System.Net.NetworkInformation;

using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;
using System.Net.Sockets;
using System.ServiceModel;
using Debugging;
using System.DirectoryServices;
using System.ServiceProcess;

namespace Resources
{
	///<summary>
	///A resource to describe a Computer
	///</summary>
	public partial class EComputer : Resource, IXmlSerializable
	{
		///<summary>
		///Uninstall a mimic server from the registry
		///</summary>
		public static bool UninstallMimicServer(bool service, string host, CommonInterfaces.Utilities.ServerInfo serverinfo, CommonInterfaces.Utilities.ServerConnectionType installtype)
		{

			// The server's Description becomes the key segment; forward and backward slashes are
			// turned into spaces, so "Plant/Line\A" becomes "Plant Line A" and cannot split the
			// registry path into extra levels.
			string subpath = serverinfo.ProgID == "OPC.Expert.Classic.Server" ? serverinfo.Description : serverinfo.Description;
			subpath = subpath.Replace('/', ' ');
			subpath = subpath.Replace('\\', ' ');


			// Trim removes only leading and trailing braces, so "{1234-ABCD}" becomes "1234-ABCD"
			// while inner characters are untouched.
			string guid = serverinfo.GUID.Trim('{', '}');
			// Each row of the returned array holds, in column 0, a key path relative to
			// HKEY_CLASSES_ROOT that belongs to this server; only that column is used here.
			string[,] node1 = PopulateServerKeyArray(service, host, guid, null, serverinfo.ProgID, subpath, null, installtype);


			// ret is never changed below, so the method reports true whatever the individual
			// deletes return; only an exception stops it.
			bool ret = true;
			// Every row's key is deleted in turn, and the loop continues regardless of each
			// delete's outcome.
			for (int i = 0; i < node1.GetLength(0); i++)
			{
				if (EComputer.DeleteRegistryKey(Microsoft.Win32.Registry.ClassesRoot, node1[i, 0], true) == true)
				{
				}
			}
			// For service-type servers the service entry is removed by the same cleaned
			// description used for the key paths, not by ProgID or GUID.
			if (service == true)
				RemoveServiceFromRegistry(subpath);

			return ret;
		}

		///<summary>
		/// Configures the registry to use the OPC Interface DLLs(Remote or Local)
		///</summary>
		public static bool RegisterOPCInterfaces()
		{
			// check that we are running as admin
			if (!IsAdministrator())
			{
				// Without administrator rights no registry write is attempted: the user sees this
				// dialog and the method returns false before anything changes.
				string message2 = Environment.NewLine + "Problem: OPC Expert must have permission to write to the Registry" + Environment.NewLine + Environment.NewLine
								+ "Cause: The interactive user is not part of the Administrators group." + Environment.NewLine + Environment.NewLine
								+ "Suggested Action: Ensure that the interactive user has Adinistration permissions and that OCP Expert is allowed to run as admin.";
				CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(message2, "OPC Expert Error", MessageBoxButtons.OK, MessageBoxIcon.Error, (Form)null, (System.Drawing.Icon)null, 340);
				return false;
			}


			// Rows are [key path, value name, value data]; the same list, read with the same
			// prefix, is later deleted by UnRegisterOPCInterfaces and verified by
			// CheckOPCInterfaces.
			string[,] node1 = SetupInterfaceArray((ArrayType.OPCInterfaces), true, null);
			string addKey = "";
			// On a 64-bit machine the interface keys are written under HKCR\Wow6432Node, the
			// 32-bit registry view, so a 32-bit key path such as "CLSID\{x}" becomes
			// "Wow6432Node\CLSID\{x}".
			if (Is64BitLocal())
			{
				addKey = @"Wow6432Node\";
			}

			bool breg = false;
			for (int i = 0; i < node1.GetLength(0); i++)
			{
				// Writing stops at the first failed row and breg records it, but the 64-bit proxy
				// keys and OpcEnum below are still registered; only the return value reflects the
				// failure.
				if (SetRegistryKey(Microsoft.Win32.RegistryHive.ClassesRoot, addKey + node1[i, 0], node1[i, 1], Microsoft.Win32.RegistryValueKind.String, node1[i, 2]) == false)
				{
					breg = true;
					break;
				}
			}

			if (Is64BitLocal())
			{
				// 64-bit proxy dll's
				string absoluteFilePath = System.IO.Directory.GetCurrentDirectory();
				// The DLL path is built from the process's current working directory, not the
				// executable's folder, so the registered path is only right when that directory
				// contains "General OPC Files".
				absoluteFilePath += @"\General OPC Files\OpcComn_psX64.dll";
				// The 64-bit view of HKLM is opened explicitly so the CLSID keys land in the
				// native view, separate from the Wow6432Node entries written above.
				using (var root = CommonInterfaces.Utilities.RegistryExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, CommonInterfaces.Utilities.RegistryExtensions.RegistryHiveType.Registry64))
				using (RegistryKey key = root.OpenSubKey(@"Software\Classes\CLSID\", true))
				{

					// Each proxy CLSID gets three values: a default name "PSFactoryBuffer", an
					// InProcServer32 default pointing at the DLL, and ThreadingModel "Both".
					SetRegistryKey(key, @"{13486D50-4821-11D2-A494-3CB306C10000}", @"", RegistryValueKind.String, "PSFactoryBuffer");
					SetRegistryKey(key, @"{13486D50-4821-11D2-A494-3CB306C10000}\InProcServer32", @"", RegistryValueKind.String, absoluteFilePath);
					SetRegistryKey(key, @"{13486D50-4821-11D2-A494-3CB306C10000}\InProcServer32", @"ThreadingModel", RegistryValueKind.String, "Both");
				}


				// Same three-value pattern as above, for the second 64-bit proxy DLL from the same
				// working-directory folder.
				absoluteFilePath = System.IO.Directory.GetCurrentDirectory();
				absoluteFilePath += @"\General OPC Files\OpcProxyX64.dll";

				using (var root = CommonInterfaces.Utilities.RegistryExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, CommonInterfaces.Utilities.RegistryExtensions.RegistryHiveType.Registry64))
				using (RegistryKey key = root.OpenSubKey(@"Software\Classes\CLSID\", true))
				{
					SetRegistryKey(key, @"{39227004-A18F-4B57-8B0A-5235670F4468}", @"", RegistryValueKind.String, "PSFactoryBuffer");
					SetRegistryKey(key, @"{39227004-A18F-4B57-8B0A-5235670F4468}\InProcServer32", @"", RegistryValueKind.String, absoluteFilePath);
					SetRegistryKey(key, @"{39227004-A18F-4B57-8B0A-5235670F4468}\InProcServer32", @"ThreadingModel", RegistryValueKind.String, "Both");
				}

			}

			// setup opc Enump
			string absoluteFilePath2 = System.IO.Directory.GetCurrentDirectory();
			absoluteFilePath2 += @"\General OPC Files\OpcEnum.exe";
			// OpcEnum is registered from the working-directory folder together with the CLSID
			// string passed as the third argument; its result does not affect the return value.
			AddServiceToRegistry("OpcEnum", absoluteFilePath2, "{13486D44-4821-11D2-A494-3CB306C10000}");

			// True only when every interface row was written; failures in the 64-bit proxy or
			// service steps are not reflected.
			return !breg;
		}


		///<summary>
		/// Removes the OPC Client level registry keys and DLLs for this computer
		///</summary>
		public bool UnRegisterOPCInterfaces()
		{
			// Starts true and turns false on any failed interface-key delete; the loop keeps going
			// so as many keys as possible are removed.
			bool ret = true;
			// This deletes the same key list that RegisterOPCInterfaces writes, with the same
			// Wow6432Node prefix on 64-bit machines.
			string[,] node1 = SetupInterfaceArray((ArrayType.OPCInterfaces), true, null);
			string addKey = "";
			if (Is64BitLocal())
			{
				addKey = @"Wow6432Node\";
			}
			for (int i = 0; i < (node1.GetLength(0)); i++)
				if (EComputer.DeleteRegistryKey(Microsoft.Win32.Registry.ClassesRoot, addKey + node1[i, 0], false) == false)
					ret = false;

			// The 64-bit proxy CLSID keys are removed from the native HKLM view; their delete
			// results do not change ret.
			if (Is64BitLocal())
			{
				using (var root = CommonInterfaces.Utilities.RegistryExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, CommonInterfaces.Utilities.RegistryExtensions.RegistryHiveType.Registry64))
				using (RegistryKey key = root.OpenSubKey(@"Software\Classes\CLSID\", true))
				{
					DeleteRegistryKey(key, @"{13486D50-4821-11D2-A494-3CB306C10000}", true);
				}

				using (var root = CommonInterfaces.Utilities.RegistryExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, CommonInterfaces.Utilities.RegistryExtensions.RegistryHiveType.Registry64))
				using (RegistryKey key = root.OpenSubKey(@"Software\Classes\CLSID\", true))
				{
					DeleteRegistryKey(key, @"{39227004-A18F-4B57-8B0A-5235670F4468}", true);
				}

			}

			// OpcEnum is removed by its service name whatever the key deletes reported.
			RemoveServiceFromRegistry("OpcEnum");
			return ret;
		}


		///<summary>
		/// Checks if a Local or Remote computer has registry entries and required
		/// OPC Dlls to be an OPC Client
		///</summary>
		public bool CheckOPCInterfaces(out string sErrorMessage)
		{
			// Only the local registry is read below, so remote computers are rejected with an
			// exception instead of a false result.
			if (!IsLocal)
			{
				throw new NotSupportedException("OPC Expert does not support interface checking for remote computers at this time.");
			}

			int icurrent = 0;
			int ierrors = 0;
			sErrorMessage = "";

			// When the file check fails the method returns false with sErrorMessage still empty,
			// so callers cannot rely on a message being set.
			if (CheckOPCFilesExist() == false)
				return false;


			// this loop checks ole and opc registry values
			string[,] node1 = SetupInterfaceArray((ArrayType.OPCInterfaces), false, null);
			// icurrent walks the rows from 0 to ilimit - 1; ierrors counts every failing row while
			// sErrorMessage keeps only the first one's text.
			int ilimit = node1.GetLength(0);
			Microsoft.Win32.RegistryKey key;
				string addKey = "";
				// The prefix matches the one used when registering, so the check reads the same
				// keys that RegisterOPCInterfaces wrote.
				if (Is64BitLocal())
				{
					 addKey = @"Wow6432Node\";
				}

			while (icurrent < ilimit)
			{
				key = EComputer.ReadRegistryKey(Microsoft.Win32.RegistryHive.ClassesRoot, addKey + node1[icurrent, 0], false);
				if (key == null)
				{
					ierrors += 1;
					// Only the first problem is reported in words; later missing or wrong keys
					// just increase ierrors.
					if (sErrorMessage == "")
						sErrorMessage = "The interface at \"" + node1[icurrent, 0] + "\" does not exist.  You must register the OPC DLLs again on this computer.  Please contact LORSATO for more information.";
				}
				else
				{
					string kValue = "";
					// A missing value name makes GetValue return null, which is read as an empty
					// string and counted as an error.
					if ((kValue = Convert.ToString(key.GetValue(node1[icurrent, 1]))) != ((string)(node1[icurrent, 2])))
					{
						// A value that differs from the expected one is still accepted when it
						// contains one of these file names; the match is case-sensitive, so
						// "C:\x\opcproxy.dll" passes but "C:\x\OpcProxy.dll" is counted as an
						// error.
						if (!kValue.Contains(@"opcproxy.dll") && !kValue.Contains(@"opccomn_ps.dll") && !kValue.Contains(@"opcenum.exe") && !kValue.Contains(@"opc_aeps.dll") && !kValue.Contains(@"opcbc_ps.dll") && !kValue.Contains(@"OpcCmdPs.dll")
							&& !kValue.Contains(@"OPCDAAuto.dll") && !kValue.Contains(@"opchda_ps.dll") && !kValue.Contains(@"opcsec_ps.dll"))
						{
							ierrors += 1;
							if (sErrorMessage == "")
								sErrorMessage = "The interface at \"" + node1[icurrent, 0] + "\" is not properly registered.  You must register the OPC DLLs again on this computer.  Please contact LORSATO for more information.";

						}
					}
				}
				icurrent += 1;
			}

			// now check services
			ServiceController sc = null;
			// A null reference means no OpcEnum service was found, which counts as one more error.
			sc = CommonInterfaces.Utilities.GetServiceReference("OpcEnum");
			if (sc == null)
			{
				ierrors += 1;
				if (sErrorMessage == "")
					sErrorMessage = "OpcEnum is not properly registered as a service.  You must register the OPC DLLs again on this computer.  Please contact LORSATO for more information.";
			}

			bool ret;
			// On success the message is replaced by a confirmation text; on failure the first
			// problem is kept and a cause and suggested action are appended.
			if (ierrors <= 0)
			{
				ret = true;
				sErrorMessage = "OPC Expert verified general OPC settings in Windows Registry and did not find errors." + Environment.NewLine + Environment.NewLine
								  + "Note: OPC Expert did not verify security settings";

			}
			else
			{
				ret = false;
				sErrorMessage += Environment.NewLine + Environment.NewLine;
				sErrorMessage += string.Format("Cause: OPC Expert found configuration errors in Windows Registry.");
				sErrorMessage += Environment.NewLine + Environment.NewLine;
				sErrorMessage += string.Format("Suggested action: Click the Repair button to automatically fix these Windows Registry configuration errors.");
			}
			return ret;
		}

		///<summary>
		/// Checks if a Local or Remote computer has registry entries and required
		/// OPC Dlls to be an OPC Client
		///</summary>
		public bool CheckOPCInterfaces()
		{
			string sOut;
			// The message is logged in both the passing and failing case; the
			// NotSupportedException for remote computers is not caught here.
			System.Boolean tempCheckOPCInterfaces = CheckOPCInterfaces(out sOut);
			LogTrace.WriteImportantInfo(sOut);
			return tempCheckOPCInterfaces;
		}

		///<summary>
		/// Checks if a Local computer is configured for UAC
		///</summary>
		public bool CheckUserAccountControl()
		{
			// UAC is reported as on when either policy value is nonzero; a missing key or value
			// throws inside its try block and leaves that flag false.
			bool bUAC = false;
			bool b1 = false;
			bool b2 = false;

			// the ConsentPromptBehavior registry key sets the behavior of admin consent
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
				{
					// GetValue returns null for a missing value, so ToString throws and the catch
					// below leaves b1 false.
					if (key.GetValue("ConsentPromptBehaviorAdmin").ToString() == "0")
						b1 = false;
					else
						b1 = true;
				}
			}
			catch (System.Exception) { }

			// the EnableLUA registry key sets the behavior of all UAC policy settings
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
				{
					if (key.GetValue("EnableLUA").ToString() == "0")
						b2 = false;
					else
						b2 = true;
				}
			}
			catch (System.Exception) { }

			// Example: EnableLUA = 1 and ConsentPromptBehaviorAdmin = 0 gives b1 = false, b2 =
			// true, so UAC is reported as enabled.
			if (b1 | b2)
				bUAC = true;


			return bUAC;
		}

		///<summary>
		/// Determines if the specified port is open on the remote computer
		///</summary>
		public bool CheckPort(int iPortNumber)
		{
			bool ret = false;

			try
			{
				// Local ports go to FastCheckPort; only remote computers open a real TCP
				// connection here.
				if (IsLocal)
				{
					return FastCheckPort(iPortNumber);
				}
				// Because local computers returned above, this always connects to
				// UserFriendlyName; the TcpClient constructor connects at once, so an unreachable
				// port surfaces as an exception rather than a false result.
				TcpClient tc = new TcpClient((IsLocal) ? BrowsePath : UserFriendlyName, iPortNumber);
				if (tc.Connected == true)
					ret = true;
				else
					ret = false;

				// The connection is only a probe and is closed immediately after its state is
				// read.
				tc.Close();

				return ret;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		///<summary>
		///Pings the Computer and asserts if you can connect to it
		///</summary>
		public static PingReply Ping(string _BrowsePath, ref string sMessage)
		{
			// sMessage is reset first, so each call's text starts fresh, and the reply is null
			// whenever Send throws.
			sMessage = "";
			PingReply reply = null;
			string sm = "";

			try
			{
				Ping pingSender = new Ping();
				reply = pingSender.Send(_BrowsePath);
			}
			catch (Exception ex)
			{
				sMessage = ex.Message;
				// The inner exception's message is preferred because it usually names the
				// underlying socket or DNS cause; with no reply, the caller gets null and must
				// check for it.
				if (ex.InnerException != null) sMessage = ex.InnerException.Message;
				return reply;
			}

			// Each ping status maps to a fixed explanation; statuses not listed fall through to
			// the generic unknown-error text.
			switch (reply.Status)
			{
				case IPStatus.Success:
					sMessage = sMessage + string.Format("OPC Expert was able to Ping {0}, which confirms the remote computer is available.", _BrowsePath);
					break;

				case IPStatus.DestinationNetworkUnreachable:
					sMessage = sMessage + "Windows describes this error as \"The destination network was unreachable.\"" + Environment.NewLine
					  + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					  + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.DestinationHostUnreachable:
					sMessage = sMessage + string.Format("OPC Expert could not reach {0}." + Environment.NewLine + Environment.NewLine
					  + "Suggested action:" + Environment.NewLine
					  + "\t- Check if your network connection is enabled" + Environment.NewLine
					  + "\t- Find out if any network resources are available" + Environment.NewLine
					  + "\t- Find out if you have a valid IP address", _BrowsePath);

					break;

				case IPStatus.DestinationProtocolUnreachable:
					sMessage = sMessage + "Windows describes this error as \"The destination protocol was unreachable.\"" + Environment.NewLine
					+ "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					+ "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.DestinationPortUnreachable:
					sMessage = sMessage + "Windows describes this error as \"The destination port was unreachable.\"" + Environment.NewLine
					 + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					 + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.NoResources:
					sMessage = sMessage + "Windows decribes this error as \"Insufficient IP resources were available.\"" + Environment.NewLine
					  + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					  + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.BadOption:
					sMessage = sMessage + "Windows decribes this error as \"A bad IP option was specified.\"" + Environment.NewLine
					 + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					 + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.HardwareError:
					sMessage = sMessage + "There was a hardware error on this computer" + Environment.NewLine + "Suggested action:" + Environment.NewLine + Environment.NewLine
					 + "\t-Check if your network connection is enabled" + Environment.NewLine + "\t-Find out if any network resources are avalible" + Environment.NewLine
					 + "\t-Find out if any network resources are available";
					break;

				case IPStatus.PacketTooBig:
					sMessage = sMessage + "Windows decribes this error as \"The packet was too big.\"" + Environment.NewLine
					 + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					 + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.TimedOut:
					sMessage = sMessage + string.Format("There was no response from {0}, so the request timed out.", _BrowsePath);
					// When AddressComment returns text it is appended directly; otherwise a blank
					// line and a "Suggested action:" heading are added so the two bullet lines
					// below still have a header.
					sm = AddressComment(_BrowsePath);
					if (sm != "")
						sMessage = sMessage + sm;
					else
					{
						sMessage = sMessage + Environment.NewLine;
						sMessage = sMessage + Environment.NewLine + "Suggested action:";
					}

					sMessage = sMessage + string.Format(Environment.NewLine + "\t- Disable the firewall on " + _BrowsePath);
					sMessage = sMessage + string.Format(Environment.NewLine + "\t- Ensure " + _BrowsePath + " is the correct reference to the remote computer");

					break;

				case IPStatus.BadRoute:
					sMessage = sMessage + "Windows decribes this error as \"A bad route.\"" + Environment.NewLine
					 + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					 + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.TtlExpired:
					sMessage = sMessage + "Windows decribes this error as \"The time to live (TTL) expired in transit.\"" + Environment.NewLine
					+ "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					+ "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.TtlReassemblyTimeExceeded:
					sMessage = sMessage + "Windows decribes this error as \"The time to live (TTL) expired during fragment reassembly.\"" + Environment.NewLine
					 + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					 + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.ParameterProblem:
					sMessage = sMessage + "Windows decribes this error as \"A parameter problem.\"" + Environment.NewLine
					  + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					  + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.SourceQuench:
					sMessage = sMessage + "Windows decribes this error as \"Datagrams are arriving too fast to be processed and datagrams may have been discarded.\"" + Environment.NewLine
					  + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					  + "Please contact Northwind Support Desk for more details about this error.";
					break;

				case IPStatus.BadDestination:
					sMessage = sMessage + string.Format("The IP address of the remote computer {0} is not valid." + Environment.NewLine
					  + "Suggested action:" + Environment.NewLine
					  + "Ensure {0} is the correct reference to the remote computer.", _BrowsePath);
					break;

				case IPStatus.IcmpError:
					sMessage = sMessage + "Windows decribes this error as \"A general failure. This error can be returned for some malformed ICMP packets.\"" + Environment.NewLine
					  + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					  + "Please contact Northwind Support Desk for more details about this error.";
					break;
				default:
					sMessage = sMessage + "Windows decribes this error as \"An unknown error.\"" + Environment.NewLine
					 + "This is a legitimate network error. However, OPC Expert is unable to provide further details at this time." + Environment.NewLine + Environment.NewLine
					 + "Please contact Northwind Support Desk for more details about this error.";
					break;
			}

			return reply;

		}

		#region Diagnose Network
		///<summary>
		///Generates useful message for firewall description
		///</summary>
		private string FirewallMessage(bool bSignOfLife)
		{
			// With bSignOfLife true the firewall text follows the heading on the same line, giving
			// "Probable cause: A firewall on ..."; with false it completes the trailing "\t-",
			// giving "\t- A firewall on ..." after the name and DNS bullets.
			string sMessage = "";
			sMessage += Environment.NewLine;
			sMessage = sMessage + Environment.NewLine + string.Format("Probable cause:");
			if (!(bSignOfLife))
			{
				sMessage = sMessage + Environment.NewLine + string.Format("\t- You did not spell the name of the \"{0}\" computer correctly.", UserFriendlyName);
				sMessage = sMessage + Environment.NewLine + string.Format("\t- The computer name of \"{0}\" did not resolve correctly (DNS or WINS is not working properly).", UserFriendlyName);
				sMessage = sMessage + Environment.NewLine + string.Format("\t-");
			}
			sMessage += string.Format(" A firewall on \"{0}\" is active and blocking communication.",UserFriendlyName);

			sMessage += Environment.NewLine;
			// Same layout as the cause section: the spelling and IP suggestions appear only when
			// the host gave no sign of life, and the firewall suggestion is always last.
			sMessage = sMessage + Environment.NewLine + string.Format("Suggested action:");
			if (!(bSignOfLife))
			{
				sMessage = sMessage + Environment.NewLine + string.Format("\t- Ensure you spelled the name of the \"{0}\" computer correctly.", UserFriendlyName);
				sMessage = sMessage + Environment.NewLine + string.Format("\t- Use the IP address of the \"{0}\" computer instead of its name.", UserFriendlyName);
				sMessage = sMessage + Environment.NewLine + string.Format("\t-");
			}
			sMessage += string.Format(" To troubleshoot, temporarily deactivate (turn off) the firewall on \"{0}\" and reconnect.", UserFriendlyName);

			return sMessage;
		}

		///<summary>
		///Performs connectivity checks and returns a description message for the connection diagnosis
		///</summary>
		public string DiagnoseConnection(Diagnosis diagnosistype, ref bool bSucceeded)
		{
			// Port 135 is the default used by this overload and the next one; the outcome is
			// passed back through bSucceeded.
			int port = 135;
			return DiagnoseConnection(diagnosistype, port, ref bSucceeded);
		}


		///<summary>
		///Performs connectivity checks and returns a description message for the connection diagnosis
		///</summary>
		public string DiagnoseConnection(Diagnosis diagnosistype)
		{
			// The success flag from the full overload is discarded here, so only the diagnosis
			// text reaches the caller.
			bool b = false;
			int port = 135;
			return DiagnoseConnection(diagnosistype, port, ref b);
		}

		///<summary>
		///Performs connectivity checks on a given port and returns a description message for the connection diagnosis
		///</summary>
		public string DiagnoseConnection(Diagnosis diagnosistype, int port)
		{
			// Lets a caller pick the port but, like the overload above, discards the success flag.
			bool b = false;
			return DiagnoseConnection(diagnosistype, port, ref b);
		}
		#endregion
	}

}
