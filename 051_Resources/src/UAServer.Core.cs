// The core piece of UAServer: its field block, constructors, endpoint discovery, certificate set-up,
// history reads and the step after connecting. The other UAServer pieces use these members.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Serialization;
using CommonInterfaces.Modals;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using Resources.InterProcess;
using LogTrace = Debugging.LogTrace;

namespace Resources
{
  public partial class UAServer
  {
    #region Member Values and Properties

    [NonSerialized]
    private bool m_communicationopen = true;

    [NonSerialized]
    private Session m_session;

    [NonSerialized]
    private IUserIdentity m_identity = null;

    [NonSerialized]
    private ApplicationConfiguration m_configuration;

    [NonSerialized]
    private ConfiguredEndpoint m_defaultendpoint = null;

    private bool m_resubscribeonconnect_savedvalue = true;

    [NonSerialized]
    private EndpointDescriptionCollection m_endpoints;

    private int m_unknownCounter = 0;

    private int ireadcounter = 0;

    [NonSerialized]
    private Timer m_countdowntimer;

    private Object m_monitorlock = new Object();

    [NonSerialized]
    private X509Certificate2 m_certificate = null;

    private UaBrowseType m_browseType = UaBrowseType.Objects;

    public bool CheckPublishError { get; set; } = false;

    /// <summary>Items found while browsing whose properties are read after the browse.</summary>
    private readonly List<EItem> getpropertiesitems = new List<EItem>();

    private readonly int m_browsenextmaxcalls = 1000;

    private int m_currentbrowsecalls = 0;

    public ConfiguredEndpoint DefaultEndpoint { get { return m_defaultendpoint; } set { m_defaultendpoint = value; } }

    public X509Certificate2 Certificate { get { return m_certificate; } set { m_certificate = value; } }

    public UaBrowseType BrowseType { get { return m_browseType; } set { m_browseType = value; } }

    public IUserIdentity Identity { get { return m_identity; } }

    /// <summary>True for the suite's own plug-in UA servers, which return all references of a node in one browse.</summary>
    public bool? IsPluginServer { get; set; }

    /// <summary>While endpoints are being tested no connection settings dialog is shown.</summary>
    public bool TestingEndpointMode { get; set; }

    public Boolean HasSavedCredentials { get { return File.Exists(GetConnectionSettingsFileName()); } }

    public Boolean CommunicationOpen { get { return m_communicationopen; } }

    /// <summary>The client configuration the sessions are opened with.</summary>
    internal ApplicationConfiguration Configuration => m_configuration;

    internal string SessionName => m_sessioname;

    #endregion

    #region Constructors
    public UAServer()
      : base(null)
		{ }

    public UAServer(Resource parent, string url)
      : base(parent)
    {
      Url = url;
      UserFriendlyName = url;
      BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + UserFriendlyName;
      DirectoryPath.AddRange(parent.DirectoryPath);
      DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
    }

    public UAServer(Resource parent, ApplicationDescription serverdescription)
      : base(parent)
		{
      if(serverdescription == null)
        throw new ArgumentNullException("serverdescription");

      Initialize(serverdescription);
		}

    private void Initialize(ApplicationDescription serverdescription)
    {
      Url = serverdescription.DiscoveryUrls.FirstOrDefault();
      UriBuilder builder = new UriBuilder(Url);
      builder.Host = builder.Host.ToLower();
      Url = builder.ToString();
      BrowsePath = (new Opc.URL(Url)).HostName + DirectoryPathSeparator + Url;

      //We were able to figure out the servername, setting the user friendly name for it.
      if(serverdescription.ApplicationName != null)
      {
        UserFriendlyName = serverdescription.ApplicationName.Text + " (" + Url + ")";
        GuiFriendlyName = Url + " (" + serverdescription.ApplicationName.Text + ")";
        Description = serverdescription.ApplicationName.Text;
      }
      else
      {
        UserFriendlyName = Url;
        Description = Url;
      }

      if(Computer != null)
      {
        BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + Url;
        DirectoryPath.AddRange(Computer.DirectoryPath);
        DirectoryPath.Add(new BrowseObject(GetType(), Url));
      }

      CreateCOMServerInfo();
      CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);
    }

