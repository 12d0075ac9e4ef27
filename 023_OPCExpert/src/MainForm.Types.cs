/*
 * Declares the helper types that the main form uses: small records, enums, delegate signatures and
 * Win32 interop structs. ItemUpdate pairs an item with a property name, and MethodToPerform pairs
 * a pending operation with the time it started. RightClickTreeNode holds a named context-menu
 * entry for a tree node. Drive reads a volume's name, file system and serial number through the
 * Win32 GetVolumeInformation call and returns null when the call fails.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using Resources;
using Resources.Modals;
using System.Runtime.InteropServices;
using Expert_Server_Configuration;
using CommonInterfaces.Modals;

namespace OPCExpert
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Value type, so each copy carries its own item reference and property name.
		/// </summary>
		private struct ItemUpdate
		{
			public EItem item;
			public string property;

			public ItemUpdate(EItem item, string property)
			{
				this.item = item;
				this.property = property;
			}
		}

		/// <summary>
		/// Pairs one operation from the Method enum with a start time.
		/// </summary>
		public class MethodToPerform
		{
			private Method m_method;
			private DateTime m_starttime;

			public Method Method
			{
				get { return m_method; }
				set { m_method = value; }
			}

            public DateTime StartTime
            {
                get { return m_starttime; }
                set { m_starttime = value; }
            }

            public MethodToPerform(Method method)
			{
				m_method = method;
				// A start time that was never assigned can be recognised by comparing it with
				// DateTime.MinValue.
				m_starttime = DateTime.MinValue;
			}
		}

    /// <summary>
    /// Values are implicit ordinals, so BridgeBETA is 3 and Archive is 4, continuing the numbering
    /// noted on the first three members.
    /// </summary>
    public enum ListViewTypes
    {
        RealTime, //0
        Calculated, //1
        Bridge, //2
        BridgeBETA,
        Archive
    }

    /// <summary>
    /// Implicit values run from Type = 0 to DataType = 11. If the code casts these members to int
    /// as column indices, reordering them changes which column each one refers to.
    /// </summary>
    private enum ListViewColumns
    {
      Type,
      Status,
      Alarm,
      Computer,
      OPCServer,
      ItemLocation,
      Item,
      Value,
      TimeStamp,
      Quality,
      UpdateRate,
      DataType
    }

    public enum ProgrammingCodeLanguage
    {
      C,
      CPlusPlus,
      CSharp,
      Java,
      Javascript,
      JQuery,
      NodeJS,
      VisualBasic,
      PHP,
      Python
    }

    /// <summary>
    /// Ordinals start at Write = 0 and end at AsyncPortScanComputer = 11. Inserting a member in the
    /// middle shifts every later value.
    /// </summary>
    public enum Method
    {
      Write,
      Read,
      Delete,
      ConnectToServer,
      DisconnectServer,
      Browse,
      DiscoverEndPoints,
      SubscribeItems,
      ChangeUpdateRate,
      GetItemProperties,
      BrowseSpecific,
      AsyncPortScanComputer
    }

    /// <summary>
    /// Mirrors the native COM SOLE_AUTHENTICATION_SERVICE structure. Sequential layout keeps the
    /// fields in declaration order, which must match the native field order for marshalling to line
    /// up.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct SOLE_AUTHENTICATION_SERVICE
    {
      public uint dwAuthnSvc;
      public uint AuthzService;
      /// <summary>
      /// Marshals the principal name as a pointer to a UTF-16 string, whatever the struct's CharSet
      /// says.
      /// </summary>
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pPrincipalName;
      public int HResult;
    }

    /// <summary>
    /// Delegate signatures that let methods with these parameter lists be stored or passed, for
    /// example to Control.Invoke.
    /// </summary>
    public delegate void delVoidResource(Resource rServer);
    public delegate bool delBoolResource(Resource r);
    public delegate void delVoidUAServer(UAServer rServer);
    public delegate void delVoidUAServerdirectory(UAServer rServer, string directory);
    public delegate void delVoidTrendItem(List<TrendValue> tItem, UAServer serv);

    public delegate void delVoidTreeNode(TreeNode t);
    public delegate void delVoidTreeNodestring(TreeNode t, string s);
    public delegate void delVoidAddResource(Resource rTempResource, TreeNode ParentNode, string sPath, string sName);
    public delegate void delVoidAddResourceOverLoad(Resource rTempResource, string sPath, string sName);
    public delegate void delVoidAddTreeNode(Resource rTempResource, TreeNode ParentNode, string sPath, string sName);
    public delegate void delVoidPropChanged(Object sender, PropertyChangedEventArgs data);
    public delegate void delVoidEventChanged(Object sender, EventArgs data);

    public delegate void delvoidboolboolboolstring(bool b, bool bb, bool bbb, string s);
    public delegate void delVoidListItems(List<EItem> lItemsToAdd);
    public delegate void delVoidListResource(List<Resource> lItemsToAdd);
    public delegate void delvoidEServerListItemsCSV(EServer server, List<EItem> items);
    public delegate void delVoidEItem(EItem rServer);
    public delegate void delvoidStringResource(string i, Resource r);
    public delegate void delvoidintResource(int i, Resource r);
    public delegate void delVoidboolResource(bool b, Resource r);
    public delegate void delvoidInt(long lmemory);
    public delegate void delvoidCustomProgressBar(CustomProgressBar c);
    public delegate void delVoidAESource(AESource item);
    public delegate void delvoidServerTab(ServerTab s);

    public delegate System.Windows.Forms.TreeNode delTreeNodeString(TreeNode parent, string name);
    public delegate bool delboolResourceList(List<Resource> rList);
    public delegate System.Windows.Forms.TreeNode delTreeNodeResource(TreeNode parent, Resource rServer);
    public delegate ListView delListview();
    public delegate ListView delListviewEServer(EServer s);
    public delegate bool delboolBrowseType(EComputer.BrowseType rType);
    public delegate EVirtualItem delitemResourceResourceBool(EItem i, EItem r, bool b);
    public delegate System.Windows.Forms.TreeNode delTreenodeVoid();

    public delegate void delvoidObjectRunWorkerCompletedEventArgs(Object sender, RunWorkerCompletedEventArgs e);
    public delegate void delvoidobject(object i);
    public delegate void delvoidstring(string s);
    public delegate void delvoidEComputerEServer(EComputer computer, EServer server);
    public delegate void delvoidListViewItem(ListViewItem lvi);
    public delegate bool delBoolListViewEItem(ListView serverlistview, EItem item);
    public delegate void delvoidItemValueCollection(Opc.Hda.ItemValueCollection i);
    public delegate void delUpdateListView(Opc.Da.ItemValueResult[] values);
    public delegate bool delBoolListViewListItems(ListView lv, List<EItem> lItemsToAdd);
    public delegate bool delBoolListViewListViewItems(ListView lv, List<ListViewItem> lItemsToAdd);


    /// <summary>
    /// Matches the layout of the Win32 ICONINFO structure. fIcon is true for an icon and false for
    /// a cursor, the hotspot fields apply to cursors, and the two IntPtr fields are bitmap handles.
    /// </summary>
    public struct IconInfo
    {
      public bool fIcon;
      public int xHotspot;
      public int yHotspot;
      public IntPtr hbmMask;
      public IntPtr hbmColor;
    }

    public delegate void delClearLists(object sender);
    public delegate void delCreateSignal(EItem i, EVirtualServer vserv);
    #region Nested Type: RightClickTreeNode

    /// <summary>
    /// Marked serializable so instances can pass through .NET serialization. ToString returns Name,
    /// so list and tree controls that display objects show that name.
    /// </summary>
    [Serializable()]
    public class RightClickTreeNode
    {
      public string Name;
      public ToolStripMenuItem TSMI;
      public String FunctionName;
      public bool Browsed;

      public RightClickTreeNode(string _Name, ToolStripMenuItem _TSMI, string _FunctionName)
      {
        Name = _Name;
        TSMI = _TSMI;
        FunctionName = _FunctionName;
        // Every new entry starts unbrowsed.
        Browsed = false;
      }

      public override string ToString()
      {
        return Name;
      }
    }

    #endregion

		public class Drive
		{
			/// <summary>
			/// SetLastError lets Marshal.GetLastWin32Error report why a call failed. CharSet.Auto
			/// selects the wide-character entry point on modern Windows.
			/// </summary>
			[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
			static extern bool GetVolumeInformation(
				string rootPathName,
				StringBuilder volumeNameBuffer,
				int volumeNameSize,
				ref uint volumeSerialNumber,
				ref uint maximumComponentLength,
				ref uint fileSystemFlags,
				StringBuilder fileSystemNameBuffer,
				int nFileSystemNameSize);

			public string VolumeName { get; private set; }
			public string FileSystemName { get; private set; }
			public uint SerialNumber { get; private set; }
			public string DriveLetter { get; private set; }

			public static Drive GetDrive(string driveLetter)
			{
				// Both buffers hold 255 characters, and the sizes passed in the call below must
				// not exceed this capacity.
				StringBuilder volumeName = new StringBuilder(255);
				uint serialNumber = default(uint);
				uint maxCompLength = default(uint);
				uint fileSystemFlags = default(uint);
				StringBuilder fileSystemName = new StringBuilder(255);

				// The root path is built as the letter plus ":\". A driveLetter of "C" gives
				// "C:\", while passing "C:" would give "C::\" and the call would fail.
				var success = GetVolumeInformation(
					rootPathName: $"{driveLetter}:\\",
					volumeNameBuffer: volumeName,
					volumeNameSize: 255,
					volumeSerialNumber: ref serialNumber,
					maximumComponentLength: ref maxCompLength,
					fileSystemFlags: ref fileSystemFlags,
					fileSystemNameBuffer: fileSystemName,
					nFileSystemNameSize: 255);

				if (success)
				{
					// The StringBuilders now hold the text the API wrote, and ToString copies it
					// into the properties.
					return new Drive
					{
						DriveLetter = driveLetter,
						FileSystemName = fileSystemName.ToString(),
						VolumeName = volumeName.ToString(),
						SerialNumber = serialNumber
					};
				}

				// Failure, such as an absent drive, yields null rather than an exception, so
				// callers must check the result.
				return null;
			}
		}
	}
}
