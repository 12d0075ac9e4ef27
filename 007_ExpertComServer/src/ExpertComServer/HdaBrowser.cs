/*
 * Exposes the COM HDA browse interface by passing each call straight to the server object given at
 * construction, with no change to arguments or results. The wrapper keeps no browse position of
 * its own, so any position state lives in that server.
 */
using OpcRcw.Da;
using ExpertComServer;
using Opc;
using Opc.Da;
using OpcRcw.Comn;
using OpcRcw.Hda;

namespace ExpertComServer
{
    internal class HdaBrowser : IOPCHDA_Browser
    {

        /// <summary>
        /// The target of all four forwarded browse calls.
        /// </summary>
        private ComServer.Server theserver;
        private Opc.Hda.IBrowser ibrowser;
        public HdaBrowser(ComServer.Server theserver,Opc.Hda.IBrowser ibrowser)
        {
            this.theserver = theserver;
            this.ibrowser = ibrowser;
        }
    
        
        public void GetEnum(OpcRcw.Hda.OPCHDA_BROWSETYPE dwBrowseType, out IEnumString ppIEnumString)
        {
            theserver.GetEnum(dwBrowseType, out ppIEnumString);
        }

        public void ChangeBrowsePosition(OpcRcw.Hda.OPCHDA_BROWSEDIRECTION dwBrowseDirection, string szString)
        {
            theserver.ChangeBrowsePosition(dwBrowseDirection, szString);
        }

        public void GetItemID(string szNode, out string pszItemID)
        {
            theserver.GetItemID(szNode, out  pszItemID);
        }

        public void GetBranchPosition(out string pszBranchPos)
        {
            theserver.GetBranchPosition(out pszBranchPos);
        }

    }
}