    private String GetConnectionSettingsFileName()
    {
      String assemblylocation = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;

      UriBuilder builder = new UriBuilder(assemblylocation);
      string path = Uri.UnescapeDataString(builder.Path);
      path = Path.GetDirectoryName(path); // Removing the original file name
      string serveraccessor = Computer.BrowsePath + "-" + new UriBuilder(Url).Port.ToString();
      path = Path.Combine(path,"UACredentials-" + serveraccessor + ".txt" );
      return path;
    }

    private void CreateCOMServerInfo()
    {
      if(AppID == Guid.Empty)
        AppID = Guid.NewGuid();

      ProgID = Url;
    }

    #endregion

    private ISubscription AddSubscription(ISubscription subscription)
    {
      var exists = false;
      return AddSubscription(subscription, ref exists);
    }

    /// <summary>Adds a subscription with the name, state and rate of the template.</summary>
    private ISubscription AddSubscription(ISubscription template, ref bool exists)
    {
      var updaterate = template.UpdateRate;
      return AddSubscription(template.Name, template.Enabled, ref updaterate, ref exists);
    }

    /// <summary>
    /// Monitors the alarms and conditions of an area in the "AC event monitor" subscription, and asks
    /// the server to send the current state of its conditions again.
    /// </summary>
    public EItem SubscribeToEvents(UABranch area)
    {
      int updaterate = 1000;
      bool exists = false;
      var subscription = AddSubscription("AC event monitor", true, ref updaterate, ref exists) as UASubscription;
      // A new subscription hands its events' conditions on to the server's listeners, as SubscribeToItems' does.
      if (subscription != null && !exists) AddDataChangedEvent(subscription);
      EItem item = subscription?.AddACItems(new List<EBranch> { area }).FirstOrDefault();
      if (item == null)
        return null;
      subscription.EnableItems(new List<EItem> { item }, true);
      ConditionRefresh(item as UAItem);
      return item;
    }

    /// <summary>The aggregate functions the server offers for processed history reads.</summary>
    public List<INode> ReturnSupportedAggregates()
    {
      List<INode> aggregates = new List<INode>();
      try
      {
        Browser browser = new Browser(m_session) { NodeClassMask = (int)NodeClass.Object };
        foreach (ReferenceDescription reference in browser.Browse(ObjectIds.HistoryServerCapabilities_AggregateFunctions))
        {
          if (reference.TypeDefinition != ObjectTypeIds.AggregateFunctionType)
            continue;
          INode node = m_session.NodeCache.Find(reference.NodeId);
          if (node != null)
            aggregates.Add(node);
        }
      }
      catch (Exception e)
      {
        LogTrace.WriteError("An error occurred reading the supported aggregates of " + UserFriendlyName + ": " + e.Message);
      }
      return aggregates;
    }

    public void SetCredentials(IUserIdentity identitytoken)
    {
      m_identity = identitytoken;
    }

    #region HistoryRead

