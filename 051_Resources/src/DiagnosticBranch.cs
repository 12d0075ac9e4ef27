using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Policy;
using System.ServiceProcess;
using Newtonsoft.Json;
using Opc.Ua;
using System.Xml.Serialization;
using System.Xml.Schema;
using Debugging;
using Resources.Extensions;

namespace Resources
{
    // Basic branch with child resources
    [Serializable]
    public class DiagnosticBranch : EBranch
    {
        #region Properties
        public List<Resource> Children;

        public enum DefaultDiagnosticBranchTypes
        {
            ExpertInformation,
            Data,
            DateTime,
            ServerInformation,
            None
        }

        private DefaultDiagnosticBranchTypes _DiagnosticType;
        public DefaultDiagnosticBranchTypes DiagnosticType { get => _DiagnosticType; internal set => _DiagnosticType = value; }
 
        #endregion

        #region Constructors
        /// <summary>
        /// BrowsePath is the parent's path plus "." plus the lowercased name; parent "srv" with
        /// "Data" gives "srv.data". parent must not be null.
        /// </summary>
        public DiagnosticBranch(Resource parent, string name, bool bUseParentsPath, DefaultDiagnosticBranchTypes type = DefaultDiagnosticBranchTypes.None)
            : base(parent, name)
        {
            this.UserFriendlyName = name;
            this.BrowsePath = parent.BrowsePath + "." + name.ToLower();

            if (parent is EServer)
            {
                this.Server = parent as EServer;
            }
            else if (parent is EBranch)
            {
                this.Server = (parent as EBranch).Server;
            }
         
            _DiagnosticType = type;
        }
        #endregion

        /// <summary>
        /// Searches this branch's items and the items of its direct diagnostic child branches.
        /// Every item there must be a DiagnosticItem, or the type test throws. Returns null when
        /// nothing matches.
        /// </summary>
        public DiagnosticItem GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes itemtype, string identifier)
        {
            if (Branches == null) return null;

            DiagnosticItem select = null;

            // try to find an item with the same diagnostic type
            var matching_type_items = this.Items.Values.Where(i => ((i as DiagnosticItem).DiagnosticType == itemtype)).ToList();

            // also look in child branches
            foreach (var child in this.Branches.Values.Where(j => j is DiagnosticBranch)) matching_type_items.AddRange(child.Items.Values.Where(i => ((i as DiagnosticItem).DiagnosticType == itemtype)));

            // With exactly one match, an empty identifier accepts it and a given identifier must
            // equal its name. With several matches, the first whose name equals identifier wins.
            if (matching_type_items.Count() == 1) // single item of this type?
            {
                if (string.IsNullOrEmpty(identifier)) // if no identifier provided, then just select the first item
                {
                    select = matching_type_items.First() as DiagnosticItem;
                }
                else // if an identifier is provided, make sure the one we select it the same
                {
                    if (matching_type_items.First().UserFriendlyName == identifier) select = matching_type_items.First() as DiagnosticItem;
                }
            }
            else
            {
                select = matching_type_items.FirstOrDefault(i => (i.UserFriendlyName == identifier)) as DiagnosticItem;
            }

            return select;
        }

        public override List<Resource> Browse()
        {
            var returnlist = new List<Resource>();

            // Only the ServerInformation branch refreshes values on each browse. Other types
            // return their existing children unchanged.
            if (this.DiagnosticType == DefaultDiagnosticBranchTypes.ServerInformation)
            {
                ReadSystemInfo();
            }

            returnlist.AddRange(this.Branches.Values);
            returnlist.AddRange(this.Items.Values);

            return returnlist;
        }

        #region NotifyProperty
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }
        #endregion

        #region Misc
        protected override bool ItemExists(string browsepath)
        {
            return (this.Items.ContainsKey(browsepath));
        }

        #endregion

        /// <summary>
        /// Get information from the computer.
        /// </summary>
        private void ReadSystemInfo()
        {
            // The results go to the server's diagnostic items, wherever they sit, not only to this
            // branch's items.
            EComputer.GetServerInsatllationInfo(Server, out string installtype, out string location, out string processname, out string PID, out string service);

            // search for processid item and write its value
            var dipid = Server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ProcessID);
            // Each write is skipped when the server has no item of that type.
            dipid?.ForceWrite(PID);

            // search for processname item and write its value
            var diname = Server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ProcessName);
            diname?.ForceWrite(processname);

            // search for location item and write its value
            var diloc = Server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.FileLocation);
            diloc?.ForceWrite(location);

            // search for installtype item and write its value
            var distall = Server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.InstallType);
            distall?.ForceWrite(installtype);

            // search for discoverytype item and write its value
            var didst = Server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.DiscoveryType);
            didst?.ForceWrite(Server.DiscoverySource.ToString());

            // search for service item and write its value
            var diser = Server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Service);
            diser?.ForceWrite(service);
        }
    }
}
