/*
 * Serves the plug-in's REST requests: browsing, reading, writing, bridging, history,
 * subscriptions, connection info, ping and formula evaluation. Each handler first passes the HTTP
 * context to HandleHttpRequestContext and returns AutheticationFailed if it fails; most also run
 * DatapoolCheck and return its error message. Identifiers and paths are resolved into EItems keyed
 * by string, which are then read, written, subscribed or queried through each item's Server.
 * Results are returned as plain objects for serialization: data, an error string, or the exception
 * itself when APIDebugMode is on. Stored subscriptions live in JSubscriptionCollection, and
 * browsing relies on the Children and ChildrenHierarchy lookups.
 */
using Opc.Ua;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace OPC_Expert_Rest_API_Plugin_Server
{
  public partial class RestDevice : PlugIn.IDevice, IXmlSerializable
  {
    /// <summary>
    /// Copies the current value, quality and timestamps of each source item to the destination item
    /// at the same index. Pairs are matched by position, so 3 sources and 2 destinations bridge
    /// only the first two pairs. The result holds the properties of the written destinations, keyed
    /// by destination identifier.
    /// </summary>
    public object BridgeRequest(HttpRequestContext context, string computer, string server, List<string> source, List<string> destination, string separator, int rate)
    {
      // Authentication comes first, so a rejected request never reaches the data pool.
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        if (!DatapoolCheck(out string errorMessage))
          return errorMessage;

        var returnItems = new Dictionary<string, Resources.EItem>();

        for (var i = 0; i < source.Count; i++)
        {
          // The loop stops once the destination list runs out.
          if (i > (destination.Count - 1))
            break;

          var source_identifier = source[i];
          var destination_identifier = destination[i];

          Resources.EItem s = null;
          Resources.EItem d = null;
          // A pair whose source or destination cannot be resolved is skipped without aborting the
          // other pairs.
          if (!GetEItemByIdentifier(source_identifier, computer, server, separator, out s))
            continue;
          if (!GetEItemByIdentifier(destination_identifier, computer, server, separator, out d))
            continue;

          if (s == null || d == null)
            continue;

          // Both servers are connected before reading or writing, because source and destination
          // can sit on different servers.
          if (!s.Server.Connected)
            s.Server.Connect();

          if (!d.Server.Connected)
            d.Server.Connect();

          // Items that are not yet subscribed are subscribed in the background at the requested
          // rate. Because that subscription has not delivered a value yet, the source is read
          // synchronously so the copied value is current. Already subscribed sources rely on the
          // value cached in Properties.
          var unsubscribed_items = GetUnsubscribedItems(new Resources.EItem[] { s, d });
          if (unsubscribed_items.Count > 0)
          {
            Task.Run(() =>
            {
              if (!SubscribeToEItems(unsubscribed_items, ref rate))
              {
              }
            });
            s.Server.ReadItems(new List<Resources.EItem>() { s });
          }

          // The quality and timestamps come from the source's cached properties, so the
          // destination receives the source's VQT rather than new ones.
          var value = s.Properties.Value;
          var quality = s.Properties.StatusCode;
          var source_time = s.Properties.SourceTimestamp;
          var server_time = s.Properties.ServerTimestamp;

          var item_container = new Resources.ItemContainer(d, value, quality, source_time, server_time);

          d.Server.WriteItems(new List<Resources.ItemContainer>() { item_container });

          // If a destination identifier appears twice, the later pair overwrites the earlier entry
          // in the result.
          returnItems[destination_identifier] = d;

          // Reading the destination back makes the returned properties show what its server holds
          // after the write.
          d.Server.ReadItems(new List<Resources.EItem>() { d });
        }

        return GetEItemsProperties(computer, returnItems, false);
      }
      catch (Exception e)
      {
        // In debug mode the exception object is returned to the caller; otherwise execution falls
        // through to the null return.
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;
      }

      return null;
    }
    /// <summary>
    /// Resolves one node and returns its children as a browse collection. Resolution is tried in
    /// order: id in ChildrenHierarchy; the path, prefixed for the remote computer or network root,
    /// in ChildrenHierarchy; the path without the local computer prefix; and finally a
    /// segment-by-segment walk that browses nodes on demand.
    /// </summary>
    public object BrowseRequest(HttpRequestContext context, string computer, string id, string path, bool deep, string separator, string browse_type, int max_browse, bool read)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        if (!DatapoolCheck(out string errorMessage))
          return errorMessage;

        PlugIn.IDeviceChild child = null;

        if (!string.IsNullOrEmpty(id))
        {
          // An id that is not a known hierarchy key is treated as a path and resolved by the steps
          // below.
          if (!ChildrenHierarchy.TryGetValue(id, out child))
            path = id;
        }
        else
        {
          // With neither id nor path, a request for the local computer browses the local data pool
          // branch directly, while any other computer starts from the network root.
          if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(path))
          {
            // The local computer is matched case-insensitively against "localhost", the local
            // computer's browse path and the DNS host name.
            if (computer.ToLower() == "localhost" || computer.ToLower() == ((Resources.Resource)LocalComputer).BrowsePath.ToLower() || computer.ToLower() == DnsHostName.ToLower())
            {
              var ut = ((Resources.Resource)LocalDatapoolBranch)?.Browse();

              return CreateBrowseResourceCollection(ut, deep, max_browse);
            }
            // Path is empty here, so this sets it to EntireNetwork alone.
            path = string.Format("{0}{1}", EntireNetwork, path);
          }
          else
          {
            // A given path is qualified with the computer through AddRemotePreffix before the
            // hierarchy lookup.
            path = AddRemotePreffix(computer, path, separator);
          }

          if (ChildrenHierarchy.TryGetValue(path, out PlugIn.IDeviceChild z))
          {
            child = z;
          }
        }

        if (child == null)
        {
          // Removes the local computer's browse path plus separator, so a path written with the
          // local prefix can still match a hierarchy key. For example, with separator "/" and
          // local browse path "PC1", "PC1/Branch" becomes "Branch".
          var truePath = path.Replace(string.Format("{0}{1}", ((Resources.Resource)LocalComputer).BrowsePath, separator), string.Empty);
          if (ChildrenHierarchy.TryGetValue(truePath, out PlugIn.IDeviceChild y))
          {
            child = y;
          }
          else
          {
            // Fallback walk over the path segments. Under "entire network", segment 1 is the
            // server name and later segments build a server-qualified key. For example, "Entire
            // Network/S/A/B" with separator "/" gives "S/A" at index 2 and "S/A/B" at index 3.
            var split = path.Split(new string[] { separator }, StringSplitOptions.None);

            var has_entire_network = path.ToLower().StartsWith("entire network");
            var server_name = string.Empty;
            var client_path = string.Empty;
            for (var x = 0; x < split.Length; x++)
            {
              var item = split[x];

              if (has_entire_network)
              {
                switch (x)
                {
                  case 1:
                    server_name = item;
                    break;
                  default:
                    if (x > 1)
                    {
                      if (string.IsNullOrEmpty(client_path))
                        client_path = server_name + separator + item;
                      else
                        client_path = client_path + separator + item;

                      item = client_path;
                    }
                    break;
                }
              }

              // The first segment is resolved against the device's top-level Children. Browse()
              // runs only when that segment is missing, to populate Children before the retry; if
              // it is still missing, an error string is returned.
              if (x == 0)
              {
                if (!Children.ContainsKey(item))
                {
                  Browse();
                }

                if (Children.TryGetValue(item, out PlugIn.IDeviceChild result))
                {
                  child = result;
                  continue;
                }

                return string.Format("Browsing Error: Could not find part of path \"{0}\" from \"{1}\"", item, path);
              }
              else if (child != null)
              {
                // The current child is browsed only when the next segment is missing from its
                // children.
                if (!child.Children.ContainsKey(item))
                {
                  child.Browse();
                }

                // After each step the full path is checked again in ChildrenHierarchy, since
                // browsing can register it there; a hit ends the walk.
                if (ChildrenHierarchy.TryGetValue(path, out PlugIn.IDeviceChild r))
                {
                  child = r;
                  break;
                }

                // A supplied id is also accepted as a direct child key of the current node.
                if (!string.IsNullOrEmpty(id) && child.Children.TryGetValue(id, out PlugIn.IDeviceChild v))
                {
                  child = v;
                  break;
                }

                if (child.Children.TryGetValue(item, out PlugIn.IDeviceChild t))
                {
                  child = t;
                  continue;
                }

                // The error names the segment that failed together with the full path.
                return string.Format("Browsing Error: Could not find part of path \"{0}\" from \"{1}\"", item, path);
              }
            }
          }
        }

        // Only a RestBranch produces output; any other node type, or no node at all, ends in the
        // null return.
        if (child is RestBranch branch)
        {
          var resources = branch.ResourceBrowse();

          // With read set, the properties of the EItems among the browsed resources are requested
          // from the branch's server.
          if (read)
          {
            var items = resources.Where(i => i is Resources.EItem).Cast<Resources.EItem>().ToList();

            if (items.Any())
              items = GetItemPropertiesFromServer(branch.EBranch.Server, items, read);
          }

          return CreateBrowseResourceCollection(resources, deep, max_browse);
        }
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;

        // Outside debug mode, the error message names the path being browsed.
        return string.Format("An error occurred while browsing \"{0}\"", path);
      }

      return null;
    }

    /// <summary>
    /// Evaluates a formula with the RPN calculator. The item IDs found in the expression are
    /// resolved on localhost with PathSeparator and read. Each one becomes a VQT variable keyed by
    /// its identifier, and the result is requested as a string. Any exception returns a generic
    /// message without logging.
    /// </summary>
    public object CalculateRequest(HttpRequestContext context, string formula)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        var variables = new Dictionary<string, Resources.ItemVQT>();

        var items = ReadItems(GetEItems(Resources.EVirtualItem.ReturnItemIDsFromExpression(formula), new List<string>(), "localhost", PathSeparator));
        foreach (var item in items)
          variables[item.Key] = new Resources.ItemVQT(item.Value.Properties.Value, item.Value.Properties.GetQuality(), item.Value.Properties.SourceTimestamp, item.Value.Properties.ServerTimestamp);

        if (new Resources.InterProcess.RPNCalculator(formula, variables).TryCalculate(variables, typeof(string), out object value))
          return value;

        return "Expression failed, ensure that the datatype and expression are both correct";
      }
      catch (Exception)
      {
        return "An error occured while running the calculation";
      }
    }

    /// <summary>
    /// Returns a snapshot of the plug-in's settings together with the URLs its HTTP and HTTPS hosts
    /// listen on.
    /// </summary>
    public object ConnectRequest(HttpRequestContext context, string computer, string username, string password)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        if (!DatapoolCheck(out string errorMessage))
          return errorMessage;

        var endpoints = new List<string>();
        // Either option set may be null or may have no URLs. Only the lists that are present are
        // added, with HTTP URLs first.
        if (this.HttpStartOptions?.Urls != null)
          endpoints.AddRange(this.HttpStartOptions?.Urls);
        if (this.HttpsStartOptions?.Urls != null)
          endpoints.AddRange(this.HttpsStartOptions?.Urls);

        var obj = new Dictionary<string, object>()
        {
          { nameof(Name), Name },
          { nameof(Version), Version },
          { nameof(RawVersion), RawVersion },
          { nameof(SubscriptionRate), SubscriptionRate },
          { nameof(PathSeparator), PathSeparator },
          { nameof(APIDebugMode), APIDebugMode },
          { nameof(HttpPort), HttpPort },
          { nameof(HttpsPort), HttpsPort },
          { nameof(SubscriptionTimeout), SubscriptionTimeout },
          { nameof(ReadRequestTimeout), ReadRequestTimeout },
          { nameof(WriteRequestTimeout), WriteRequestTimeout },
          { nameof(BrowseRequestTimeout), BrowseRequestTimeout },
          { nameof(AcceptCertificatesByDefault), AcceptCertificatesByDefault },
          { "Endpoints", endpoints }
        };

        // Keys come from nameof, so renaming one of these properties changes the key that clients
        // receive.
        return obj;
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        return e;
      }
    }

    /// <summary>
    /// After authentication and the data pool check, returns the current local time as the reply.
    /// </summary>
    public object DisconnectRequest(HttpRequestContext context, string computer)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      if (!DatapoolCheck(out string errorMessage))
        return errorMessage;

      return DateTime.Now;
    }

    /// <summary>
    /// Finds the oldest historical source timestamp among the requested items. Items are grouped by
    /// server, and only UA servers are queried. Each group gets a raw history read covering the
    /// last 30 years, and the earliest timestamp found wins.
    /// </summary>
    public object EarliestFoundRequest(HttpRequestContext context, List<string> identifiers, List<string> paths, string separator, string computer, string server)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        var now = DateTime.Now;
        var earliest_found = now;
        var items = GetEItems(identifiers, paths, computer, separator, server);
        foreach (var server_items in items.GroupBy(i => i.Value.Server))
        {
          if (server_items.Key is Resources.UAServer s)
          {
            if (!server_items.Key.Connected)
              server_items.Key.Connect();

            // With one value per node, no bounds and a start time before the end, each node
            // returns the first value in the window, which is its oldest.
            var details = new ReadRawModifiedDetails
            {
              ReturnBounds = false,
              StartTime = DateTime.Now.AddYears(-30).ToUniversalTime(),
              IsReadModified = false
            };
            details.EndTime = DateTime.UtcNow;
            details.NumValuesPerNode = 1;

            var _items = server_items.ConcreteSelectValuesToList();
            var values = s.HistoryRead(_items, details);
            foreach (var value in values)
            {
              foreach (var value2 in value.Updates)
              {
                if (earliest_found > value2.SourceTimeStamp.ToLocalTime())
                {
                  earliest_found = value2.SourceTimeStamp;
                }
              }
            }
          }
        }

        // If nothing earlier than the request time was found, the result is the start of the
        // 30-year search window.
        if (earliest_found == now)
          earliest_found = DateTime.Now.AddYears(-30);

        return earliest_found;
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;

        return e.Message;
      }
    }

    /// <summary>
    /// Builds a data pool branch reference for the computer and area, subscribes that branch's UA
    /// server to events, and wraps the returned item in a JItem.
    /// </summary>
    public object EventRequest(HttpRequestContext context, string computer, string server, string area)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      var branch = CreateDatapoolBranchReference(computer, area) as Resources.UABranch;
      var item = (branch.Server as Resources.UAServer).SubscribeToEvents(branch);
      return new Resources.JItem(item);
    }

    /// <summary>
    /// Dispatches on processed; each target method performs its own authentication.
    /// </summary>
    public object HistoryRequest(HttpRequestContext context, List<string> identifiers, List<string> paths, string separator, string computer, string server, DateTime start, DateTime? end, DateTime? at, bool processed, int max, uint aggregate, bool unlimited_values, long span, bool return_bounds, bool slope_extrapolation)
    {
      if (processed)
        return HistoryRequestProcessed(context, identifiers, paths, separator, computer, server, start, end, at, span, max, aggregate, slope_extrapolation);

      return HistoryRequestRaw(context, identifiers, paths, separator, computer, server, start, end, at, span, max, return_bounds, unlimited_values);
    }
    /// <summary>
    /// Reads aggregated history for the resolved items. When end is missing, it is start plus span
    /// milliseconds if span is positive (span 60000 gives one minute after start), otherwise now.
    /// The method returns a list, which stays empty on failure outside debug mode.
    /// </summary>
    public object HistoryRequestProcessed(HttpRequestContext context, List<string> identifiers, List<string> paths, string separator, string computer, string server, DateTime start, DateTime? end, DateTime? at, long span, int max, uint aggregate, bool slope_extrapolation)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      var values = new List<Resources.JHistoricalValues>();

      try
      {
        if (!DatapoolCheck(out string errorMessage))
          return errorMessage;

        var items = GetEItems(identifiers, paths, computer, separator, server);

        if (!end.HasValue)
        {
          if (span > 0)
            end = start.AddMilliseconds(span);
          else
            end = DateTime.Now;
        }

        if (items != null && items.Count > 0)                                               
        {
          // The read details carry the time window, max, aggregate and slope extrapolation flag;
          // after the read, the items and details are logged.
          var details = CreateReadProcessedDetails(start, end, at, max, aggregate, slope_extrapolation);
          var _values = HistoryReadRequest(items, details);
          if (_values != null && _values.Any())
            values.AddRange(_values);

          LogHistoryReadDetails(items, details);
        }
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;
      }

      return values;
    }
    /// <summary>
    /// Reads raw history using the same end-time defaults as the processed read, passing
    /// return_bounds and unlimited_values into the read details.
    /// </summary>
    public object HistoryRequestRaw(HttpRequestContext context, List<string> identifiers, List<string> paths, string separator, string computer, string server, DateTime start, DateTime? end, DateTime? at, long span, int max, bool return_bounds, bool unlimited_values)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      var values = new List<Resources.JHistoricalValues>();

      try
      {
        if (!DatapoolCheck(out string errorMessage))
          return errorMessage;

        var items = GetEItems(identifiers, paths, computer, separator, server);

        if (!end.HasValue)
        {
          if (span > 0)
            end = start.AddMilliseconds(span);
          else
            end = DateTime.Now;
        }

        if (items != null && items.Count > 0)
        {
          var details = CreateReadRawDetails(start, end, at, max, return_bounds, unlimited_values);
          var _values = HistoryReadRequest(items, details);
          if (_values != null && _values.Any())
            values.AddRange(_values);

          LogHistoryReadDetails(items, details);
        }
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;
      }

      return values;
    }

    /// <summary>
    /// Reports a fixed MaxProcessedRequest of 10000, plus the local archive server's ProgID, Url
    /// and friendly name when one is configured.
    /// </summary>
    public object HistorySettingsRequest(HttpRequestContext context)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      var settings = new Dictionary<string, object>();
      settings["MaxProcessedRequest"] = 10000;

      if (LocalArchiveServer != null)
      {
        settings["ProgID"] = LocalArchiveServer.ProgID;
        settings["Url"] = LocalArchiveServer.Url;
        settings["UserFriendlyName"] = LocalArchiveServer.UserFriendlyName;
      }

      return settings;
    }

    /// <summary>
    /// Checks whether another plug-in host answers, returning the DateTime it reports. The request
    /// is a GET to /ping at the given scheme, host and port, and HttpWebRequest.Timeout is in
    /// milliseconds. Any reply whose parsed Data is not a DateTime gives null.
    /// </summary>
    public object PingRequest(HttpRequestContext context, string computer, bool ssl, ushort port, int timeout)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      // Local names are answered at once with the local time. "localhost" and "This Computer" are
      // matched case-sensitively as substrings, while the machine name is matched
      // case-insensitively.
      if (computer.Contains("localhost") || computer.ToLower().Contains(LocalMachineName.ToLower()) || computer.Contains("This Computer"))
        return DateTime.Now;

      var async_base_url = string.Format("{0}://{1}:{2}/ping", ssl ? "https" : "http", computer, port);
      var async_request = (HttpWebRequest)WebRequest.Create(async_base_url);

      if (ssl)
      {
        // Over SSL, the plug-in's own certificate is presented as the client certificate.
        async_request.ClientCertificates = new System.Security.Cryptography.X509Certificates.X509CertificateCollection() { PlugInCertificate };
      }

      async_request.Method = "GET";
      async_request.Timeout = timeout;
      async_request.ContentType = "application/json";

      using (var response = async_request.GetResponse())
      {
        using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
        {
          var results = Resources.JsonWrapper.Parse(reader.ReadToEnd());

          switch (results.Data)
          {
            case DateTime v:
              return v;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Resolves the items, requests their properties from their servers when read is set, and
    /// returns those properties.
    /// </summary>
    public object PropertiesRequest(HttpRequestContext context, List<string> identifiers, List<string> paths, string property, string computer, string server, bool read, string separator)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      if (!DatapoolCheck(out string errorMessage))
        return errorMessage;

      var items = GetEItems(identifiers, paths, computer, separator, server);
      items = GetItemPropertiesFromServer(items, read);
      return GetEItemsProperties(computer, items, false);
    }

    /// <summary>
    /// Reads the items named by identifiers and paths plus those found under the given branches. If
    /// any of them is not yet subscribed, it is subscribed, in the background when
    /// AsyncSubscription is set and blocking otherwise, and polling is forced.
    /// </summary>
    public object ReadRequest(HttpRequestContext context, List<string> identifiers, List<string> paths, List<string> branches, string separator, string computer, string server, bool value_only, int rate, bool poll)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        var items = GetEItems(identifiers, paths, computer, separator, server);
        items = GetEItemsFromBranches(computer, server, branches, items);

        var unsubscribed_items = GetUnsubscribedItems(items);
        if (unsubscribed_items.Count > 0)
        {
          if (AsyncSubscription)
          {
            Task.Run(() =>
            {
              if (!SubscribeToEItems(items, ref rate))
              {
              }
            });
          }
          else
          {
            SubscribeToEItems(items, ref rate);
          }

          // In async mode the subscription may not have finished when the read runs; polling still
          // returns a value instead of an empty cache.
          poll = true;
        }

        // Must poll because of above
        if (poll)
          items = ReadItems(items);

        // value_only is passed through to shape the returned properties.
        return GetEItemsProperties(computer, items, value_only);
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;

        return e.Message;
      }
    }
    /// <summary>
    /// Returns updates for a stored subscription. report_by_exception chooses the mode; when it is
    /// null, the subscription's own ReportByException applies, and an explicit false overrides a
    /// subscription set to true. In exception mode, only items with a pending update for this
    /// client's path are returned; otherwise all items are returned.
    /// </summary>
    public object ReadRequestBySubscription(HttpRequestContext context, string subscription, bool value_only, string computer, bool? report_by_exception)
    {
      if (!HandleHttpRequestContext(context, out var client_path))
        return AutheticationFailed;

      try
      {
        if (!JSubscriptionCollection.TryGetValue(subscription, out var _subscription))
          return string.Format("Error: Did not have any record of subscription with subscription ID of {0}", subscription);

        var items = new Dictionary<string, Resources.EItem>();

        if ((report_by_exception == true) || ((report_by_exception == null) && _subscription.ReportByException))
        {
          // When Tag is not a Dictionary<string, RestItem>, exception mode returns an empty set.
          if (_subscription.Tag is Dictionary<string, RestItem> _items)
          {
            foreach (var kvp in _items)
            {
              if (kvp.Value.CheckPendingUpdateByClient(client_path))
                items[kvp.Key] = kvp.Value.EItem;
            }
          }
        }
        else
        {
          items = _subscription.Items;
        }

        return GetEItemUpdate(items);
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;

        return e.Message;
      }
    }
    /// <summary>
    /// Deleting a subscription is the same as unsubscribing it by ID.
    /// </summary>
    public object SubscriptionDelete(HttpRequestContext context, string subscription, string computer) =>
      UnsubscribeRequestBySubscription(context, subscription, computer);
    /// <summary>
    /// Subscribes the resolved items and returns a subscription record. An empty computer or
    /// "localhost" becomes LocalMachineName. In async mode, subscribing and reading run in the
    /// background and the record is built at once with the given rate. In sync mode, a failed
    /// subscription returns null.
    /// </summary>
    public object SubscribeRequest(HttpRequestContext context, List<string> identifiers, List<string> paths, string separator, string computer, string server, int rate, bool async, bool report_by_exception)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        if (!DatapoolCheck(out string errorMessage))
          return errorMessage;

        if (string.IsNullOrEmpty(computer) || computer.ToLower() == "localhost")
          computer = LocalMachineName;

        var items = GetEItems(identifiers, paths, computer, separator, server);

        if (async)
        {
          Task.Run(() =>
          {
            // The background work subscribes with its own copy of the rate, so the rate in the
            // returned record does not depend on it.
            var _rate = rate;
            SubscribeToEItems(items, ref _rate);
            items = ReadItems(items);
          });
        }
        else
        {
          // rate is passed by ref, so any value SubscribeToEItems sets is the one stored in the
          // returned record.
          if (!SubscribeToEItems(items, ref rate))
            return null;

          items = ReadItems(items);
        }

        // The record is created for the request's host name and carries the report_by_exception
        // setting.
        return GetEItemJSubscription(context.Url.Request.RequestUri.Host, items, rate, report_by_exception);
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;

        return e.Message;
      }
    }
    /// <summary>
    /// Looks up a stored subscription, resubscribes any of its items that are no longer subscribed
    /// in the background, and returns the entry stored under the same key in
    /// SubscriptionCollection.
    /// </summary>
    public object SubscribeRequestByID(HttpRequestContext context, string subscription, int rate, string computer)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        var host = context.Url.Request.RequestUri.Host;

        if (JSubscriptionCollection.TryGetValue(subscription, out var _subscription))
        {
          var unsubscribed_items = GetUnsubscribedItems(_subscription.Items);
          if (unsubscribed_items?.Count > 0)
          {
            Task.Run(() =>
            {
              if (!SubscribeToEItems(unsubscribed_items, ref rate))
              {
              }
            });
          }

          return SubscriptionCollection[subscription];
        }
        else
          return "Subscription does not exists: Did not have any record of subscription ID \"" + subscription + "\"";
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;

        return e.Message;
      }
    }
    /// <summary>
    /// Stores the caller's subscription under the given ID, replacing any existing entry, and
    /// echoes it back.
    /// </summary>
    public object SubscribeRequestBySubscription(HttpRequestContext context, string subscription, Resources.JSubscription collection)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      try
      {
        JSubscriptionCollection[subscription] = collection;
        return collection;
      }
      catch (Exception e)
      {
        Utilities.WriteLog(e);

        if (APIDebugMode)
          return e;

        return e.Message;
      }
    }

    /// <summary>
    /// Unsubscribes the items resolved from identifiers and paths, without filtering by server. The
    /// items are resolved before identifiers is cleared; the same list object is then returned, now
    /// empty.
    /// </summary>
    public object UnsubscribeRequest(HttpRequestContext context, List<string> identifiers, List<string> paths, string separator, string subscription, string computer)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      if (!DatapoolCheck(out string errorMessage))
        return errorMessage;

      var items = GetEItems(identifiers, paths, computer, separator, null);

      if (UnsubscribeAfterTimeout)
      {
      }

      identifiers?.Clear();

      if (items.Any())
      {
        if (!UnsubscribeToEItems(items))
        {
        }
      }

      return identifiers;
    }
    /// <summary>
    /// Unsubscribes each item of a stored subscription. The ID is returned whether or not the
    /// subscription was found.
    /// </summary>
    public object UnsubscribeRequestBySubscription(HttpRequestContext context, string subscription, string computer)
    {
      if (!HandleHttpRequestContext(context, out _))
        return AutheticationFailed;

      if (JSubscriptionCollection.TryGetValue(subscription, out Resources.JSubscription _subscription))
      {
        if (UnsubscribeAfterTimeout)
        {
        }

        foreach (var item in _subscription.Items)
        {
          if (!UnsubscribedItem(item.Value))
          {
          }
        }
      }

      return subscription;
    }
    /// <summary>
    /// Turns parallel lists of identifiers and values into write descriptors and passes them to the
    /// dictionary-based WriteRequest. Each entry gets a fixed Quality of 192 and the local time as
    /// both timestamps. Entries past the end of values are skipped, so 3 identifiers with 2 values
    /// write two items.
    /// </summary>
    public object WriteRequest(HttpRequestContext context, List<string> items, List<string> paths, List<object> values, string computer, string server, string separator)
    {
      var _items = new List<Dictionary<string, object>>();

      for (var i = 0; i < items.Count; i++)
      {
        if (i > (values.Count - 1))
          continue;

        var writer = new Dictionary<string, object>()
        {
          { "ID", items[i] },
          { "Value", values[i] },
          { "Quality", 192 },
          { "SourceTimestamp", DateTime.Now },
          { "ServerTimestamp", DateTime.Now }
        };
        _items.Add(writer);
      }

      // Paths are used only when no identifiers were given, paired with values by index in the
      // same way.
      if (items?.Count == 0)
      {
        for (var i = 0; i < paths.Count; i++)
        {
          if (i > (values.Count - 1))
            continue;

          var writer = new Dictionary<string, object>()
          {
            { "Path", paths[i] },
            { "Value", values[i] },
            { "Quality", 192 },
            { "SourceTimestamp", DateTime.Now },
            { "ServerTimestamp", DateTime.Now }
          };
          _items.Add(writer);
        }
      }

      return WriteRequest(context, _items, computer, server, separator);
    }
  }
}