    public List<HistoricalValues> HistoryRead(List<EItem> _itemstoSearch, Opc.Ua.HistoryReadDetails details, CustomProgressBar pBar)
    {
      LogTrace.WriteMethodLog(true, "HistoryReadRaw(List<EItem> _items)", _itemstoSearch);

      List<NodeId> itemlist = new List<NodeId>();
      Dictionary<EItem, HistoricalValues> returnvalues = new Dictionary<EItem, HistoricalValues>();
      List<EItem> items = new List<EItem>();

      foreach (EItem item in _itemstoSearch)
        items.Add(item);

      LogTrace.WriteInfo("17050420 - translate browse paths.");
      bool readAgain = false;
      DateTime originalStart = new DateTime();
      DateTime originalEnd = new DateTime();

      if (details is ReadProcessedDetails)
      {
        originalStart = (details as ReadProcessedDetails).StartTime;
        originalEnd = (details as ReadProcessedDetails).EndTime;
      }
      else
      {
        originalStart = (details as ReadRawModifiedDetails).StartTime;
        originalEnd = (details as ReadRawModifiedDetails).EndTime;
        LogTrace.WriteInfo("21122001 Currently reading: " +
        Environment.NewLine +
        "From: " + (details as ReadRawModifiedDetails).StartTime.ToLocalTime().ToLongTimeString() + 
        Environment.NewLine +
        "To:    " + (details as ReadRawModifiedDetails).EndTime.ToLocalTime().ToLongTimeString());
      }

      do
      {
        // this catches the custom progress bar cancel
        if (pBar != null && pBar.bCanceled == true)
        {
          return null;
        }

        readAgain = false;
        DateTime nextStart = DateTime.MaxValue;

        itemlist = new List<NodeId>();

        foreach (EItem item in items)
        {
          LogTrace.WriteInfo("18112001 - Adding nodeId - " + ((NodeId)(item as UAItem).Item.NodeId).ToString());
          itemlist.Add((NodeId)(item as UAItem).Item.NodeId);
        }

        DiagnosticInfoCollection errors = null;

        ExtensionObject historyReadDetails = new ExtensionObject(details);

        HistoryReadValueIdCollection idCollection = new HistoryReadValueIdCollection();

        for (int ii = 0; ii < itemlist.Count; ii++)
        {
          HistoryReadValueId idToAdd = new HistoryReadValueId();
          idToAdd.NodeId = itemlist[ii];
          idCollection.Add(idToAdd);
        }

        LogTrace.WriteInfo("17050422 - idCollection.");
        HistoryReadResultCollection results = null;
        ResponseHeader responseheader = null;
        LogTrace.WriteInfo("17050423 - HistoryRead Starting");

        try
        {
          string _waitingonupdate = "";

          //build string based on later spreadsheet
          foreach (var storeItem in returnvalues)
          {
            _waitingonupdate = _waitingonupdate + storeItem.Key.UserFriendlyName + " values: " + storeItem.Value.Updates.Count.ToString() + Environment.NewLine;
          }

          if (pBar != null)

          {
            if (details is ReadRawModifiedDetails)
            {
              pBar.SetLabel("Currently reading: " +
                          Environment.NewLine +
                          "From:              " + (details as ReadRawModifiedDetails).StartTime.ToLocalTime().ToString("yyyy-MM-dd") + " at " + (details as ReadRawModifiedDetails).StartTime.ToLocalTime().ToString("hh:mm:ss tt") +
                          Environment.NewLine +
                          "To:                 " + (details as ReadRawModifiedDetails).EndTime.ToLocalTime().ToString("yyyy-MM-dd") + " at " + (details as ReadRawModifiedDetails).EndTime.ToLocalTime().ToString("hh:mm:ss tt") +
                                        Environment.NewLine +
                                        Environment.NewLine +
                                        _waitingonupdate);

              LogTrace.WriteInfo("21122003 - Currently reading: " +
                        Environment.NewLine +
                        "From: " + (details as ReadRawModifiedDetails).StartTime.ToLocalTime().ToLongTimeString() +
                        Environment.NewLine +
                        "To:    " + (details as ReadRawModifiedDetails).EndTime.ToLocalTime().ToLongTimeString() +
                        Environment.NewLine +
                        Environment.NewLine +
                        _waitingonupdate);
            }
            else
            { 
            pBar.SetLabel("Currently reading: " +
            Environment.NewLine +
            "From:              " + (details as ReadProcessedDetails).StartTime.ToLocalTime().ToString("yyyy-MM-dd") + " at " + (details as ReadProcessedDetails).StartTime.ToLocalTime().ToString("hh:mm:ss tt") +
            Environment.NewLine +
            "To:                 " + (details as ReadProcessedDetails).EndTime.ToLocalTime().ToString("yyyy-MM-dd") + " at " + (details as ReadProcessedDetails).EndTime.ToLocalTime().ToString("hh:mm:ss tt") +
              Environment.NewLine +
              Environment.NewLine +
              _waitingonupdate);
            }
          }

          responseheader = m_session.HistoryRead(
          null, // RequestHeader, not needed
          historyReadDetails, // ExtensionObject, the type of data we are reading
          TimestampsToReturn.Both, // both source and server timestamps are returned
          false, // do not release continuation points
          idCollection, // the nodes to read
          out results, // will be our results
          out errors // the diagnostic infos
          );
        }
        catch (ServiceResultException se)
        {
          LogTrace.WriteError("18112002 - There was a problem trying to perform a historyRead on the server " + UserFriendlyName + " on the computer " + Computer.BrowsePath);
          CheckException(se);
        }

        if (results == null)
        {
          //If a read is requested on dates that are too long the server may return
          //results set to null. In that case return what has been found so far.
          if (returnvalues.Count() != 0)
            return returnvalues.Values.ToList<HistoricalValues>();
          else
            return null;
        }

        for (int jj = 0; jj < results.Count; jj++)
        {
          HistoryReadResult historyReadResult = results[jj];

          HistoryData historyData = null;

          DataValueCollection dataValues = null;

          LogTrace.WriteInfo("17050425 - Get result starting");
          ServiceResult res = ClientBase.GetResult(historyReadResult.StatusCode, jj, errors, responseheader);
          LogTrace.WriteInfo("17050426 - Get result finished");
          LogTrace.WriteInfo("18112003 - " + historyReadResult.StatusCode);
          if (StatusCode.IsBad(historyReadResult.StatusCode))
          {
            continue;
          }

          if (historyReadResult.HistoryData != null)
          {
            historyData = ExtensionObject.ToEncodeable(historyReadResult.HistoryData) as HistoryData;
            dataValues = historyData?.DataValues;
          }

          if(dataValues == null || dataValues.Count == 0)
          {
            continue;
          }
          LogTrace.WriteInfo("18112003 - Setting the datavalues found. Count: " + dataValues.Count().ToString());
          if (!returnvalues.ContainsKey(items[jj]))
            returnvalues.Add(items[jj], new HistoricalValues(items[jj]));

          DateTime lastTime = new DateTime();
          bool bLastDataFound = false;
          foreach (DataValue dataValue in dataValues)
          {
            bLastDataFound = true;
            ItemContainer newdata = new ItemContainer(items[jj], dataValue.Value, new Opc.Ua.StatusCode(dataValue.StatusCode.Code), dataValue.SourceTimestamp, dataValue.ServerTimestamp);

            bool bDupTest = false;
            if (returnvalues[items[jj]].Updates.Count > 0)
            {
              if (newdata.Value != null && returnvalues[items[jj]].Updates[returnvalues[items[jj]].Updates.Count() - 1].Value != null)
              {
                ItemContainer lastItem = returnvalues[items[jj]].Updates[returnvalues[items[jj]].Updates.Count() - 1];
                if (lastItem.Value.ToString() == newdata.Value.ToString() &&
                    lastItem.SourceTimeStamp == newdata.SourceTimeStamp)
                  bDupTest = true;
              }
              if (returnvalues[items[jj]].Updates[returnvalues[items[jj]].Updates.Count() - 1].SourceTimeStamp > newdata.SourceTimeStamp)
                bDupTest = true; // read again from another item's earlier last time
            }
            
            if (!bDupTest)
            {
              returnvalues[items[jj]].Updates.Add(newdata);
              lastTime = dataValue.SourceTimestamp.ToUniversalTime();
            }
          }

          if(bLastDataFound)
          {
            if(historyReadResult.StatusCode.Code == StatusCodes.GoodMoreData)
            {
              if (lastTime > originalEnd)
              { }//we need to do absolutely nothing, we've already passed the end time
              else
              {
                if ((originalEnd - lastTime) < new TimeSpan(0, 0, 0, 30))
                { // if we are within 30 seconds of the end time, we don't need to re-read
                } // we allow this loophole due to milliseconds. just exit query
                else
                {
                  bool readagain_testlastdatatime = false;

                  if (details is ReadProcessedDetails)
                  {
                    if ((details as ReadProcessedDetails).StartTime == lastTime)
                      readagain_testlastdatatime = true;
                    else if (lastTime < nextStart)
                      (details as ReadProcessedDetails).StartTime = nextStart = lastTime;
                  }
                  else
                  {
                    if ((details as ReadRawModifiedDetails).StartTime == lastTime)
                      readagain_testlastdatatime = true;
                    else if (lastTime < nextStart)
                      (details as ReadRawModifiedDetails).StartTime = nextStart = lastTime;
                  }

                  if(readagain_testlastdatatime == false)
                  {
                    bool bIsOverflowing = false;
                    foreach (HistoricalValues hv in returnvalues.Values)
                    {
                      if (hv.Updates.Count > 9999)
                        bIsOverflowing = true;
                    }

                    if (bIsOverflowing)
                    {
                      LogTrace.WriteError(ireadcounter.ToString() + " - bLastDataFound : " + lastTime.ToString());
                      readAgain = true;
                      ireadcounter++;
                    }
                  }
                }
              }
            }
          }
        }
      } while (readAgain);

      LogTrace.WriteMethodLog(false, "HistoryReadRaw(List<EItem> _items)", items);

      return returnvalues.Values.ToList<HistoricalValues>();

    }

