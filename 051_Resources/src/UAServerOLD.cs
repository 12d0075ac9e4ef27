/*
 * Represents one OPC UA server as a node in the resource browse tree and reads historical values
 * from it over a client session. The constructors set the Url, the display names and the directory
 * path; the description-based path also lower-cases the host and fills the COM-style identifiers.
 * Each HistoryRead overload turns every UAItemOLD's NodeId into one HistoryReadValueId, sends one
 * request through m_session, and gathers the returned DataValues into one HistoricalValues per
 * item. The overload that takes a progress bar also drops duplicate values and may read again with
 * a later StartTime. DoneConnect runs after a connection attempt and either marks the server
 * failed or applies keep-alive, resubscription, monitoring and event subscription before it queues
 * a "connected" message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Serialization;
using CommonInterfaces.Modals;
using Opc.Uaold;
using Opc.Uaold.Client;
using Opc.Uaold.Configuration;
using Resources.InterProcess;
using LogTrace = Debugging.LogTrace;

namespace Resources
{
	/// <summary>
	/// The UAServerOLD.cs - This class is the object that contains the values that 
	/// are used to gather the information from the remote PC that the server is on.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName="Server")]
  public partial class UAServerOLD : EServer, IXmlSerializable, IHistorical
	{

    #region Member Values and Properties

    /// <summary>
    /// Starts true and is set to true again in DoneConnect after a successful connect; read through
    /// CommunicationOpen.
    /// </summary>
    [NonSerialized]
    private bool m_communicationopen = true;

    /// <summary>
    /// Client session used by both HistoryRead overloads; DoneConnect treats a null session, or one
    /// that is not connected, as a failed connection.
    /// </summary>
    [NonSerialized]
    private Opc.Uaold.Client.Session m_session;

    /// <summary>
    /// Set only through SetCredentials and read back through Identity.
    /// </summary>
    [NonSerialized]
    private IUserIdentity m_identity = null;

    /// <summary>
    /// LoadCertificate dereferences this configuration and its SecurityConfiguration, so both must
    /// be set before LoadCertificate is called.
    /// </summary>
    [NonSerialized]
    private Opc.Uaold.ApplicationConfiguration m_configuration;

    /// <summary>
    /// DoneConnect reads EndpointUrl and Description from this endpoint for its success message, so
    /// it must be non-null once the session reports connected.
    /// </summary>
    [NonSerialized]
    private Opc.Uaold.ConfiguredEndpoint m_defaultendpoint = null;

    private bool m_resubscribeonconnect_savedvalue = true;

    /// <summary>
    /// Endpoint cache that ParseEndpoint searches; when it is null or empty, ParseEndpoint refills
    /// it through DiscoverEndPoints.
    /// </summary>
    [NonSerialized]
    private Opc.Uaold.EndpointDescriptionCollection m_endpoints;

    private int m_unknownCounter = 0;

    /// <summary>
    /// Counts the extra read passes requested by the progress-bar HistoryRead; it appears only in
    /// log text and, being a field, keeps counting across calls.
    /// </summary>
    private int ireadcounter = 0;

    [NonSerialized]
    private Timer m_countdowntimer;

    private Object m_monitorlock = new Object();

    [NonSerialized]
    private X509Certificate2 m_certificate = null;

    private UaBrowseType m_browseType = UaBrowseType.Objects;

    public bool CheckPublishError { get; set; } = false;

    [NonSerialized]
    private Dictionary<NodeId, NodeId> m_eventTypeMappings = new Dictionary<NodeId, NodeId>();

    public UAItemOLD AlarmsandEvents;

    UABranchOLD AlarmsandEventsBranch;

    public Opc.Uaold.ConfiguredEndpoint DefaultEndpoint { get { return m_defaultendpoint; } set { m_defaultendpoint = value; } }

    public X509Certificate2 Certificate { get { return m_certificate; } set { m_certificate = value; } }

    public UaBrowseType BrowseType { get { return m_browseType; } set { m_browseType = value; } }

    public IUserIdentity Identity { get { return m_identity; } }

    /// <summary>
    /// True whenever AlarmsandEvents is assigned; DoneConnect checks it to decide whether to
    /// subscribe to events after connecting.
    /// </summary>
    public Boolean MonitoringACEvents { get { return AlarmsandEvents != null; } }

    /// <summary>
    /// Checks for the credentials file named by GetConnectionSettingsFileName, so Computer and Url
    /// must both be set before this is read.
    /// </summary>
    public Boolean HasSavedCredentials { get { return File.Exists(GetConnectionSettingsFileName()); } }

    public Boolean CommunicationOpen { get { return m_communicationopen; } }

    #endregion

    #region Constructors
    /// <summary>
    /// Gives XmlSerializer the parameterless constructor it requires; no parent, Url or path is set
    /// here.
    /// </summary>
    public UAServerOLD()
      : base(null)
		{ }

    /// <summary>
    /// Uses the raw url as both Url and display name; parent must be non-null because its
    /// DirectoryPath is copied before this server's own entry is appended.
    /// </summary>
    public UAServerOLD(Resource parent, string url)
      : base(parent)
    {
      Url = url;
      UserFriendlyName = url;
      BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + UserFriendlyName;
      DirectoryPath.AddRange(parent.DirectoryPath);
      DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
    }

    public UAServerOLD(Resource parent, Opc.Uaold.ApplicationDescription serverdescription)
      : base(parent)
		{
      // Rejects a null description up front; otherwise Initialize would fail later while reading
      // DiscoveryUrls.
      if(serverdescription == null)
        throw new ArgumentNullException("serverdescription");

      Initialize(serverdescription);
		}

    /// <summary>
    /// Takes the first discovery URL, so an empty DiscoveryUrls gives a null Url and the UriBuilder
    /// constructor throws.
    /// </summary>
    private void Initialize(Opc.Uaold.ApplicationDescription serverdescription)
    {
      Url = serverdescription.DiscoveryUrls.FirstOrDefault();
      UriBuilder builder = new UriBuilder(Url);
      builder.Host = builder.Host.ToLower();
      Url = builder.ToString();
      // This host-based BrowsePath is only a fallback; it is replaced below when Computer is
      // known.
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
        // Without an application name, GuiFriendlyName is left as it was and only the URL is used
        // for the other names.
        UserFriendlyName = Url;
        Description = Url;
      }

      if(Computer != null)
      {
        BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + Url;
        DirectoryPath.AddRange(Computer.DirectoryPath);
        DirectoryPath.Add(new BrowseObject(GetType(), Url));
      }

      // Must run after Url is final, because ProgID is copied from Url.
      CreateCOMServerInfo();
      CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);
    }

    /// <summary>
    /// Builds the credentials file path beside the executing assembly; CodeBase is a file URI, so
    /// it is converted with UriBuilder and unescaped (for example %20 becomes a space) before the
    /// directory is taken.
    /// </summary>
    private String GetConnectionSettingsFileName()
    {
      String assemblylocation = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;

      UriBuilder builder = new UriBuilder(assemblylocation);
      string path = Uri.UnescapeDataString(builder.Path);
      path = Path.GetDirectoryName(path); // Removing the original file name
      // The file name is keyed by computer and port, so Computer.BrowsePath "PC1" with port 4840
      // gives "UACredentials-PC1-4840.txt"; two servers on the same host and port share one file.
      string serveraccessor = Computer.BrowsePath + "-" + new UriBuilder(Url).Port.ToString();
      path = Path.Combine(path,"UACredentials-" + serveraccessor + ".txt" );
      return path;
    }

    /// <summary>
    /// Keeps an existing AppID and creates a new Guid only when AppID is empty, so the id stays the
    /// same across repeated initialization.
    /// </summary>
    private void CreateCOMServerInfo()
    {
      if(AppID == Guid.Empty)
        AppID = Guid.NewGuid();

      ProgID = Url;
    }

    #endregion

    /// <summary>
    /// Only stores the identity; nothing here opens or changes a session.
    /// </summary>
    internal void SetCredentials(IUserIdentity identitytoken)
    {
      m_identity = identitytoken;
    }

    #region HistoryRead
    
    /// <summary>
    /// Progress-bar overload. details must be a ReadProcessedDetails or ReadRawModifiedDetails,
    /// because any other type makes the as-casts null and the StartTime reads throw. Its StartTime
    /// is moved forward in place while paging, and the method returns null when the user cancels or
    /// when the first pass gets no results.
    /// </summary>
    public List<HistoricalValues> HistoryRead(List<EItem> _itemstoSearch, Opc.Uaold.HistoryReadDetails details, CustomProgressBar pBar)
    {
      LogTrace.WriteMethodLog(true, "HistoryReadRaw(List<EItem> _items)", _itemstoSearch);

      List<Opc.Uaold.NodeId> itemlist = new List<Opc.Uaold.NodeId>();
      Dictionary<EItem, HistoricalValues> returnvalues = new Dictionary<EItem, HistoricalValues>();
      List<EItem> items = new List<EItem>();

      // Works on a copy so that items[jj] lines up with results[jj] for the whole call, whatever
      // the caller does to its own list.
      foreach (EItem item in _itemstoSearch)
        items.Add(item);

      LogTrace.WriteInfo("17050420 - translate browse paths.");
      bool readAgain = false;
      // The original window is captured before the loop because details.StartTime may be advanced
      // between passes; originalEnd stays the stopping bound.
      DateTime originalStart = new DateTime();
      DateTime originalEnd = new DateTime();

      if (details is Opc.Uaold.ReadProcessedDetails)
      {
        originalStart = (details as Opc.Uaold.ReadProcessedDetails).StartTime;
        originalEnd = (details as Opc.Uaold.ReadProcessedDetails).EndTime;
      }
      else
      {
        originalStart = (details as Opc.Uaold.ReadRawModifiedDetails).StartTime;
        originalEnd = (details as Opc.Uaold.ReadRawModifiedDetails).EndTime;
        LogTrace.WriteInfo("21122001 Currently reading: " +
        Environment.NewLine +
        "From: " + (details as Opc.Uaold.ReadRawModifiedDetails).StartTime.ToLocalTime().ToLongTimeString() + 
        Environment.NewLine +
        "To:    " + (details as Opc.Uaold.ReadRawModifiedDetails).EndTime.ToLocalTime().ToLongTimeString());
      }

      // Each pass checks for cancel, rebuilds the request for every item from the current details,
      // sends it and merges the answer into returnvalues.
      do
      {
        // this catches the custom progress bar cancel
        if (pBar != null && pBar.bCanceled == true)
        {
          return null;
        }

        readAgain = false;
        // Starts at MaxValue so the earliest lastTime among the items in this pass wins; for
        // example, items ending at 10:05 and 10:02 set StartTime to 10:02.
        DateTime nextStart = DateTime.MaxValue;

        itemlist = new List<Opc.Uaold.NodeId>();

        foreach (EItem item in items)
        {
          // Each item must be a UAItemOLD; for any other EItem the as-cast gives null and this
          // line throws.
          LogTrace.WriteInfo("18112001 - Adding nodeId - " + ((Opc.Uaold.NodeId)(item as UAItemOLD).Item.NodeId).ToString());
          itemlist.Add((Opc.Uaold.NodeId)(item as UAItemOLD).Item.NodeId);
        }

        Opc.Uaold.DiagnosticInfoCollection errors = null;

        // The details are wrapped again on every pass so that a StartTime advanced in the previous
        // pass goes into the new request.
        Opc.Uaold.ExtensionObject historyReadDetails = new Opc.Uaold.ExtensionObject(details);

        Opc.Uaold.HistoryReadValueIdCollection idCollection = new Opc.Uaold.HistoryReadValueIdCollection();

        for (int ii = 0; ii < itemlist.Count; ii++)
        {
          Opc.Uaold.HistoryReadValueId idToAdd = new Opc.Uaold.HistoryReadValueId();
          idToAdd.NodeId = itemlist[ii];
          idCollection.Add(idToAdd);
        }

        LogTrace.WriteInfo("17050422 - idCollection.");
        Opc.Uaold.HistoryReadResultCollection results = null;
        Opc.Uaold.ResponseHeader responseheader = null;
        LogTrace.WriteInfo("17050423 - HistoryRead Starting");

        try
        {
          // Lists the per-item counts gathered so far for the progress label; on the first pass
          // returnvalues is empty, so the string is empty.
          string _waitingonupdate = "";

          //build string based on later spreadsheet
          foreach (var storeItem in returnvalues)
          {
            _waitingonupdate = _waitingonupdate + storeItem.Key.UserFriendlyName + " values: " + storeItem.Value.Updates.Count.ToString() + Environment.NewLine;
          }

          if (pBar != null)

          {
            if (details is Opc.Uaold.ReadRawModifiedDetails)
            {
              pBar.SetLabel("Currently reading: " +
                          Environment.NewLine +
                          "From:              " + (details as Opc.Uaold.ReadRawModifiedDetails).StartTime.ToLocalTime().ToString("yyyy-MM-dd") + " at " + (details as Opc.Uaold.ReadRawModifiedDetails).StartTime.ToLocalTime().ToString("hh:mm:ss tt") +
                          Environment.NewLine +
                          "To:                 " + (details as Opc.Uaold.ReadRawModifiedDetails).EndTime.ToLocalTime().ToString("yyyy-MM-dd") + " at " + (details as Opc.Uaold.ReadRawModifiedDetails).EndTime.ToLocalTime().ToString("hh:mm:ss tt") +
                                        Environment.NewLine +
                                        Environment.NewLine +
                                        _waitingonupdate);

              LogTrace.WriteInfo("21122003 - Currently reading: " +
                        Environment.NewLine +
                        "From: " + (details as Opc.Uaold.ReadRawModifiedDetails).StartTime.ToLocalTime().ToLongTimeString() +
                        Environment.NewLine +
                        "To:    " + (details as Opc.Uaold.ReadRawModifiedDetails).EndTime.ToLocalTime().ToLongTimeString() +
                        Environment.NewLine +
                        Environment.NewLine +
                        _waitingonupdate);
            }
            else
            { 
            pBar.SetLabel("Currently reading: " +
            Environment.NewLine +
            "From:              " + (details as Opc.Uaold.ReadProcessedDetails).StartTime.ToLocalTime().ToString("yyyy-MM-dd") + " at " + (details as Opc.Uaold.ReadProcessedDetails).StartTime.ToLocalTime().ToString("hh:mm:ss tt") +
            Environment.NewLine +
            "To:                 " + (details as Opc.Uaold.ReadProcessedDetails).EndTime.ToLocalTime().ToString("yyyy-MM-dd") + " at " + (details as Opc.Uaold.ReadProcessedDetails).EndTime.ToLocalTime().ToString("hh:mm:ss tt") +
              Environment.NewLine +
              Environment.NewLine +
              _waitingonupdate);
            }
          }

          // Continuation points are neither released nor sent back; the method pages by moving
          // StartTime instead, so each request starts again from StartTime.
          responseheader = m_session.HistoryRead(
          null, // Opc.Uaold.RequestHeader, not needed
          historyReadDetails, // ExtensionObject, the type of data we are reading
          Opc.Uaold.TimestampsToReturn.Both, // both source and server timestamps are returned
          false, // do not release continuation points
          idCollection, // the nodes to read
          out results, // will be our results
          out errors // the diagnostic infos
          );
        }
        catch (Opc.Uaold.ServiceResultException se)
        {
          LogTrace.WriteError("18112002 - There was a problem trying to perform a historyRead on the server " + UserFriendlyName + " on the computer " + Computer.BrowsePath);
          // After CheckException handles the fault, results is still null, so the check below ends
          // the read and returns whatever was gathered.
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

        // Results come back in request order, which is the order of items, so results[jj] belongs
        // to items[jj].
        for (int jj = 0; jj < results.Count; jj++)
        {
          Opc.Uaold.HistoryReadResult historyReadResult = results[jj];

          Opc.Uaold.HistoryData historyData = null;

          Opc.Uaold.DataValueCollection dataValues = null;

          LogTrace.WriteInfo("17050425 - Get result starting");
          Opc.Uaold.ServiceResult res = ClientBase.GetResult(historyReadResult.StatusCode, jj, errors, responseheader);
          LogTrace.WriteInfo("17050426 - Get result finished");
          LogTrace.WriteInfo("18112003 - " + historyReadResult.StatusCode);
          // An item with a bad status adds nothing in this pass and takes no part in choosing the
          // next StartTime.
          if (Opc.Uaold.StatusCode.IsBad(historyReadResult.StatusCode))
          {
            continue;
          }

          if (historyReadResult.HistoryData != null)
          {
            historyData = Opc.Uaold.ExtensionObject.ToEncodeable(historyReadResult.HistoryData) as Opc.Uaold.HistoryData;
            dataValues = historyData?.DataValues;
          }

          if(dataValues == null || dataValues.Count == 0)
          {
            continue;
          }
          LogTrace.WriteInfo("18112003 - Setting the datavalues found. Count: " + dataValues.Count().ToString());
          // The HistoricalValues entry is created only when data first arrives, so items that
          // never return values are missing from the returned list.
          if (!returnvalues.ContainsKey(items[jj]))
            returnvalues.Add(items[jj], new HistoricalValues(items[jj]));

          // lastTime stays at default(DateTime) if every value in this batch is dropped as a
          // duplicate.
          DateTime lastTime = new DateTime();
          bool bLastDataFound = false;
          foreach (Opc.Uaold.DataValue dataValue in dataValues)
          {
            bLastDataFound = true;
            ItemContainer newdata = new ItemContainer(items[jj], dataValue.Value, new Opc.Ua.StatusCode(dataValue.StatusCode.Code), dataValue.SourceTimestamp, dataValue.ServerTimestamp);

            // A value is dropped when it has the same text and source timestamp as the last stored
            // value, or when it is older than that value. For example, if 10:02 = 5 is stored and
            // a re-read returns 10:02 = 5 and 10:03 = 6, only 10:03 is added.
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
              // lastTime follows only the values that were kept and is converted to UTC before it
              // is compared with the window bounds.
              lastTime = dataValue.SourceTimestamp.ToUniversalTime();
            }
          }

          // Paging is considered only when at least one value came back and the server reported
          // GoodMoreData for this item.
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
                  // If StartTime already equals this item's last time, the next request would
                  // return the same window, so this item does not set a new start.
                  bool readagain_testlastdatatime = false;

                  if (details is Opc.Uaold.ReadProcessedDetails)
                  {
                    if ((details as Opc.Uaold.ReadProcessedDetails).StartTime == lastTime)
                      readagain_testlastdatatime = true;
                    else if (lastTime < nextStart)
                      (details as Opc.Uaold.ReadProcessedDetails).StartTime = nextStart = lastTime;
                  }
                  else
                  {
                    if ((details as Opc.Uaold.ReadRawModifiedDetails).StartTime == lastTime)
                      readagain_testlastdatatime = true;
                    else if (lastTime < nextStart)
                      (details as Opc.Uaold.ReadRawModifiedDetails).StartTime = nextStart = lastTime;
                  }

                  if(readagain_testlastdatatime == false)
                  {
                    // A further pass is requested only when some item already holds more than 9999
                    // updates, so an item with exactly 10000 values triggers it and one with 9999
                    // does not.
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

      // Logs the method exit with the working copy of the items.
      LogTrace.WriteMethodLog(false, "HistoryReadRaw(List<EItem> _items)", items);

      // Returns one HistoricalValues for each item that received at least one value.
      return returnvalues.Values.ToList<HistoricalValues>();

    }

    /// <summary>
    /// Overload without a progress bar. readAgain is never set true here, so the loop runs once,
    /// adds no duplicate checks and leaves details unchanged.
    /// </summary>
    public List<HistoricalValues> HistoryRead(List<EItem> _itemstoSearch, Opc.Uaold.HistoryReadDetails details)
    {
      LogTrace.WriteMethodLog(true, "HistoryReadRaw(List<EItem> _items)", _itemstoSearch);

      List<Opc.Uaold.NodeId> itemlist = new List<Opc.Uaold.NodeId>();
      Dictionary<EItem, HistoricalValues> returnvalues = new Dictionary<EItem, HistoricalValues>();
      List<EItem> items = new List<EItem>();

      foreach (EItem item in _itemstoSearch)
        items.Add(item);

      LogTrace.WriteInfo("17050420 - translate browse paths.");
      bool readAgain = false;

      do
      {
        readAgain = false;

        itemlist = new List<Opc.Uaold.NodeId>();

        // As in the other overload, every item must be a UAItemOLD, or the cast here throws.
        foreach (EItem item in items)
        {
          LogTrace.WriteInfo("18112001 - Adding nodeId - " + ((Opc.Uaold.NodeId)(item as UAItemOLD).Item.NodeId).ToString());
          itemlist.Add((Opc.Uaold.NodeId)(item as UAItemOLD).Item.NodeId);
        }

        Opc.Uaold.DiagnosticInfoCollection errors = null;

        Opc.Uaold.ExtensionObject historyReadDetails = new Opc.Uaold.ExtensionObject(details);

        Opc.Uaold.HistoryReadValueIdCollection idCollection = new Opc.Uaold.HistoryReadValueIdCollection();

        for (int ii = 0; ii < itemlist.Count; ii++)
        {
          Opc.Uaold.HistoryReadValueId idToAdd = new Opc.Uaold.HistoryReadValueId();
          idToAdd.NodeId = itemlist[ii];
          idCollection.Add(idToAdd);
        }

        LogTrace.WriteInfo("17050422 - idCollection.");
        Opc.Uaold.HistoryReadResultCollection results = null;
        Opc.Uaold.ResponseHeader responseheader = null;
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
          null, // Opc.Uaold.RequestHeader, not needed
          historyReadDetails, // ExtensionObject, the type of data we are reading
          Opc.Uaold.TimestampsToReturn.Both, // both source and server timestamps are returned
          false, // do not release continuation points
          idCollection, // the nodes to read
          out results, // will be our results
          out errors // the diagnostic infos
          );
          LogTrace.WriteInfo("20120411.2 Returned m_session.HistoryRead.");
        }
        catch (Opc.Uaold.ServiceResultException se)
        {
          LogTrace.WriteError("18112002 - There was a problem trying to perform a historyRead on the server " + UserFriendlyName + " on the computer " + Computer.BrowsePath);
          CheckException(se);
        }

        // Unlike the progress-bar overload, a null result always gives null here; with only one
        // pass, nothing has been gathered by then anyway.
        if (results == null)
        {
          return null;
        }

        for (int jj = 0; jj < results.Count; jj++)
        {
          Opc.Uaold.HistoryReadResult historyReadResult = results[jj];

          Opc.Uaold.HistoryData historyData = null;

          Opc.Uaold.DataValueCollection dataValues = null;

          LogTrace.WriteInfo("20120412 - Get result starting");
          Opc.Uaold.ServiceResult res = ClientBase.GetResult(historyReadResult.StatusCode, jj, errors, responseheader);
          LogTrace.WriteInfo("20120413 - Get result finished");
          LogTrace.WriteInfo("20120414 - " + historyReadResult.StatusCode);
          // A bad status skips only this item; the other items in the same response are still
          // processed.
          if (Opc.Uaold.StatusCode.IsBad(historyReadResult.StatusCode))
          {
            LogTrace.WriteInfo("20120414.1 StatusCode.IsBad(historyReadResult.StatusCode) == true");
            //Keep other passes from hanging pointlessly
            continue;
          }

          if (historyReadResult.HistoryData != null)
          {
            Console.WriteLine("20120415 - " + historyReadResult.HistoryData.ToString());
            historyData = Opc.Uaold.ExtensionObject.ToEncodeable(historyReadResult.HistoryData) as Opc.Uaold.HistoryData;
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
          foreach (Opc.Uaold.DataValue dataValue in dataValues)
          {
            bLastDataFound = true;
            ItemContainer newdata = new ItemContainer(items[jj], dataValue.Value, new Opc.Ua.StatusCode(dataValue.StatusCode.Code), dataValue.SourceTimestamp, dataValue.ServerTimestamp);
            // Every returned value is appended in the order the server sent it, with no check
            // against values already stored.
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

    /// <summary>
    /// Handles each certificate validation event by setting e.Accept from the error's status code
    /// and then logging the status and any additional information.
    /// </summary>
    private void CertificateValidator_CertificateValidation(CertificateValidator sender, Opc.Uaold.CertificateValidationEventArgs e)
    {
      e.Accept = e.Error.StatusCode == StatusCodes.BadCertificateUntrusted;
      LogTrace.WriteError(string.Format("An error occurred validating the certificate for the {0} server. The error was: ", UserFriendlyName));
      LogTrace.WriteError(string.Format("StatusCode: "+e.Error.StatusCode.ToString()));
      LogTrace.WriteError(string.Format("AdditionalInfo: "+e.Error.AdditionalInfo));
    }

    /// <summary>
    /// When no application certificate is configured, loads the server configuration file beside
    /// the assembly under the named section and makes sure an instance certificate exists. It then
    /// copies the URI, names and certificate into m_configuration as a client configuration.
    /// Find(true) asks for a certificate together with its private key.
    /// </summary>
    private X509Certificate2 LoadCertificate()
    {
      if (m_configuration.SecurityConfiguration.ApplicationCertificate == null)
      {
        ApplicationInstance application = new ApplicationInstance();
        application.ConfigSectionName = "OPCExpert.UA.PluginServer";
        application.ApplicationType = Opc.Uaold.ApplicationType.Server;

        string completepath = GetConfigurationFileLocation();

        Opc.Uaold.ApplicationConfiguration applicationConfig = application.LoadApplicationConfiguration(completepath, false);

        application.CheckApplicationInstanceCertificate(false, 2048);

        m_certificate = applicationConfig.SecurityConfiguration.ApplicationCertificate.Find(true);
        m_configuration.ApplicationUri = applicationConfig.ApplicationUri;
        m_configuration.ApplicationName = applicationConfig.ApplicationName;
        // The configuration is loaded as a Server application, but the copy kept in
        // m_configuration is marked Client for this session's use.
        m_configuration.ApplicationType = Opc.Uaold.ApplicationType.Client;
        m_configuration.ProductUri = applicationConfig.ProductUri;
        m_configuration.SecurityConfiguration.ApplicationCertificate = new Opc.Uaold.CertificateIdentifier(m_certificate);
      }
      else
        m_certificate = m_configuration.SecurityConfiguration.ApplicationCertificate.Find(true);

      return m_certificate;

    }

    /// <summary>
    /// The file path is DataPool.AssemblyDirectory combined with a fixed file name.
    /// </summary>
    private string GetConfigurationFileLocation()
    {
      string completepath = "";
      completepath = DataPool.AssemblyDirectory;

      completepath = System.IO.Path.Combine(completepath, "OPC Expert UA Server.xml");

      return completepath;
    }

    /// <summary>
    /// Matches the given text against the ToString form of a ConfiguredEndpoint built from each
    /// discovered description. It returns null when discovery finds nothing or nothing matches, and
    /// the endpoint it returns is new and is not stored in m_endpoints.
    /// </summary>
    private ConfiguredEndpoint ParseEndpoint(String endpoint)
    {
      if (m_endpoints == null || m_endpoints.Count == 0)
        DiscoverEndPoints(false);

      if (m_endpoints == null || m_endpoints.Count == 0)
        return null;

      EndpointDescription e = m_endpoints.FirstOrDefault(e2 => new Opc.Uaold.ConfiguredEndpoint(null, e2).ToString() == endpoint);

      if (e == null)
        return null;

      Opc.Uaold.ConfiguredEndpoint endp = new Opc.Uaold.ConfiguredEndpoint(null, e);

      return endp;
    }

    #endregion

    #region AfterConnect
    /// <summary>
    /// Has three outcomes: no session, a connected session, or a session that is not connected.
    /// Only the connected case changes the keep-alive, subscriptions, monitoring and messages.
    /// </summary>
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
        // Exposes the live session through the base Pointer property for code outside this class.
        Pointer = m_session;

        int upd = 0;
        CheckUpdateRate(ref upd);

        // The keep-alive interval comes from ServerSleepRate and is applied after CheckUpdateRate
        // has run.
        m_session.KeepAliveInterval = ServerSleepRate;

        m_communicationopen = true;
        Connected = true;

        // Items are resubscribed only when subscriptions exist and ResubscribeOnConnect is set;
        // otherwise resubscription is marked finished at once.
        if (Subscriptions.Count > 0 && ResubscribeOnConnect)
        {
          LogTrace.WriteInfo("17042514 - Resubscribing possible items for: " + UserFriendlyName);
          ReSubscribeItems();
          LogTrace.WriteInfo("17042515 - Done resubscribing possible items for: " + UserFriendlyName);
        }
        else
          FinishedResubscribing = true;

        // The state changes to Asynchronous only after subscriptions have been restored.
        BState = BaseState.None;
        State = ServerState.Asynchronous;

        if (AutoMonitorServer)
          StartMonitoring();

        // Both sides are lower-cased, so any casing of the "/OpcExpert" suffix, such as
        // ".../OPCEXPERT", takes this branch.
        if(Url.ToLower().EndsWith("/OpcExpert".ToLower()))
        {
          //Extract and refresh the different caches available.
          RefreshCache();

          Dictionary<String, String> licenseinfo = RetrieveLicenseInformation();
        }

        // Event subscriptions are set up again after each successful connect whenever
        // AlarmsandEvents has been assigned.
        if(MonitoringACEvents)
        {
          SubscribeToEvents();
        }

        // The property-change notice is raised only after subscriptions, monitoring and events
        // have been set up.
        OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));

        LogTrace.WriteInfo("17091106 - Done connecting to the UAServer.");
        ResourceInfo info = new ResourceInfo(UserFriendlyName,Computer.UserFriendlyName);
        info.Source = GetType().Name;
        info.MessageLevel = ResourceInfo.Level.Information;
        info.ErrorCode = 0x87000000; //This code is used to determine that the launch finished.
        // Uses m_defaultendpoint's URL, security policy and mode, so that field must be set before
        // a connected session reaches this line.
        info.Description = "Connected to \"" + UserFriendlyName + "\" successfully using the \"" + m_defaultendpoint.EndpointUrl + "\" Endpoint." +  Environment.NewLine + "Security Policy: " + m_defaultendpoint.Description.SecurityPolicyUri  + Environment.NewLine + "Security Mode: " + m_defaultendpoint.Description.SecurityMode.ToString();
        ResourceInfo.EnqueueIfUnique(info);

      }


      else
      {
        // The failure paths write the _State field directly, while the success path assigns the
        // State property.
        Connected = false;
        _State = ServerState.Fail;
      }
    }
    #endregion
  }
}
