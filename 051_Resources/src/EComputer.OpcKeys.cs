/*
 * Builds two fixed tables of COM registration entries, one for the OPC data-access proxy DLL and
 * one for the OPC common-interfaces proxy DLL. Each table is a string[,] whose three columns hold
 * a key path, a value name and the data. Both static methods fill rows in a hard-coded order
 * through a running index, return a new array on each call and share no state. The withpath flag
 * adds one final row whose data is the full path to the DLL in a "General OPC Files" folder under
 * the executable's directory, so the array must be exactly one row longer to hold it. Row
 * positions are fixed, so adding or removing an entry shifts every later index.
 */
using Opc.Ua;
using System.Xml.Serialization;

namespace Resources
{
	#region "OPC"

	public partial class EComputer : Resource, IXmlSerializable
	{

		/// <summary>
		/// Fills the table for the proxy class {39227004-...}. Row 0 is the NumMethods entry for
		/// {3098EDA4-...}, rows 1–2 register the class, and rows 3–68 hold 22 interfaces of three
		/// rows each. Rows 69–70 hold the rest of {3098EDA4-...}, and row 71 exists only when
		/// withpath is true. Worked count: 1 + 2 + 66 + 2 = 71 rows without the path, 72 with it.
		/// </summary>
		static string[,] PopulateOPCProxyKeyArray(bool withpath)
		{

			//The class structure uses named keys and this gives the full path to them considering they are only saved as a pair [2]s

			string[,] keys = new string[withpath ? 72 : 71, 3];

			// Running row index. Each entry's third assignment uses i++ so that the next entry
			// starts on a fresh row, and the optional final row uses plain i because nothing
			// follows it.
			int i = 0;


			// Joined to the front of every key path in this method, so changing it moves all rows
			// to a new root at once.
			string classID = "";


			// Built from the executable's folder, so the path does not depend on where the tool
			// was started from.
			string proxy = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
			// TrimEnd on the previous line removes the trailing backslash that BaseDirectory
			// normally carries, so this join yields a single separator before the subfolder.
			proxy += "\\General OPC Files\\" + "opcproxy.dll";

			string proxyX64 = System.IO.Directory.GetCurrentDirectory();
			proxyX64 += "\\General OPC Files\\" + "OpcProxyX64.dll";

			//
			//NOTE THE ORDER MUST BE THE SAME AS THE INDEXES BELOW CAN BE MAKE TYPESENSITIVE INSTEAD
			//

			keys[i, 0] = classID + @"Interface\{3098EDA4-A006-48B2-A27F-247453959408}\NumMethods";
			// Column 1 is blank on every row except the ThreadingModel row, so for most rows
			// column 0 alone identifies the entry.
			keys[i, 1] = "";
			keys[i++, 2] = "3";


			keys[i, 0] = classID + @"CLSID\{39227004-A18F-4B57-8B0A-5235670F4468}\InProcServer32";
			// The only row in this table with a named value. "Both" is the COM threading model
			// that lets the class load into either apartment type.
			keys[i, 1] = "ThreadingModel";
			keys[i++, 2] = "Both";

			// This is the class key that every ProxyStubClsid32 row below names as its data.
			keys[i, 0] = classID + @"CLSID\{39227004-A18F-4B57-8B0A-5235670F4468}";
			keys[i, 1] = "";
			keys[i++, 2] = "PSFactoryBuffer";

			// Each interface takes three rows in the same order: ProxyStubClsid32 pointing at the
			// class from rows 1–2, the interface key's name, and its NumMethods count. In this
			// first group the interface id is the same as the class id.
			keys[i, 0] = classID + @"Interface\{39227004-A18F-4B57-8B0A-5235670F4468}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39227004-A18F-4B57-8B0A-5235670F4468}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCBrowse";

			keys[i, 0] = classID + @"Interface\{39227004-A18F-4B57-8B0A-5235670F4468}\NumMethods";
			keys[i, 1] = "";
			// Method counts are stored as strings, like every other column, so a caller that needs
			// a number must parse them.
			keys[i++, 2] = "5";


			keys[i, 0] = classID + @"Interface\{730F5F0F-55B1-4C81-9E18-FF8A0904E1FA}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{730F5F0F-55B1-4C81-9E18-FF8A0904E1FA}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCSyncIO2";

			keys[i, 0] = classID + @"Interface\{730F5F0F-55B1-4C81-9E18-FF8A0904E1FA}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "7";


			keys[i, 0] = classID + @"Interface\{3E22D313-F08B-41A5-86C8-95E95CB49FFC}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{3E22D313-F08B-41A5-86C8-95E95CB49FFC}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCItemSamplingMgt";

			keys[i, 0] = classID + @"Interface\{3E22D313-F08B-41A5-86C8-95E95CB49FFC}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "8";


			keys[i, 0] = classID + @"Interface\{85C0B427-2893-4CBC-BD78-E5FC5146F08F}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{85C0B427-2893-4CBC-BD78-E5FC5146F08F}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCItemIO";

			keys[i, 0] = classID + @"Interface\{85C0B427-2893-4CBC-BD78-E5FC5146F08F}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "5";


			keys[i, 0] = classID + @"Interface\{63D5F430-CFE4-11D1-B2C8-0060083BA1FB}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{63D5F430-CFE4-11D1-B2C8-0060083BA1FB}";
			keys[i, 1] = "";
			// This group and the next two use CATID_ names in column 2 instead of I-prefixed
			// names, but they keep the same three-row layout.
			keys[i++, 2] = "CATID_OPCDAServer10";

			keys[i, 0] = classID + @"Interface\{63D5F430-CFE4-11D1-B2C8-0060083BA1FB}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "3";
		

			keys[i, 0] = classID + @"Interface\{63D5F432-CFE4-11D1-B2C8-0060083BA1FB}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{63D5F432-CFE4-11D1-B2C8-0060083BA1FB}";
			keys[i, 1] = "";
			keys[i++, 2] = "CATID_OPCDAServer20";

			keys[i, 0] = classID + @"Interface\{63D5F432-CFE4-11D1-B2C8-0060083BA1FB}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "3";


			keys[i, 0] = classID + @"Interface\{CC603642-66D7-48F1-B69A-B625E73652D7}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{CC603642-66D7-48F1-B69A-B625E73652D7}";
			keys[i, 1] = "";
			keys[i++, 2] = "CATID_OPCDAServer30";

			keys[i, 0] = classID + @"Interface\{CC603642-66D7-48F1-B69A-B625E73652D7}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "3";


			keys[i, 0] = classID + @"Interface\{39C13A4D-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A4D-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCServer";

			keys[i, 0] = classID + @"Interface\{39C13A4D-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "9";


			keys[i, 0] = classID + @"Interface\{39C13A4E-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A4E-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCServerPublicGroups";

			keys[i, 0] = classID + @"Interface\{39C13A4E-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "5";


			keys[i, 0] = classID + @"Interface\{39C13A4F-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A4F-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCBrowseServerAddressSpace";

			keys[i, 0] = classID + @"Interface\{39C13A4F-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "8";


			keys[i, 0] = classID + @"Interface\{39C13A50-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A50-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCGroupStateMgt";

			keys[i, 0] = classID + @"Interface\{39C13A50-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "7";


			keys[i, 0] = classID + @"Interface\{39C13A51-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A51-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCPublicGroupStateMgt";

			keys[i, 0] = classID + @"Interface\{39C13A51-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "5";


			keys[i, 0] = classID + @"Interface\{39C13A52-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A52-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCSyncIO";

			keys[i, 0] = classID + @"Interface\{39C13A52-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "5";


			keys[i, 0] = classID + @"Interface\{39C13A53-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A53-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCAsyncIO";

			keys[i, 0] = classID + @"Interface\{39C13A53-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "7";


			keys[i, 0] = classID + @"Interface\{39C13A54-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A54-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCItemMgt";

			keys[i, 0] = classID + @"Interface\{39C13A54-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "10";


			keys[i, 0] = classID + @"Interface\{39C13A55-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A55-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IEnumOPCItemAttributes";

			keys[i, 0] = classID + @"Interface\{39C13A55-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "7";


			keys[i, 0] = classID + @"Interface\{8E368666-D72E-4F78-87ED-647611C61C9F}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{8E368666-D72E-4F78-87ED-647611C61C9F}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCGroupStateMgt2";

			keys[i, 0] = classID + @"Interface\{8E368666-D72E-4F78-87ED-647611C61C9F}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "9";


			keys[i, 0] = classID + @"Interface\{39C13A70-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A70-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCDataCallback";

			keys[i, 0] = classID + @"Interface\{39C13A70-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "7";


			keys[i, 0] = classID + @"Interface\{39C13A71-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A71-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCAsyncIO2";

			keys[i, 0] = classID + @"Interface\{39C13A71-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "9";


			keys[i, 0] = classID + @"Interface\{39C13A72-011E-11D0-9675-0020AFD8ADB3}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{39C13A72-011E-11D0-9675-0020AFD8ADB3}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCItemProperties";

			keys[i, 0] = classID + @"Interface\{39C13A72-011E-11D0-9675-0020AFD8ADB3}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "6";


			keys[i, 0] = classID + @"Interface\{0967B97B-36EF-423E-B6F8-6BFF1E40D39D}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{0967B97B-36EF-423E-B6F8-6BFF1E40D39D}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCAsyncIO3";

			keys[i, 0] = classID + @"Interface\{0967B97B-36EF-423E-B6F8-6BFF1E40D39D}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "12";


			keys[i, 0] = classID + @"Interface\{5946DA93-8B39-4EC8-AB3D-AA73DF5BC86F}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{5946DA93-8B39-4EC8-AB3D-AA73DF5BC86F}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCItemDeadbandMgt";

			keys[i, 0] = classID + @"Interface\{5946DA93-8B39-4EC8-AB3D-AA73DF5BC86F}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "6";


			// The {3098EDA4-...} group is split. Its NumMethods row was written first at row 0, so
			// only two rows appear here, at 69 and 70, and i finishes at 71.
			keys[i, 0] = classID + @"Interface\{3098EDA4-A006-48B2-A27F-247453959408}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{39227004-A18F-4B57-8B0A-5235670F4468}";

			keys[i, 0] = classID + @"Interface\{3098EDA4-A006-48B2-A27F-247453959408}";
			keys[i, 1] = "";
			keys[i++, 2] = "CATID_XMLDAServer10";


			//
			//THE NEXT MUST BE OFF BY ONE IF NOT WITH PATH
			//
			if (withpath)
			{
				// Written at index 71 without i++, which is the last slot of the 72-row array.
				// This row uses the same InProcServer32 key as row 1, with a blank value name and
				// the DLL path as data.
				keys[i, 0] = classID + @"CLSID\{39227004-A18F-4B57-8B0A-5235670F4468}\InProcServer32";
				keys[i, 1] = "";
				keys[i, 2] = proxy;
			}

			// When withpath is false the last row is 70 and no row carries a file path.
			return keys;

		}