    public List<HistoricalValues> HistoryRead(List<EItem> _itemstoSearch, Opc.Ua.HistoryReadDetails details)
    {
      LogTrace.WriteMethodLog(true, "HistoryReadRaw(List<EItem> _items)", _itemstoSearch);

      List<NodeId> itemlist = new List<NodeId>();
      Dictionary<EItem, HistoricalValues> returnvalues = new Dictionary<EItem, HistoricalValues>();
      List<EItem> items = new List<EItem>();

      foreach (EItem item in _itemstoSearch)
        items.Add(item);

      LogTrace.WriteInfo("17050420 - translate browse paths.");
      bool readAgain = false;

      do
      {
        readAgain = false;

        itemlist = new List<NodeId>();

        foreach (EItem item in items)
        {
          LogTrace.WriteInfo("18112001 - Adding nodeId - " + ((NodeId)(item as UAItem).Item.NodeId).ToString());
          itemlist.Add((NodeId)(item as UAItem).Item.NodeId);
        }

        DiagnosticInfoCollection errors = null;

        ExtensionObject historyReadDetails = new ExtensionObject(details);

        HistoryReadValueIdCollection idCollection = new HistoryReadValueIdCollection();

        for (int ii = 0; ii < itemlist.Count; ii++)
        {
          HistoryReadValueId idToAdd = new HistoryReadValueId();
          idToAdd.NodeId = itemlist[ii];
          idCollection.Add(idToAdd);
        }

        LogTrace.WriteInfo("17050422 - idCollection.");
        HistoryReadResultCollection results = null;
        ResponseHeader responseheader = null;
        LogTrace.WriteInfo("17050423 - HistoryRead Starting");

        try
        {
          string _waitingonupdate = "";

          //build string based on later spreadsheet
          foreach (var storeItem in returnvalues)
          {
            _waitingonupdate = _waitingonupdate + storeItem.Key.UserFriendlyName + " values: " + storeItem.Value.Updates.Count.ToString() + Environment.NewLine;
          }

          LogTrace.WriteInfo("20120411.1 m_session.HistoryRead.");
          responseheader = m_session.HistoryRead(
          null, // RequestHeader, not needed
          historyReadDetails, // ExtensionObject, the type of data we are reading
          TimestampsToReturn.Both, // both source and server timestamps are returned
          false, // do not release continuation points
          idCollection, // the nodes to read
          out results, // will be our results
          out errors // the diagnostic infos
          );
          LogTrace.WriteInfo("20120411.2 Returned m_session.HistoryRead.");
        }
        catch (ServiceResultException se)
        {
          LogTrace.WriteError("18112002 - There was a problem trying to perform a historyRead on the server " + UserFriendlyName + " on the computer " + Computer.BrowsePath);
          CheckException(se);
        }

        if (results == null)
        {
          return null;
        }

        for (int jj = 0; jj < results.Count; jj++)
        {
          HistoryReadResult historyReadResult = results[jj];

          HistoryData historyData = null;

          DataValueCollection dataValues = null;

          LogTrace.WriteInfo("20120412 - Get result starting");
          ServiceResult res = ClientBase.GetResult(historyReadResult.StatusCode, jj, errors, responseheader);
          LogTrace.WriteInfo("20120413 - Get result finished");
          LogTrace.WriteInfo("20120414 - " + historyReadResult.StatusCode);
          if (StatusCode.IsBad(historyReadResult.StatusCode))
          {
            LogTrace.WriteInfo("20120414.1 StatusCode.IsBad(historyReadResult.StatusCode) == true");
            //Keep other passes from hanging pointlessly
            continue;
          }

          if (historyReadResult.HistoryData != null)
          {
            Console.WriteLine("20120415 - " + historyReadResult.HistoryData.ToString());
            historyData = ExtensionObject.ToEncodeable(historyReadResult.HistoryData) as HistoryData;
            dataValues = historyData?.DataValues;
          }

          if (dataValues == null || dataValues.Count == 0)
          {
            //20120415 This occures when all the opc servers apperantly has no typed values.
            Console.WriteLine("20120411 - dataValues == null");
            continue;
          }

          LogTrace.WriteInfo("20120410 - Setting the datavalues found. Count: " + dataValues.Count().ToString());
          if (!returnvalues.ContainsKey(items[jj]))
            returnvalues.Add(items[jj], new HistoricalValues(items[jj]));

          DateTime lastTime = new DateTime();
          bool bLastDataFound = false;
          foreach (DataValue dataValue in dataValues)
          {
            bLastDataFound = true;
            ItemContainer newdata = new ItemContainer(items[jj], dataValue.Value, new Opc.Ua.StatusCode(dataValue.StatusCode.Code), dataValue.SourceTimestamp, dataValue.ServerTimestamp);
            returnvalues[items[jj]].Updates.Add(newdata);
            lastTime = dataValue.SourceTimestamp.ToUniversalTime();
          }
        }
      } while (readAgain);

      LogTrace.WriteMethodLog(false, "HistoryReadRaw(List<EItem> _items)", items);

      return returnvalues.Values.ToList<HistoricalValues>();
    }

