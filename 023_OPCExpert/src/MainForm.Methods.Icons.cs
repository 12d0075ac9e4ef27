/*
 * Builds the icon sets used for server, folder and item nodes in the left tree, starts and stops
 * the embedded Xi server, and checks the RTD server's registry entries at startup. Each icon pack
 * is a new dictionary mapping eIconNames keys to integer image indices, and the node's concrete
 * type or UA type definition decides which indices go in. StartXiServer creates the server object
 * on first use, adds its branch to the tree on the UI thread, and reports the outcome as queued
 * list-view messages. StopXiServer discards the instance, so the next start builds a fresh one.
 * CheckandForceInstallRtdServer reads the registered CodeBase and reinstalls the RTD server when
 * the DLL is missing from that folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Media;
using System.IO.Ports;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

using Opc;
using Opc.Ua;
using Opc.Da;
using Opc.Hda;
using System.Security.Cryptography.X509Certificates;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using ConfigurationClasses;
using Licensing;
using UAForwardTab;
using Snapshot;
using System.Xml.Linq;

namespace OPCExpert
{
    public partial class MainForm : System.Windows.Forms.Form
    {



        #region - Multithreaded functions

        #region - Distribute icons to all objects in a given Tree Node (Recursive algorithm)

        #region - What to Do (based on parent type and child type)

        /*---------------------------------*/
        private Dictionary<CommonInterfaces.Interfaces.eIconNames, int> GetServerIconPack(Resources.EServer server)
        {
            // Every branch below overwrites all five keys, so the -1 placeholders never reach a
            // caller; they only fix the key set, which is always these five.
            Dictionary<CommonInterfaces.Interfaces.eIconNames, int> dGeneralIconPack = new Dictionary<CommonInterfaces.Interfaces.eIconNames, int>
            {
                {CommonInterfaces.Interfaces.eIconNames.Opc, -1},

                {CommonInterfaces.Interfaces.eIconNames.OpcWait, -1},
                {CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous, -1},
                {CommonInterfaces.Interfaces.eIconNames.OpcServerAttention, -1},
                {CommonInterfaces.Interfaces.eIconNames.OpcFail, -1}
            };

            // Returns null unless Tag is a Nodes object with both tnLeftTree and tnRightTree set.
            // Callers must handle a null pack for servers not yet placed in both trees.
            if (!(server.Tag != null && server.Tag is CommonInterfaces.Interfaces.Nodes && (server.Tag as CommonInterfaces.Interfaces.Nodes).tnLeftTree != null) ||
                (server.Tag as CommonInterfaces.Interfaces.Nodes).tnRightTree == null)
                return null;

            // The order of the checks matters: ExcelServer, the SQL/CSV servers and
            // RedundantServer are matched by type before InstallType is read, so they keep their
            // own packs whatever their InstallType is.
            if (server is ExcelServer)
            {
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 40;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 41;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 39;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 39;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 39;
            }
            else if (server is SQLArchiveServer || server is CSVBundleServer)
            {
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 48;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 45;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 45;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 47;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 46;
            }
            else if (server is Resources.RedundantServer)
            {
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 17;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 57;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 58;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 56;
                dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 85;
            }
            else if (server.InstallType != CommonInterfaces.Utilities.ServerConnectionType.Native)
            {
                /*Emulated Server*/
                if (server.InstallType == CommonInterfaces.Utilities.ServerConnectionType.MimicHDA)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 137;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 136;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 138;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 134;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 135;
                }
                else if(server.InstallType == CommonInterfaces.Utilities.ServerConnectionType.MimicAE)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 142;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 141;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 143;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 139;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 140;
                }
                else
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 62;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 61;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 60;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 59;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 63;
                }
            }
            else
            {
                // Only Native servers reach this chain, and UAServer is tested first, so a subtype
                // of it that also matches a later type still takes the UA pack.
                UAServer uaServer = server as UAServer;
                if (uaServer != null)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 65;
                    // The comparison is lifted: when DefaultEndpoint is null the left side is
                    // null, which is unequal to None, so a connected server without an endpoint
                    // also takes 67. A disconnected server always takes 66.
                    if (uaServer.Connected && uaServer.DefaultEndpoint?.Description.SecurityMode != MessageSecurityMode.None)
                    {
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 67;
                    }
                    else
                    {
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 66;
                    }
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 68;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 64;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 68;
                }
                else if (server is AEServer)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 70;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 71;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 72;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 69;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 73;
                }
                else if (server is HDAServer)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 75;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 76;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 77;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 74;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 78;
                }
                else if(server is MqttServerPublisher || server is MqttServerSubscriber)
                {
                    // Publisher and subscriber share one pack, and in it Wait and Opc use the same
                    // index (94), as do Attention and Fail (97).
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 94;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 95;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 97;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 94;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 97;
                }
                else if (server is RestApiServer)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 123;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 122;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 121;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 119;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 121;
                }
                else if (server is XiServer)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 80;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 81;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 82;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 79;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 83;
                }
                else if (server is UAServerMimic)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 112;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 111;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 113;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 114;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 110;
                }
                else if (server is ModbusMasterServer)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 128;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 127;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 127;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 125;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 126;
                }
                else if (server is OpcXmlServer)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 132;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 131;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 129;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 129;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 130;
                }
                else
                {
                    // Fallback for any Native server type not matched above.
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcWait] = 17;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous] = 7;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention] = 14;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.Opc] = 6;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 84;
                }
            }

            return dGeneralIconPack;

        }

        /// <summary>
        /// Starts from the generic folder indices (open 10, closed 9, fail 8). Only a UABranch
        /// whose type definition is not FolderType is switched to 86/87, and its fail index stays
        /// 8.
        /// </summary>
        private Dictionary<CommonInterfaces.Interfaces.eIconNames, int> GetFolderIconPack(Resources.EBranch branch)
        {
            Dictionary<CommonInterfaces.Interfaces.eIconNames, int> dGeneralIconPack = new Dictionary<CommonInterfaces.Interfaces.eIconNames, int> {
            { CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen, 10 },
            { CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed, 9 },
            { CommonInterfaces.Interfaces.eIconNames.OpcFail, 8 },
        };

            // A non-UA branch, or a null branch, returns the generic pack unchanged.
            UABranch instance = branch as UABranch;
            if (instance != null)
            {
                if (instance.NodeIdentifier.TypeDefinition != ObjectTypeIds.FolderType)
                {
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 86;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 87;
                    dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 8;
                }
            }

            return dGeneralIconPack;
        }

        /// <summary>
        /// Takes no input and returns the same three fixed indices on every call; it shares only
        /// the fail index 8 with the plain folder pack.
        /// </summary>
        private Dictionary<CommonInterfaces.Interfaces.eIconNames, int> GetDianosticFolderIconPack()
        {
            Dictionary<CommonInterfaces.Interfaces.eIconNames, int> dGeneralIconPack = new Dictionary<CommonInterfaces.Interfaces.eIconNames, int> {
            { CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen, 145 },
            { CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed, 144 },
            { CommonInterfaces.Interfaces.eIconNames.OpcFail, 8 },
        };

            return dGeneralIconPack;

        }

        /*---------------------------------*/
        private Dictionary<CommonInterfaces.Interfaces.eIconNames, int> GetFolderSubtypeIconpack(Resources.UABranch uabranch)
        {

            // Starts empty; every switch case either fills all three keys or replaces the whole
            // dictionary.
            Dictionary<CommonInterfaces.Interfaces.eIconNames, int> dGeneralIconPack = new Dictionary<CommonInterfaces.Interfaces.eIconNames, int>();

            try
            {
                // Identifier is unboxed to uint. A null NodeIdentifier, TypeDefinition or
                // Identifier, or a non-numeric identifier such as a string, throws, and the catch
                // below falls back to GetFolderIconPack.
                switch ((uint)uabranch.NodeIdentifier?.TypeDefinition?.Identifier)
                {
                    case 5000:
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 0;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 0;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 0;
                        break;
                    case 5001:
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 3;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 2;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 5;
                        break;
                    case 5003:
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 7;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 6;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 8;
                        break;
                    case 5006:
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 66;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 64;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 68;
                        break;
                    case 5011:
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 76;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 74;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 78;
                        break;
                    case 5014:
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 71;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 69;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 73;
                        break;
                    case 5017:
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 95;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 94;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 97;
                        break;
                    // These five type definitions share the generic folder indices 10/9/8, the
                    // same values GetFolderIconPack starts from.
                    case 5004:
                    case 5007:
                    case 5012:
                    case 5015:
                    case 5018:
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen] = 10;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed] = 9;
                        dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcFail] = 8;
                        break;
                    default:
                        // Any other numeric type definition is handled by GetFolderIconPack, which
                        // may still pick 86/87 for a non-folder type.
                        dGeneralIconPack = GetFolderIconPack(uabranch);
                        break;
                }
            }
            catch (Exception)
            {
                // Exceptions from the cast above end here, so this method always returns a filled
                // pack.
                dGeneralIconPack = GetFolderIconPack(uabranch);
            }


            return dGeneralIconPack;

        }


        /*---------------------------------*/
        private Dictionary<CommonInterfaces.Interfaces.eIconNames, int> GetItemIconPack(Resources.EItem item)
        {

            // Only UA items can get a special pack; any other EItem gets the default pack.
            UAItem uaItem = item as UAItem;
            if (uaItem != null)
            {
                // The tests run in order, so a Method node gets the method pack even if it also
                // has a formula.
                if (uaItem.Item.NodeClass == Opc.Ua.NodeClass.Method)
                {
                    return GetMethodIconsPack();
                }
                else if (uaItem.HasFormula())
                {
                    return GetCalculationIconPack();
                }
                else if(uaItem.BrowsePath.StartsWith("Calculation.") && uaItem.Parent.BrowsePath == "_Calculations" && uaItem.Server.IsExpertPlugin())
                {
                    return GetCalculationIconPack();
                }
            }
            // Reached by non-UA items and by UA items that matched none of the tests above.
            return GetDefaultIconPack();
        }


        private Dictionary<CommonInterfaces.Interfaces.eIconNames, int> GetDefaultIconPack()
        {
            // The default, calculation and method packs all fill the same seven item keys, so
            // callers can look up any item state in whichever pack comes back.
            Dictionary<CommonInterfaces.Interfaces.eIconNames, int> dGeneralIconPack = new Dictionary<CommonInterfaces.Interfaces.eIconNames, int>();

            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItem] = 11;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemQuestion] = 42;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemAttention] = 15;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemAdded] = 26;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemWriteable] = 27;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemWriteableAdded] = 25;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemFail] = 13;
            return dGeneralIconPack;
        }

        /// <summary>
        /// Most states share index 55 here. Only the two "Added" states (133) and the fail state
        /// (54) look different, so a calculation's question, attention and writeable states all
        /// show the same icon.
        /// </summary>
        private Dictionary<CommonInterfaces.Interfaces.eIconNames, int> GetCalculationIconPack()
        {
            Dictionary<CommonInterfaces.Interfaces.eIconNames, int> dGeneralIconPack = new Dictionary<CommonInterfaces.Interfaces.eIconNames, int>();

            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItem] = 55;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemQuestion] = 55;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemAttention] = 55;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemAdded] = 133;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemWriteable] = 55;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemWriteableAdded] = 133;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemFail] = 54;
            return dGeneralIconPack;
        }

        /// <summary>
        /// Writeable states reuse the non-writeable indices (88 and 89).
        /// </summary>
        private Dictionary<CommonInterfaces.Interfaces.eIconNames, int> GetMethodIconsPack()
        {
            Dictionary<CommonInterfaces.Interfaces.eIconNames, int> dGeneralIconPack = new Dictionary<CommonInterfaces.Interfaces.eIconNames, int>();
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItem] = 88;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemQuestion] = 90;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemAttention] = 91;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemAdded] = 89;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemWriteable] = 88;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemWriteableAdded] = 89;
            dGeneralIconPack[CommonInterfaces.Interfaces.eIconNames.OpcItemFail] = 92;
            return dGeneralIconPack;
        }

        #endregion

        #endregion 
 
       
        #region - Xi Services

        /*---------------------------------*/
        private void StartXiServer()
        {
            // The handler is attached only when a new instance is created, so repeated starts do
            // not subscribe it twice.
            if (ExpertXiServer == null)
            {
                ExpertXiServer = new OPCExpertServer.ServerMain();
                ExpertXiServer.ClientcountChange += ExpertXiServer_ClientcountChange;
            }

            // Returning early makes a second call a no-op while the server is up, and no messages
            // are sent in that case.
            if (ExpertXiServer.Initialized)
                return;

            bool bOk = false;
            // First message of two: this one announces the start, and a new ResourceInfo built
            // after it carries the outcome.
            ResourceInfo ritmp = new ResourceInfo("Expert Xi Server", "N/A");
            ritmp.Source = "OPC Expert";
            ritmp.Date = DateTime.Now;
            ritmp.MessageLevel = ResourceInfo.Level.Information;
            ritmp.ErrorCode = 0x87000000u;



            try
            {
                // The URL is only shown in the message text; OnStartDataServer is called below
                // without it.
                string strXiServerLocation = "net.tcp://localhost:58888/XiServices/ServerDiscovery";

                Debugging.LogTrace.WriteInfo("Starting the Xi Server...");
                ritmp.Description = "Initializing the Xi Server with discovery URL: " + strXiServerLocation;
                ResourceQueue rqtmp = new ResourceQueue();
                rqtmp.Enqueue(ritmp);
                SendMessageToListView(rqtmp);

                // A fresh object is used so that the queued start message is not altered. Source
                // is not set on this one.
                ritmp = new ResourceInfo("Expert Xi Server", "N/A");
                ritmp.Date = DateTime.Now;
                ritmp.MessageLevel = ResourceInfo.Level.Information;
                ritmp.ErrorCode = 0x87000000u;

                // A false result from OnStartDataServer goes to the else branch; exceptions go to
                // the catch blocks.
                if (ExpertXiServer.OnStartDataServer())
                {
                    Debugging.LogTrace.WriteInfo("Successfully started the Xi Server.");
                    List<Resources.EServer> svrs = Resources.InterProcess.DataPool.GetPlaybackServers();
                    // The comment on the AddTreeNode calls below marks index 0 as the local
                    // computer; at least two entries are needed or the indexing throws into the
                    // general catch.
                    List<Resources.Resource> computerHierarchy = Resources.InterProcess.DataPool.GetHierarchy();

                    //add the xiserver branch
                    TreeNode tnserver = (TreeNode)tvLeftTree.Invoke(new delTreenodeVoid(delegate()
                    {
                        // Tree changes run through tvLeftTree.Invoke because this method can run
                        // off the UI thread. Invoke blocks until the delegate returns, which is
                        // how the new node comes back as tnserver.
                        TreeNode tntmp = tvLeftTree.AddServerNode();
                        tntmp.ImageIndex = 6;
                        tntmp.SelectedImageIndex = 6;
                        tvLeftTree.HideServerNode();

                        return tntmp;
                    }));

                    //update computer hierarchy
                    TreeNode tnlocalcomp = AddTreeNode(tnserver, computerHierarchy[0]); //0 = localcomputer
                    TreeNode tnplaypcomp = AddTreeNode(tnserver, computerHierarchy[1]);

                    // Only the local computer's servers get child nodes here; the second computer
                    // node is added without children.
                    foreach (Resources.EServer svr in (computerHierarchy[0] as Resources.EComputer).Servers)
                    {
                        AddTreeNode(tnlocalcomp, svr);
                    }

                    bOk = true;

                    ritmp.Description = "Xi Server initialized.";
                }
                else
                {
                    // On this path Visible is set without Invoke, unlike the general catch below,
                    // which marshals the same change through the menu's parent.
                    TSMI_ExpertServer.Visible = false;
                    ritmp.MessageLevel = ResourceInfo.Level.Error;
                    ritmp.Description = "An error occurred starting the Xi server.";
                    Debugging.LogTrace.WriteError("An error occurred starting the Xi server.");
                }

            }
            catch (System.Xml.XmlException XmlEx)
            {
                // XmlException has to be caught ahead of the general Exception handler; its
                // message tells the user how to deal with a bad cache file.
                bOk = false;

                ritmp.MessageLevel = ResourceInfo.Level.Error;
                ritmp.Description = "An error occurred loading the XML cache file for the server: "
                                    + XmlEx.Message
                                    + System.Environment.NewLine
                                    + "Locate the \"OPC Expert Server Cache\" file and remove the bad elements or delete the file (Note: Deleting the file will remove all cached items from the Xi Server).";

                Debugging.LogTrace.WriteError("An error occurred loading the XML cache file for the XI server::" + XmlEx.ToString());

            }
            catch (Exception exx)
            {
                // The menu item's parent control is used for Invoke so the visibility change runs
                // on the UI thread.
                this.TSMI_ExpertServer.GetCurrentParent().Invoke(new MethodInvoker(delegate ()
                {
                    TSMI_ExpertServer.Visible = false;
                }));

                bOk = false;
                ritmp.MessageLevel = ResourceInfo.Level.Error;
                ritmp.Description = "An error occurred starting the Xi server: " + exx.Message;
                Debugging.LogTrace.WriteError("An error occurred starting the Xi server:" + exx.ToString());
            }
            // Runs on every path, so exactly one outcome message follows the start message, at the
            // level the branches set.
            ResourceQueue rqtmp2 = new ResourceQueue();
            rqtmp2.Enqueue(ritmp);
            SendMessageToListView(rqtmp2);



        }

        /*---------------------------------*/
        private void ExpertXiServer_ClientcountChange(int icount)
        {
            // Called by the server whenever its client count changes; every change is logged.
            Debugging.LogTrace.WriteInfo("Xi Server client count: " + icount.ToString());

            // When the last client disconnects while running as a COM server, the whole
            // application is shut down. The nested check repeats the outer condition.
            if (icount == 0 && MainForm.RunningAsCOMServer == true)
            {
                if (MainForm.RunningAsCOMServer == true)
                {
                    ShutdownThread(); 
                }
            }
        }

        /*---------------------------------*/
        private void StopXiServer()
        {
            // Does nothing when there is no instance or it never finished starting, so calling it
            // twice is harmless.
            if (ExpertXiServer == null || ExpertXiServer.Initialized == false)
                return;

            bool bOk = false;
            ResourceInfo ritmp = new ResourceInfo("Expert Xi Server", "N/A");
            ritmp.Source = "OPC Expert";
            ritmp.Date = DateTime.Now;
            ritmp.MessageLevel = ResourceInfo.Level.Information;
            ritmp.ErrorCode = 0x87000000u;
            // The same ResourceInfo is queued again later with a new description, so both messages
            // share one object.
            ritmp.Description = "Uninitializing the Xi Server...";

            ResourceQueue rqtmp = new ResourceQueue();
            rqtmp.Enqueue(ritmp);
            SendMessageToListView(rqtmp);

            try
            {
                Debugging.LogTrace.WriteInfo("Stopping the Xi Server...");
                // Exceptions are logged here but do not stop the cleanup below.
                ExpertXiServer.OnStopDataServer();

                bOk = true;
                Debugging.LogTrace.WriteInfo("Successfully stopped the Xi Server.");
            }
            catch (Exception exx)
            {
                Debugging.LogTrace.WriteError("An error occurred stopping the Xi server: " + exx.ToString());
                bOk = false;
            }
            // Cleared even when stopping failed. The next StartXiServer then builds a new instance
            // and attaches ClientcountChange again.
            ExpertXiServer = null; //release object

            //update UI
            ritmp.Description = "Xi Server Uninitialized";
            // The final message keeps Information level even when the stop threw.
            ResourceQueue rqtmp2 = new ResourceQueue();
            rqtmp2.Enqueue(ritmp);
            SendMessageToListView(rqtmp2);
        }
        #endregion


        /// <summary>
        /// Deletes stale InprocServer32 subkeys under the CLSID key, then reads the last one's
        /// CodeBase to find the installed folder. It reinstalls the RTD server if the DLL is
        /// missing there, and otherwise installs the UDF only when the folder passes
        /// PermissionOnDir. Any exception ends up in the final catch and is logged at info level.
        /// </summary>
        public void CheckandForceInstallRtdServer()
        {
            try
            {
                bool bIsRTDRegistered;
                RegistryKey _clsidKey;
                // Registration is judged only by the presence of the ProgID key under
                // HKEY_CLASSES_ROOT; the key is disposed as soon as that is known.
                using (RegistryKey _expertRtdProgIDkey = Registry.ClassesRoot.OpenSubKey("ExpertRTD"))
                {
                    bIsRTDRegistered = (_expertRtdProgIDkey != null);
                }
                // Opened writable because DeleteSubKey below needs write access; null when the key
                // does not exist.
                _clsidKey = Registry.ClassesRoot.OpenSubKey("CLSID\\{A8048C2D-42D0-4B9A-81A8-D1B067A0A673}\\InprocServer32", true);
                string[] expertRtdClsidValues = _clsidKey?.GetSubKeyNames();
                if (expertRtdClsidValues != null)
                {
                    try
                    {
                        // The loop stops at Length - 1, so it deletes every subkey except the
                        // last, which is the one read below. With one subkey nothing is deleted.
                        for (int i = 0; i < expertRtdClsidValues.Length - 1; i++)
                        {
                            string keyToDelete = expertRtdClsidValues[i];
                            _clsidKey.DeleteSubKey(keyToDelete);
                        }
                    }
                    catch (Exception e1)
                    {
                        // A failed delete stops the loop but not the method; the remaining checks
                        // still run.
                        Debugging.LogTrace.WriteError(e1);
                    }
                }
             
                Debugging.LogTrace.WriteInfo("20012701 - Checking Windows Registry for Excel options");
                if (bIsRTDRegistered)
                {
                    // Reads CodeBase from the last subkey name. An empty subkey list makes the
                    // index -1, and the resulting exception is caught by the outer handler.
                    string registeredPath = _clsidKey?.OpenSubKey(expertRtdClsidValues[expertRtdClsidValues.Length - 1]).GetValue("CodeBase").ToString();
                    // Drops the first 8 and the last 13 characters; 13 is the length of
                    // "expertrtd.dll", which the existence check appends back. For a 60-character
                    // value, Substring(8, 39) keeps characters 8 through 46.
                    string exceluuidrtdpath = registeredPath?.Substring(8, registeredPath.Length - 21); 
                    Debugging.LogTrace.WriteInfo("21060950 - reading Excel location path");
                    // Turns the URI-style forward slashes into Windows path separators so
                    // File.Exists can use the folder.
                    exceluuidrtdpath = exceluuidrtdpath?.Replace('/', '\\');

                    // The trimmed folder keeps its trailing separator, so the file name is
                    // appended without one.
                    if (!File.Exists(exceluuidrtdpath + "expertrtd.dll"))
                    {
                        Debugging.LogTrace.WriteImportantInfo("22072701 - There was an error checking the registry for excel file location. The path " +
                                     exceluuidrtdpath + " does not exist so attempting to reinstall it at this location: " + Environment.CurrentDirectory);
                        try
                        {
                            // Uninstall runs before install so the old registration is gone before
                            // the new one is written; a failure in either is only logged.
                            UninstallRTDServer();
                            InstallRTDServer();
                        }
                        catch (Exception e)
                        {
                            Debugging.LogTrace.WriteError("22072702 - There was an error trying to re-install excel files. Exception: " + e.Message);
                        }
                    }
                    else
                    {
                        // The UDF install runs only when the registered folder exists and passes
                        // PermissionOnDir; otherwise the user is told to install under
                        // ProgramData.
                        if (PermissionOnDir(exceluuidrtdpath))
                        {
                            try
                            {
                                CheckForAllUsersExpertUDFInstall(false);
                            }
                            catch (Exception ex2)
                            {
                                Debugging.LogTrace.WriteError("21031201 - There was an exception Installing the UDF. Exception: " + ex2.Message);
                            }
                        }
                        else
                        {
                            CommonInterfaces.Modals
                                .CustomMessageBox.CustomShowDialog(
                                    "Excel can not access OPC Expert from this folder (directory):" + Environment.NewLine 
                                    + "\"" + exceluuidrtdpath + "\"" + Environment.NewLine + Environment.NewLine
                                    + "To allow Excel access to OPC please install OPC Expert in" + Environment.NewLine 
                                    + "\"C:\\ProgramData\\\"",
                                    "OPC Expert Access Error");
                        }
                    }
                }
               
                // Released only on the normal path; the ProgID key was already disposed by its
                // using block.
                _clsidKey?.Dispose();
            }
            catch (Exception ex)
            {
                // Failures are written with WriteInfo, not WriteError, so they show up in the log
                // as informational entries.
                Debugging.LogTrace.WriteInfo(string.Format("21060923 - Failed Excel Check: {0}", ex));
            }
        }
    }
}
#endregion