		/// <summary>
		/// Builds the same layout for the common-interfaces class {13486D50-...}. Row 0 is
		/// NumMethods for {F31DFDE2-...}, rows 1–2 register the class, rows 3–14 hold four
		/// three-row interface groups, and rows 15–16 hold the rest of {F31DFDE2-...}. Row 17 is
		/// added only with withpath. Worked count: 1 + 2 + 12 + 2 = 17 rows, or 18.
		/// </summary>
		static string[,] PopulateOPCCommonKeyArray(bool withpath)
		{

			//The class structure uses named keys and this gives the full path to them considering they are only saved as a pair [2]s

			string[,] keys = new string[withpath ? 18 : 17, 3];

			// The same running-index pattern applies: i++ on each entry's third column and plain i
			// on the final optional row.
			int i = 0;


			string classID = "";


			// Also resolved against the executable's folder.
			string proxy = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
			// The second DLL sits in the same subfolder as the first, found the same way from
			// BaseDirectory.
			proxy += "\\General OPC Files\\" + "opccomn_ps.dll";

			string proxyX64 = System.IO.Directory.GetCurrentDirectory();
			proxyX64 += "\\General OPC Files\\" + "OpcComn_psX64.dll";

			//
			//NOTE THE ORDER MUST BE THE SAME AS THE INDEXES BELOW CAN BE MAKE TYPESENSITIVE INSTEAD
			//

			keys[i, 0] = classID + @"Interface\{F31DFDE2-07B6-11D2-B2D8-0060083BA1FB}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "8";


			keys[i, 0] = classID + @"CLSID\{13486D50-4821-11D2-A494-3CB306C10000}\InProcServer32";
			// This is again the only named value in the table, marking the class as usable from
			// either apartment type.
			keys[i, 1] = "ThreadingModel";
			keys[i++, 2] = "Both";

			keys[i, 0] = classID + @"CLSID\{13486D50-4821-11D2-A494-3CB306C10000}";
			keys[i, 1] = "";
			keys[i++, 2] = "PSFactoryBuffer";

			// As in the proxy table, the first interface id equals the class id, and every later
			// ProxyStubClsid32 row points back to this class.
			keys[i, 0] = classID + @"Interface\{13486D50-4821-11D2-A494-3CB306C10000}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{13486D50-4821-11D2-A494-3CB306C10000}";

			keys[i, 0] = classID + @"Interface\{13486D50-4821-11D2-A494-3CB306C10000}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCServerList";

			keys[i, 0] = classID + @"Interface\{13486D50-4821-11D2-A494-3CB306C10000}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "6";


			keys[i, 0] = classID + @"Interface\{9DD0B56C-AD9E-43EE-8305-487F3188BF7A}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{13486D50-4821-11D2-A494-3CB306C10000}";

			keys[i, 0] = classID + @"Interface\{9DD0B56C-AD9E-43EE-8305-487F3188BF7A}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCServerList2";

			keys[i, 0] = classID + @"Interface\{9DD0B56C-AD9E-43EE-8305-487F3188BF7A}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "6";



			keys[i, 0] = classID + @"Interface\{55C382C8-21C7-4E88-96C1-BECFB1E3F483}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{13486D50-4821-11D2-A494-3CB306C10000}";

			keys[i, 0] = classID + @"Interface\{55C382C8-21C7-4E88-96C1-BECFB1E3F483}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCEnumGUID";

			keys[i, 0] = classID + @"Interface\{55C382C8-21C7-4E88-96C1-BECFB1E3F483}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "7";



			keys[i, 0] = classID + @"Interface\{F31DFDE1-07B6-11D2-B2D8-0060083BA1FB}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{13486D50-4821-11D2-A494-3CB306C10000}";

			keys[i, 0] = classID + @"Interface\{F31DFDE1-07B6-11D2-B2D8-0060083BA1FB}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCShutdown";

			keys[i, 0] = classID + @"Interface\{F31DFDE1-07B6-11D2-B2D8-0060083BA1FB}\NumMethods";
			keys[i, 1] = "";
			keys[i++, 2] = "4";



			// The split group finishes here. Its NumMethods row sits at row 0, so these two rows
			// land at 15 and 16 and leave i at 17.
			keys[i, 0] = classID + @"Interface\{F31DFDE2-07B6-11D2-B2D8-0060083BA1FB}\ProxyStubClsid32";
			keys[i, 1] = "";
			keys[i++, 2] = "{13486D50-4821-11D2-A494-3CB306C10000}";

			keys[i, 0] = classID + @"Interface\{F31DFDE2-07B6-11D2-B2D8-0060083BA1FB}";
			keys[i, 1] = "";
			keys[i++, 2] = "IOPCCommon";

			//
			//THE NEXT MUST BE OFF BY ONE IF NOT WITH PATH
			//
			if (withpath)
			{
				// Index 17 is the last slot of the 18-row array. The blank value name and the
				// common DLL path are paired with the ThreadingModel row at index 1 on the same
				// key.
				keys[i, 0] = classID + @"CLSID\{13486D50-4821-11D2-A494-3CB306C10000}\InProcServer32";
				keys[i, 1] = "";
				keys[i, 2] = proxy;
			}

			// The caller gets a new array each time. Without withpath, index 16 is the last row.
			return keys;

		}

	}
	#endregion

}