    #endregion

    #region SessionSetup

    private void CertificateValidator_CertificateValidation(CertificateValidator sender, CertificateValidationEventArgs e)
    {
      e.Accept = e.Error.StatusCode == StatusCodes.BadCertificateUntrusted;
      LogTrace.WriteError(string.Format("An error occurred validating the certificate for the {0} server. The error was: ", UserFriendlyName));
      LogTrace.WriteError(string.Format("StatusCode: "+e.Error.StatusCode.ToString()));
      LogTrace.WriteError(string.Format("AdditionalInfo: "+e.Error.AdditionalInfo));
    }

    private X509Certificate2 LoadCertificate()
    {
      if (m_configuration.SecurityConfiguration.ApplicationCertificate == null)
      {
        ApplicationInstance application = new ApplicationInstance();
        application.ConfigSectionName = "OPCExpert.UA.PluginServer";
        application.ApplicationType = ApplicationType.Server;

        string completepath = GetConfigurationFileLocation();

        ApplicationConfiguration applicationConfig = application.LoadApplicationConfiguration(completepath, false).Result;

        application.CheckApplicationInstanceCertificate(false, 2048);

        m_certificate = applicationConfig.SecurityConfiguration.ApplicationCertificate.Find(true).Result;
        m_configuration.ApplicationUri = applicationConfig.ApplicationUri;
        m_configuration.ApplicationName = applicationConfig.ApplicationName;
        m_configuration.ApplicationType = ApplicationType.Client;
        m_configuration.ProductUri = applicationConfig.ProductUri;
        m_configuration.SecurityConfiguration.ApplicationCertificate = new CertificateIdentifier(m_certificate);
      }
      else
        m_certificate = m_configuration.SecurityConfiguration.ApplicationCertificate.Find(true).Result;

      return m_certificate;

    }

