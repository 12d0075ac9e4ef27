/*
 * Builds Windows registry data for OPC COM components and installs an OPC server as a Windows
 * service. The static table builder returns fixed registry entries for OPC proxy/stub DLLs and
 * automation DLLs kept in the application's Expert directory. InstallExpertServer and
 * UninstallExpertServer each fill a ServerInfo with one fixed identity and pass it to
 * InstallMimicServer or UninstallMimicServer. InstallMimicServer first requires administrator
 * rights. It then writes the key set from PopulateServerServiceKeyArray one key at a time,
 * registers the service executable, stops any running instance and sets the service description
 * with sc on a separate thread. Only service installation is handled; a non-service request
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Debugging;
using Newtonsoft.Json.Linq;
using RpnParser.NewFormulaParser;
using RpnParser;
using CommonInterfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;

namespace Resources
{
    public partial class EComputer : Resource, IXmlSerializable
    {
        /// <summary>
        /// Builds a 123-row, three-column table of COM registry entries and does not touch the
        /// registry itself. Column 0 is a key path under a CLSID, Interface or ProgID name, column
        /// 1 is a value name, and column 2 is the data. Column 1 holds ThreadingModel only on the
        /// rows that give a server DLL's threading model and is empty on every other row. A new
        /// array is built on each call, so a caller may change its copy freely.
        /// </summary>
        static public string[,] PopulateAllSecondaryOPCFeaturesArray()
        {
            // Row cursor. Each entry takes three statements, and only the third uses ivalue++, so
            // the index advances once per row. After the last row, at index 122, it reaches 123,
            // which is the array's row count.
            int ivalue = 0;
            // The 123 must equal the number of entries written below. Adding an entry without
            // raising it throws IndexOutOfRangeException at that entry. Removing one leaves
            // trailing rows whose three cells are null.
            string[,] aRegistryCreator = new string[123, 3];
            // Folder that holds every DLL named in the table. File names are appended with a
            // literal backslash rather than Path.Combine, giving paths such as
            // <ExpertDirectory>\General OPC Files\opcbc_ps.dll.
            string RegistryStringVariable = Path.Combine(LogTrace.ExpertDirectory, "General OPC Files");
            // First proxy/stub group, for opcbc_ps.dll. The CLSID's InProcServer32 key appears in
            // two rows because each row carries a single value: the DLL path in one and
            // ThreadingModel in the other. A third row gives the CLSID key the name
            // PSFactoryBuffer.
            aRegistryCreator[ivalue, 0] = @"CLSID\{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = RegistryStringVariable + @"\opcbc_ps.dll";
            aRegistryCreator[ivalue, 0] = @"CLSID\{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "ThreadingModel";
            aRegistryCreator[ivalue++, 2] = "Both";
            aRegistryCreator[ivalue, 0] = @"CLSID\{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "PSFactoryBuffer";
            // Each interface gets three rows: ProxyStubClsid32 naming the group's CLSID, so COM
            // marshals it through that group's DLL; the interface name; and NumMethods as a
            // decimal string. The same three-row pattern repeats for every interface in the table.
            aRegistryCreator[ivalue, 0] = @"Interface\{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}";
            aRegistryCreator[ivalue, 0] = @"Interface\{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCBatchServer";
            aRegistryCreator[ivalue, 0] = @"Interface\{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "5";
            // This and the following interfaces have their own GUIDs but still name the group's
            // CLSID in ProxyStubClsid32, which is how one proxy/stub DLL serves several
            // interfaces.
            aRegistryCreator[ivalue, 0] = @"Interface\{843DE67B-B0C9-11D4-A0B7-000102A980B1}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}";
            aRegistryCreator[ivalue, 0] = @"Interface\{843DE67B-B0C9-11D4-A0B7-000102A980B1}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "CATID_OPCBatchServer20";
            aRegistryCreator[ivalue, 0] = @"Interface\{843DE67B-B0C9-11D4-A0B7-000102A980B1}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "3";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA0-E23E-11D2-AFA7-00C04F539421}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA0-E23E-11D2-AFA7-00C04F539421}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "CATID_OPCBatchServer10";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA0-E23E-11D2-AFA7-00C04F539421}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "3";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA2-E23E-11D2-AFA7-00C04F539421}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA2-E23E-11D2-AFA7-00C04F539421}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IEnumOPCBatchSummary";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA2-E23E-11D2-AFA7-00C04F539421}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "8";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA3-E23E-11D2-AFA7-00C04F539421}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA3-E23E-11D2-AFA7-00C04F539421}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCEnumerationSets";
            aRegistryCreator[ivalue, 0] = @"Interface\{A8080DA3-E23E-11D2-AFA7-00C04F539421}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "6";
            aRegistryCreator[ivalue, 0] = @"Interface\{895A78CF-B0C5-11D4-A0B7-000102A980B1}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{8BB4ED50-B314-11D3-B3EA-00C04F8ECEAA}";
            aRegistryCreator[ivalue, 0] = @"Interface\{895A78CF-B0C5-11D4-A0B7-000102A980B1}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCBatchServer2";
            aRegistryCreator[ivalue, 0] = @"Interface\{895A78CF-B0C5-11D4-A0B7-000102A980B1}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "4";
            // Second proxy/stub group, for OpcCmdPs.dll, built the same way. Its first interface
            // uses the same GUID as the proxy/stub CLSID, and the three interfaces after it point
            // back to that CLSID.
            aRegistryCreator[ivalue, 0] = @"CLSID\{3104B525-2016-442D-9696-1275DE978778}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = RegistryStringVariable + @"\OpcCmdPs.dll";
            aRegistryCreator[ivalue, 0] = @"CLSID\{3104B525-2016-442D-9696-1275DE978778}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "ThreadingModel";
            aRegistryCreator[ivalue++, 2] = "Both";
            aRegistryCreator[ivalue, 0] = @"CLSID\{3104B525-2016-442D-9696-1275DE978778}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "PSFactoryBuffer";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B525-2016-442D-9696-1275DE978778}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{3104B525-2016-442D-9696-1275DE978778}";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B525-2016-442D-9696-1275DE978778}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCCommandInformation";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B525-2016-442D-9696-1275DE978778}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "7";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B526-2016-442D-9696-1275DE978778}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{3104B525-2016-442D-9696-1275DE978778}";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B526-2016-442D-9696-1275DE978778}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCCommandExecution";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B526-2016-442D-9696-1275DE978778}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "9";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B527-2016-442D-9696-1275DE978778}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{3104B525-2016-442D-9696-1275DE978778}";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B527-2016-442D-9696-1275DE978778}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCComandCallback";
            aRegistryCreator[ivalue, 0] = @"Interface\{3104B527-2016-442D-9696-1275DE978778}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "4";
            aRegistryCreator[ivalue, 0] = @"Interface\{2D869D5C-3B05-41FB-851A-642FB2B801A0}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{3104B525-2016-442D-9696-1275DE978778}";
            aRegistryCreator[ivalue, 0] = @"Interface\{2D869D5C-3B05-41FB-851A-642FB2B801A0}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "CATID_OPCCMDServer10";
            aRegistryCreator[ivalue, 0] = @"Interface\{2D869D5C-3B05-41FB-851A-642FB2B801A0}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "3";
            // The automation server entries differ from the proxy/stub groups. A versioned ProgID
            // and a version-independent ProgID each get a display name and a CLSID subkey. The
            // CLSID key links back through ProgID and VersionIndependentProgID subkeys, and its
            // InprocServer32 is OPCDAAuto.dll.
            aRegistryCreator[ivalue, 0] = @"OPC.Automation.1";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC Automation 2.0 Server Object";
            aRegistryCreator[ivalue, 0] = @"OPC.Automation.1\CLSID";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "{28E68F9A-8D75-11D1-8DC3-3C302A000000}";
            aRegistryCreator[ivalue, 0] = @"OPC.Automation";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC Automation 2.0 Server Object";
            aRegistryCreator[ivalue, 0] = @"OPC.Automation\CLSID";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "{28E68F9A-8D75-11D1-8DC3-3C302A000000}";
            aRegistryCreator[ivalue, 0] = @"CLSID\{28E68F9A-8D75-11D1-8DC3-3C302A000000}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC Automation 2.0 Server Object";
            aRegistryCreator[ivalue, 0] = @"CLSID\{28E68F9A-8D75-11D1-8DC3-3C302A000000}\ProgID";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC.Automation.1";
            aRegistryCreator[ivalue, 0] = @"CLSID\{28E68F9A-8D75-11D1-8DC3-3C302A000000}\VersionIndependentProgID";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC.Automation";
            // These rows spell InprocServer32 with a lowercase p. Registry key names are not
            // case-sensitive, so this addresses the same key as the InProcServer32 spelling used
            // in the proxy/stub groups.
            aRegistryCreator[ivalue, 0] = @"CLSID\{28E68F9A-8D75-11D1-8DC3-3C302A000000}\InprocServer32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = RegistryStringVariable + @"\OPCDAAuto.dll";
            aRegistryCreator[ivalue, 0] = @"CLSID\{28E68F9A-8D75-11D1-8DC3-3C302A000000}\InprocServer32";
            aRegistryCreator[ivalue, 1] = "ThreadingModel";
            aRegistryCreator[ivalue++, 2] = "both";
            // A second automation class, registered the same way under the Activator ProgIDs. It
            // uses the same OPCDAAuto.dll and the same display name as the class above, so only
            // its CLSID and ProgIDs tell the two apart.
            aRegistryCreator[ivalue, 0] = @"OPC.Automation.Activator.1";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC Automation 2.0 Server Object";
            aRegistryCreator[ivalue, 0] = @"OPC.Automation.Activator.1\CLSID";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "{860A4801-46A4-478B-A776-7F3A019369E3}";
            aRegistryCreator[ivalue, 0] = @"OPC.Automation.Activator";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC Automation 2.0 Server Object";
            aRegistryCreator[ivalue, 0] = @"OPC.Automation.Activator\CLSID";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "{860A4801-46A4-478B-A776-7F3A019369E3}";
            aRegistryCreator[ivalue, 0] = @"CLSID\{860A4801-46A4-478B-A776-7F3A019369E3}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC Automation 2.0 Server Object";
            aRegistryCreator[ivalue, 0] = @"CLSID\{860A4801-46A4-478B-A776-7F3A019369E3}\ProgID";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC.Automation.Activator.1";
            aRegistryCreator[ivalue, 0] = @"CLSID\{860A4801-46A4-478B-A776-7F3A019369E3}\VersionIndependentProgID";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPC.Automation.Activator";
            aRegistryCreator[ivalue, 0] = @"CLSID\{860A4801-46A4-478B-A776-7F3A019369E3}\InprocServer32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = RegistryStringVariable + @"\OPCDAAuto.dll";
            aRegistryCreator[ivalue, 0] = @"CLSID\{860A4801-46A4-478B-A776-7F3A019369E3}\InprocServer32";
            aRegistryCreator[ivalue, 1] = "ThreadingModel";
            aRegistryCreator[ivalue++, 2] = "both";
            // Proxy/stub group for opchda_ps.dll. The ten interfaces after the first one follow
            // the same three-row pattern and all point back to this CLSID.
            aRegistryCreator[ivalue, 0] = @"CLSID\{7DE5B060-E089-11D2-A5E6-000086339399}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = RegistryStringVariable + @"\opchda_ps.dll";
            aRegistryCreator[ivalue, 0] = @"CLSID\{7DE5B060-E089-11D2-A5E6-000086339399}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "ThreadingModel";
            aRegistryCreator[ivalue++, 2] = "Both";
            aRegistryCreator[ivalue, 0] = @"CLSID\{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "PSFactoryBuffer";
            aRegistryCreator[ivalue, 0] = @"Interface\{7DE5B060-E089-11D2-A5E6-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "CATID_OPCHDAServer10";
            aRegistryCreator[ivalue, 0] = @"Interface\{7DE5B060-E089-11D2-A5E6-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "3";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B0-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B0-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_Server";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B0-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "10";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B1-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B1-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_Browser";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B1-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "7";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B2-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B2-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_SyncRead";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B2-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "8";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B3-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B3-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_SyncUpdate";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B3-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "9";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B4-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B4-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_SyncAnnotations";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B4-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "6";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B5-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B5-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_AsyncRead";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B5-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "11";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B6-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B6-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_AsyncUpdate";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B6-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "10";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B7-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B7-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_AsyncAnnotations";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B7-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "7";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B8-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B8-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_Playback";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B8-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "6";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B9-DEE0-11D2-A5E5-000086339399}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7DE5B060-E089-11D2-A5E6-000086339399}";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B9-DEE0-11D2-A5E5-000086339399}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCHDA_DataCallback";
            aRegistryCreator[ivalue, 0] = @"Interface\{1F1217B9-DEE0-11D2-A5E5-000086339399}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "12";
            // Proxy/stub group for opcsec_ps.dll. It has one interface after the one that shares
            // the CLSID's GUID.
            aRegistryCreator[ivalue, 0] = @"CLSID\{7AA83A01-6C77-11D3-84F9-00008630A38B}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = RegistryStringVariable + @"\opcsec_ps.dll";
            aRegistryCreator[ivalue, 0] = @"CLSID\{7AA83A01-6C77-11D3-84F9-00008630A38B}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "ThreadingModel";
            aRegistryCreator[ivalue++, 2] = "Both";
            aRegistryCreator[ivalue, 0] = @"CLSID\{7AA83A01-6C77-11D3-84F9-00008630A38B}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "PSFactoryBuffer";
            aRegistryCreator[ivalue, 0] = @"Interface\{7AA83A01-6C77-11D3-84F9-00008630A38B}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7AA83A01-6C77-11D3-84F9-00008630A38B}";
            aRegistryCreator[ivalue, 0] = @"Interface\{7AA83A01-6C77-11D3-84F9-00008630A38B}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCSecurityNT";
            aRegistryCreator[ivalue, 0] = @"Interface\{7AA83A01-6C77-11D3-84F9-00008630A38B}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "6";
            aRegistryCreator[ivalue, 0] = @"Interface\{7AA83A02-6C77-11D3-84F9-00008630A38B}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{7AA83A01-6C77-11D3-84F9-00008630A38B}";
            aRegistryCreator[ivalue, 0] = @"Interface\{7AA83A02-6C77-11D3-84F9-00008630A38B}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCSecurityPrivate";
            aRegistryCreator[ivalue, 0] = @"Interface\{7AA83A02-6C77-11D3-84F9-00008630A38B}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "6";
            // Last group, for opc_aeps.dll. Six further interfaces follow the one that shares the
            // CLSID's GUID.
            aRegistryCreator[ivalue, 0] = @"CLSID\{58E13251-AC87-11D1-84D5-00608CB8A7E9}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = RegistryStringVariable + @"\opc_aeps.dll";
            aRegistryCreator[ivalue, 0] = @"CLSID\{58E13251-AC87-11D1-84D5-00608CB8A7E9}\InProcServer32";
            aRegistryCreator[ivalue, 1] = "ThreadingModel";
            aRegistryCreator[ivalue++, 2] = "Both";
            aRegistryCreator[ivalue, 0] = @"CLSID\{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "PSFactoryBuffer";
            aRegistryCreator[ivalue, 0] = @"Interface\{58E13251-AC87-11D1-84D5-00608CB8A7E9}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 0] = @"Interface\{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "OPCEventServerCATID";
            aRegistryCreator[ivalue, 0] = @"Interface\{58E13251-AC87-11D1-84D5-00608CB8A7E9}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "3";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168851-5783-11D1-84A0-00608CB8A7E9}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168851-5783-11D1-84A0-00608CB8A7E9}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCEventServer";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168851-5783-11D1-84A0-00608CB8A7E9}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "19";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168855-5783-11D1-84A0-00608CB8A7E9}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168855-5783-11D1-84A0-00608CB8A7E9}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCEventSubscriptionMgt";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168855-5783-11D1-84A0-00608CB8A7E9}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "11";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168857-5783-11D1-84A0-00608CB8A7E9}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168857-5783-11D1-84A0-00608CB8A7E9}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCEventAreaBrowser";
            aRegistryCreator[ivalue, 0] = @"Interface\{65168857-5783-11D1-84A0-00608CB8A7E9}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "7";
            aRegistryCreator[ivalue, 0] = @"Interface\{6516885F-5783-11D1-84A0-00608CB8A7E9}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 0] = @"Interface\{6516885F-5783-11D1-84A0-00608CB8A7E9}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCEventSink";
            aRegistryCreator[ivalue, 0] = @"Interface\{6516885F-5783-11D1-84A0-00608CB8A7E9}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "4";
            aRegistryCreator[ivalue, 0] = @"Interface\{71BBE88E-9564-4BCD-BCFC-71C558D94F2D}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 0] = @"Interface\{71BBE88E-9564-4BCD-BCFC-71C558D94F2D}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCEventServer2";
            aRegistryCreator[ivalue, 0] = @"Interface\{71BBE88E-9564-4BCD-BCFC-71C558D94F2D}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "25";
            aRegistryCreator[ivalue, 0] = @"Interface\{94C955DC-3684-4CCB-AFAB-F898CE19AAC3}\ProxyStubClsid32";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = @"{58E13251-AC87-11D1-84D5-00608CB8A7E9}";
            aRegistryCreator[ivalue, 0] = @"Interface\{94C955DC-3684-4CCB-AFAB-F898CE19AAC3}";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "IOPCEventSubscriptionMgt2";
            aRegistryCreator[ivalue, 0] = @"Interface\{94C955DC-3684-4CCB-AFAB-F898CE19AAC3}\NumMethods";
            aRegistryCreator[ivalue, 1] = "";
            aRegistryCreator[ivalue++, 2] = "13";

            // At this point ivalue is 123, so every row has been filled before the array is
            // returned.
            return aRegistryCreator;
        }

        /// <summary>
        /// Installs the application's own server as a service with a fixed identity. The result is
        /// InstallMimicServer's: false when the user is not an administrator or a key write fails.
        /// Because installasaservice is passed through unchanged, passing false ends in
        /// NotSupportedException for an administrator.
        /// </summary>
        static public bool InstallExpertServer(bool installasaservice, string serverurl)
        {
            CommonInterfaces.Utilities.ServerInfo serverinstallationinfo = new CommonInterfaces.Utilities.ServerInfo();
            // GUID, ProgID and Description must stay identical to the values in
            // UninstallExpertServer. If they are changed on one side only, install and uninstall
            // address different servers.
            serverinstallationinfo.GUID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000";
            serverinstallationinfo.ProgID = "OPC.Expert.Classic.Server";
            serverinstallationinfo.Description = "OPC Expert Classic Server";
            serverinstallationinfo.Vendor = "Fabrikam Learning";
            serverinstallationinfo.Type = CommonInterfaces.Utilities.ServerType.OPC_UA;
            // preid and itempreid are passed as empty strings, and serverurl is forwarded as the
            // UA server URL. The connection type matches the server type set just above.
            return EComputer.InstallMimicServer(installasaservice, serverinstallationinfo, CommonInterfaces.Utilities.ServerConnectionType.OPC_UA, "", "", serverurl);
        }

        /// <summary>
        /// Unlike its install counterpart, this is an instance method, although it reads no
        /// instance state. bservice is passed through unchanged, and the target machine is fixed to
        /// localhost.
        /// </summary>
        public bool UninstallExpertServer(bool bservice)
        {
            CommonInterfaces.Utilities.ServerInfo serverinstallationinfo = new CommonInterfaces.Utilities.ServerInfo();
            serverinstallationinfo.GUID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000";
            serverinstallationinfo.ProgID = "OPC.Expert.Classic.Server";
            serverinstallationinfo.Description = "OPC Expert Classic Server";
            serverinstallationinfo.Vendor = "Fabrikam Learning";
            serverinstallationinfo.Type = CommonInterfaces.Utilities.ServerType.OPC_UA;
            // The result comes straight from UninstallMimicServer, using the same OPC_UA
            // connection type as the install call.
            return EComputer.UninstallMimicServer(bservice, "localhost", serverinstallationinfo, CommonInterfaces.Utilities.ServerConnectionType.OPC_UA);
        }

        #region STATIC FUNCTIONS

        /// <summary>
        /// Writes a server's HKEY_CLASSES_ROOT entries and registers it as a Windows service.
        /// Returns true only when the caller is an administrator and every key write succeeds; the
        /// later service stop and sc call do not change the result. The NotSupportedException for
        /// service == false is thrown only after the administrator check, so a non-administrator
        /// gets the dialog and false instead.
        /// </summary>
        static public bool InstallMimicServer(bool service, CommonInterfaces.Utilities.ServerInfo serverinstallationinfo,
            CommonInterfaces.Utilities.ServerConnectionType installtype, string preid, string itempreid, string uaserverurl)
        {
            // In the service branch this empty list is replaced by the builder's list, so its
            // initial contents are never written.
            List<RegistryKeySet> aKeys = new List<RegistryKeySet>();
            bool bFailure = false;
            // The administrator check comes first, so no key is written and no service is touched
            // without rights.
            if (IsAdministrator() == false)
            {
                string message = Environment.NewLine + "Problem: OPC Expert must have permission to write to Windows Registry" +
                    Environment.NewLine + Environment.NewLine + "Cause: The interactive user is not part of the Administrators group." +
                    Environment.NewLine + Environment.NewLine + "Suggested action: Ensure OPC Expert is running as an administrator (right-click icon and select \"Run as Administrator\" from right-click menu)";
                CustomMessageBox.CustomShowDialog(message, "OPC Expert Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, null,
                    null, 340);
                // Marks the result false. Nothing else runs on this path, not even the exception
                // for a non-service request.
                bFailure = true;
            }
            else
            {
                if (service == true)
                {
                    // GUID and ProgID are used exactly as given; only the description is
                    // normalized.
                    string GUID = serverinstallationinfo.GUID;
                    string ProgID = serverinstallationinfo.ProgID;
                    // A null Description becomes an empty string so the Replace calls below cannot
                    // throw.
                    string Description = serverinstallationinfo.Description ?? "";
                    // Slashes and backslashes become spaces because this text is used below as the
                    // service name, and Windows service names cannot contain them. For example,
                    // "Plant A/B" becomes "Plant A B".
                    Description = Description.Replace('/', ' ');
                    Description = Description.Replace('\\', ' ');
                    // The builder receives the cleaned description, so the key set, the service
                    // entry, the service lookup and the sc call all use the same name.
                    aKeys = PopulateServerServiceKeyArray(ProgID, GUID, Description, installtype, preid, itempreid, uaserverurl);
                    // Keys are written in list order under HKEY_CLASSES_ROOT. The loop stops at
                    // the first failed write, so later keys are left unwritten and earlier ones
                    // stay in place. The service steps after the loop still run either way.
                    foreach (RegistryKeySet set in aKeys)
                    {
                        bool bsuccess = SetRegistryKey(Microsoft.Win32.RegistryHive.ClassesRoot, set.KeyName, set.ValueName,
                            set.ValueKind, set.Value);
                        if (bsuccess == false)
                        {
                            bFailure = true;
                            break;
                        }
                    }

                    // The executable path is built from the application's folder, so it does not
                    // depend on the process working directory.
                    string command = Application.StartupPath;
                    // Appending gives <startup folder>\Expert Resources\OPC Expert Data
                    // Server.exe, joined with literal backslashes.
                    command += @"\Expert Resources\" + "OPC Expert Data Server.exe";
                    // Registers the service under the cleaned name, pointing at the executable and
                    // passing the server GUID. The outcome is not checked here and does not affect
                    // the return value.
                    AddServiceToRegistry(Description, command, GUID);
                    // Looks up the service by the same cleaned name that was just registered.
                    ServiceController scServer = CommonInterfaces.Utilities.GetServiceReference(Description);
                    // Stops any running instance. Any exception is swallowed, whether Stop fails
                    // because the service is not running or a null reference occurs because no
                    // controller was returned.
                    try
                    {
                        scServer.Stop();
                    }
                    catch (Exception)
                    {
                    }
                    // The sc call runs on a new foreground thread that is never joined, so this
                    // method returns before sc finishes while the process stays alive until the
                    // thread ends. The lambda captures Description and serverinstallationinfo.
                    Thread thread = new Thread(() =>
                    {
                        using (Process process = new Process())
                        {
                            ProcessStartInfo psi = process.StartInfo;
                            // sc is started by name and found through the normal executable
                            // search, not through a full path.
                            psi.FileName = "sc";
                            psi.WindowStyle = ProcessWindowStyle.Hidden;
                            // Builds the argument string description "<name>" "<text>". The first
                            // argument is the cleaned service name; the second is the original
                            // Description, so its slashes survive in the text. An embedded quote
                            // becomes \" in both arguments so it does not end the argument early.
                            psi.Arguments = string.Format("description \"{0}\" \"{1}\"", Description.Replace("\"", "\\\""),
                                (serverinstallationinfo.Description ?? "").Replace("\"", "\\\""));
                            // Where there is no "sc", the description stays unset and the failure is
                            // ignored, as a failed stop is above.
                            try
                            {
                                // WaitForExit blocks only this worker thread. The exit code is not
                                // read, so an sc failure never reaches the caller.
                                process.Start();
                                process.WaitForExit();
                            }
                            catch (Exception)
                            {
                            }
                        }

                    });
                    // Started only after registration and the stop attempt, so sc targets a
                    // service that has already been registered.
                    thread.Start();
                }
                else
                {
                    // A non-service install throws rather than returning false, so callers that
                    // pass false must be ready to catch it.
                    throw new NotSupportedException("Installation without service");
                }
            }
            // True only when the administrator check passed and every registry write succeeded.
            return bFailure == false;
        }
        #endregion
    }
}
