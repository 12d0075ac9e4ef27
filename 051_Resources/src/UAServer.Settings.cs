// The members of UAServer that the client (023) calls for the server-settings method of the
// suite's own UA servers (restart, settings, service install), the license of the datapool, the
// URL typed by the user and the archiving of an alarms-and-conditions area.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Opc.Ua;
using Resources.InterProcess;
using Resources.InterProcess_Resources;

namespace Resources
{
  public partial class UAServer
  {
    /// <summary>
    /// Keeps the URL exactly as given (the constructor lower-cases the host), with the browse path
    /// that goes with it.
    /// </summary>
    public void SetUrl(string url)
    {
      Url = url;
      BrowsePath = (Computer != null ? Computer.UserFriendlyName : new Opc.URL(url).HostName) + DirectoryPathSeparator + url;
    }

    /// <summary>
    /// True when the connected server has the "_Calculations.ServerSettingsEdit" method of the
    /// suite's UA servers.
    /// </summary>
    public bool HasServerSettingsMethod
    {
      get
      {
        if (!Connected || m_session == null)
          return false;
        var settings = UAServerHelper.CreateItemReference(UAServerCalculationManager.GetCalculationsBranch(this),
          UAServerSettingsMethodManager.Methods.MethodParent + "." + UAServerSettingsMethodManager.Methods.ServerSettingsEdit,
          UAServerSettingsMethodManager.Methods.ServerSettingsEdit);
        var node = m_session.NodeCache.Find(settings.Item.NodeId);
        return node != null && node.NodeClass == NodeClass.Method;
      }
    }

    /// <summary>The application settings the server reports through its server-settings method.</summary>
    public NameValueCollection ApplicationSettings => UAServerSettingsMethodManager.GetApplicationSettings(this);

    /// <summary>
    /// The license of the datapool this server belongs to, as its RetrieveLicenseInformation method
    /// returns it (the license serialised as JSON first). Unlicensed when the reply has none.
    /// </summary>
    public Licensing.LicenseManager.InformationPack LicenseInformation
    {
      get
      {
        var branch = UAServerHelper.CreateBranchReference(this, UAServerSettingsMethodManager.Methods.DatapoolMethodParent, UAServerSettingsMethodManager.Methods.DatapoolMethodParent);
        var method = UAServerHelper.CreateItemReference(branch, UAServerSettingsMethodManager.Methods.DatapoolMethodParent + ".RetrieveLicenseInformation", "RetrieveLicenseInformation");
        if (!Connected)
          Connect();
        IList<object> response = CallMethod(branch, method, Computer?.BrowsePath ?? "");
        if (response?.FirstOrDefault() is string json && json.JsonTryParseTo(out Licensing.LicenseManager.InformationPack pack))
          return pack;
        return new Licensing.LicenseManager.InformationPack();
      }
    }

    /// <summary>Asks the server, through its server-settings method, to install itself as a service.</summary>
    public bool InstallAsAService(string username, string password, out string error)
    {
      return UAServerSettingsMethodManager.InstallAsAService(this, username, password, out error);
    }

    /// <summary>
    /// An item for the alarms and conditions of an area (the Server object when area is null), to
    /// be archived: typed ConditionState, so a subscription that adds it monitors the area's events.
    /// </summary>
    public EItem ConvertAreasToItems(UABranch area)
    {
      ReferenceDescription reference = new ReferenceDescription()
      {
        NodeId = area == null ? (ExpandedNodeId)ObjectIds.Server : area.NodeIdentifier.NodeId,
        BrowseName = new QualifiedName(area?.GetOriginalName ?? "Server"),
        DisplayName = new LocalizedText(area?.GetOriginalName ?? "Server"),
      };
      UAItem item = new UAItem(this, reference);
      item.Properties.DataType = typeof(ConditionState);
      return item;
    }
  }
}