    private string GetConfigurationFileLocation()
    {
      string completepath = "";
      completepath = DataPool.AssemblyDirectory;

      completepath = System.IO.Path.Combine(completepath, "OPC Expert UA Server.xml");

      return completepath;
    }

    /// <summary>
    /// Old credentials files also hold the user token policy chosen on the endpoint; the endpoint is
    /// taken only while it still offers that policy.
    /// </summary>
    private ConfiguredEndpoint ParseEndpoint(string endpoint, string tokenpolicy, string policyuri)
    {
      ConfiguredEndpoint configured = ParseEndpoint(endpoint);
      if (configured?.Description?.UserIdentityTokens == null || string.IsNullOrEmpty(tokenpolicy))
        return configured;
      return configured.Description.UserIdentityTokens.Any(p => p.ToString() == tokenpolicy && p.SecurityPolicyUri == policyuri) ? configured : null;
    }

    private ConfiguredEndpoint ParseEndpoint(String endpoint)
    {
      if (m_endpoints == null || m_endpoints.Count == 0)
        DiscoverEndPoints(false);

      if (m_endpoints == null || m_endpoints.Count == 0)
        return null;

      EndpointDescription e = m_endpoints.FirstOrDefault(e2 => new ConfiguredEndpoint(null, e2).ToString() == endpoint);

      if (e == null)
        return null;

      ConfiguredEndpoint endp = new ConfiguredEndpoint(null, e);

      return endp;
    }

    #endregion

    #region AfterConnect
    private void DoneConnect()
    {
      LogTrace.WriteInfo("17042510 - Entering done connect for: " + UserFriendlyName);
      
      if (m_session == null)
      {
        Connected = false;
        _State = ServerState.Fail;
      }
      else if (m_session.Connected)
      {
        LogTrace.WriteInfo("17042511 - We are connected to: " + UserFriendlyName);
        Pointer = m_session;

        int upd = 0;
        CheckUpdateRate(ref upd);

        m_session.KeepAliveInterval = ServerSleepRate;

        m_communicationopen = true;
        Connected = true;

        if (Subscriptions.Count > 0 && ResubscribeOnConnect)
        {
          LogTrace.WriteInfo("17042514 - Resubscribing possible items for: " + UserFriendlyName);
          ReSubscribeItems();
          LogTrace.WriteInfo("17042515 - Done resubscribing possible items for: " + UserFriendlyName);
        }
        else
          FinishedResubscribing = true;

        BState = BaseState.None;
        State = ServerState.Asynchronous;

        if (AutoMonitorServer)
          StartMonitoring();

        OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));

        LogTrace.WriteInfo("17091106 - Done connecting to the UAServer.");
        ResourceInfo info = new ResourceInfo(UserFriendlyName,Computer.UserFriendlyName);
        info.Source = GetType().Name;
        info.MessageLevel = Resources.ResourceInfo.Level.Information;
        info.ErrorCode = 0x87000000; //This code is used to determine that the launch finished.
        info.Description = "Connected to \"" + UserFriendlyName + "\" successfully using the \"" + m_defaultendpoint.EndpointUrl + "\" Endpoint." +  Environment.NewLine + "Security Policy: " + m_defaultendpoint.Description.SecurityPolicyUri  + Environment.NewLine + "Security Mode: " + m_defaultendpoint.Description.SecurityMode.ToString();
        ResourceInfo.EnqueueIfUnique(info);

      }


      else
      {
        Connected = false;
        _State = ServerState.Fail;
      }
    }

    /// <summary>Pointer holds the live session (m_session is NonSerialized): cleared before serializing, put back after.</summary>
    [System.Runtime.Serialization.OnSerializing]
    private void CleanObject(System.Runtime.Serialization.StreamingContext context)
    {
      Pointer = null;
    }

    [System.Runtime.Serialization.OnSerialized]
    private void RestoreObject(System.Runtime.Serialization.StreamingContext context)
    {
      Pointer = m_session;
    }
    #endregion

    #region Discovery

        /// <summary>Discovers the endpoints on a worker thread; the result is DiscoverEndPoints' result.</summary>
        public System.Threading.Tasks.Task<bool> DiscoverEndPointsAsync(bool silent)
        {
            return System.Threading.Tasks.Task.Run(() => DiscoverEndPoints(silent));
        }

        public bool DiscoverEndPoints(bool silent)  // UAServer
        {
            Uri url = Utils.ParseUri(Url);

            this.BState = Resource.BaseState.Waiting;
            if (m_configuration == null) LoadConfigurationFile();
            EndpointConfiguration configuration = EndpointConfiguration.Create(m_configuration);
            configuration.OperationTimeout = 0;
            DiscoveryClient client = DiscoveryClient.Create(url, EndpointConfiguration.Create(m_configuration));

            try
            {
                m_endpoints = client.GetEndpoints(null);
            }

            catch (Exception exception)
            {
                // On failure the state goes back to None and false is returned. The client is
                // closed in finally on both paths.
                BState = BaseState.None;
                if (!silent) CheckException(exception, false);
                return false;
            }

            finally
            {
                client.Close();
            }

            BState = Resource.BaseState.None;
              

            // Host names must be corrected before the Url is worked out from the first endpoint.
            // Sorting comes after both, so the Url always comes from the server's own first
            // endpoint.
            CheckForValidEndpointUrls(m_endpoints);
            Url = CheckForUpdatedUrlFromEndpoints(m_endpoints);

            m_endpoints = new EndpointDescriptionCollection(OrderEndpointsBySecurity(m_endpoints));

            // An existing default endpoint is kept across rediscovery.
            if (m_defaultendpoint == null)
            {

                // A Url ending in "/opcexpert" (any case) takes the last endpoint after ordering;
                // any other Url takes the first.
                if (this.Url.ToLower().EndsWith("/OpcExpert".ToLower()))
                    DefaultEndpoint = new ConfiguredEndpoint(null, m_endpoints.LastOrDefault());
                else m_defaultendpoint = new ConfiguredEndpoint(null, m_endpoints.FirstOrDefault());
            }

            UriBuilder uri = new UriBuilder(m_defaultendpoint.EndpointUrl);
            uri.Host = uri.Host.ToUpper();

            this.UserFriendlyName = (m_defaultendpoint.Description.Server.ApplicationName)?.ToString() + " (" + Url + ")";
            this.GuiFriendlyName = Url + " (" + (m_defaultendpoint.Description.Server.ApplicationName)?.ToString() + ")";
            this.Description = (m_defaultendpoint.Description.Server.ApplicationName).ToString();
            this.ProgID = this.Url;

            OnPropertyChanged(this, new PropertyChangedEventArgs("NameRefresh"));

            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Successfully grabbed " + m_endpoints.Count().ToString() + " endpoints from the " + this.UserFriendlyName + " server.";
            this.ResourceInfo.EnqueueIfUnique(info);
            return true;
        }
        private string CheckForUpdatedUrlFromEndpoints(EndpointDescriptionCollection m_endpoints)
        {
            // An empty endpoint list leaves Url unchanged.
            if (m_endpoints.Count == 0) return Url;
            string returnvalue;
            EndpointDescription endpoint = m_endpoints.FirstOrDefault();
            Uri endpointurl = new Uri(endpoint.EndpointUrl);
            Uri serverurl = new Uri(Url);
            if (endpointurl.LocalPath != serverurl.LocalPath)
            {
                UriBuilder uri = new UriBuilder(serverurl);
                uri.Host = (endpointurl.Host.ToLower());
                uri.Path = endpointurl.LocalPath;
                returnvalue = uri.ToString();
            }
            else returnvalue = Url;
            return returnvalue;
        }
        private void CheckForValidEndpointUrls(EndpointDescriptionCollection m_endpoints)
        {
            Uri url = new Uri(Url);
            bool already = false;
            foreach (EndpointDescription endpoint in m_endpoints)
            {
                Uri endpointurl = new Uri(endpoint.EndpointUrl);
                // An endpoint host that differs from Url's host (ignoring case) is replaced by
                // Computer.BrowsePath, keeping scheme, port and path. Endpoints on a local
                // computer keep the server's host.
                if (endpointurl.Host.ToLower() != url.Host.ToLower() && !Computer.IsLocal)
                {
                    Debugging.LogTrace.WriteWarning("Endpoint for UA Server host name is incorrect: " + endpointurl.Host + " instead of: " + Computer.BrowsePath);
                    // The warning is queued once per call even when several endpoints are wrong.
                    // The trace line above is written for every one.
                    if (!already)
                    {
                        string message = string.Format("OPC Expert encountered a problem with the endpoint url returned from the \"{0}\" server." + Environment.NewLine +
                            "The computer name in the url returned from the UA server running on the \"{1}\" computer does not match the computer name in OPC Expert." + Environment.NewLine +
                            Environment.NewLine +
                            "Computer name in OPC Expert: " + Computer.BrowsePath + Environment.NewLine +
                            "Computer name from the UA discovery server: " + endpointurl.Host + Environment.NewLine +
                            Environment.NewLine +
                            "OPC Expert will automatically update the discovery url with \"{1}\"", UserFriendlyName, Computer.BrowsePath);
                            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.BrowsePath);
                            info.Source = GetType().Name;
                            info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                            info.Description = message;
                            Debugging.LogTrace.WriteWarning(message);
                            ResourceInfo.Enqueue(info);
                            already = true;
                        }
                    endpoint.EndpointUrl = new UriBuilder(endpointurl.Scheme, Computer.BrowsePath, endpointurl.Port, endpointurl.LocalPath).Uri.AbsoluteUri;
                }
                // The loop runs over a copy, so writing into DiscoveryUrls does not disturb the
                // enumeration. Rewritten discovery urls are upper-cased as a whole, unlike
                // endpoint urls.
                List<string> urls = endpoint.Server.DiscoveryUrls.ToList();
                foreach (string discoveryurl in urls)
                {
                    Uri discoveryUrl = new Uri(discoveryurl);
                    if (discoveryUrl.Host.ToLower() != url.Host.ToLower() && !Computer.IsLocal)
                    {
                        endpoint.Server.DiscoveryUrls[endpoint.Server.DiscoveryUrls.IndexOf(discoveryurl)] = new UriBuilder(discoveryUrl.Scheme, Computer.BrowsePath, discoveryUrl.Port, discoveryUrl.LocalPath).Uri.AbsoluteUri.ToUpper();
                    }
                }
            }
        }

    #endregion
  }
}
